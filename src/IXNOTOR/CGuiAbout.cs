/*
 * Sets up the About dialog's text. When the dialog framework calls Init, the panel's language is
 * set to English, and its close button and two labels are mapped to label IDs, all keyed by the
 * panel object's name. Opening, closing and event handling are left to CGuiDialog.
 */
using UnityEngine;
using EVENTS;
using System.Collections.Generic;

namespace IXNOTOR
{
	public class CGuiAbout : CGuiDialog
	{


		/*
	    ____ _____ _____ _____ ______  _____ 
	   / ____|  ___|_   _|_   _|  ____|/ ____|
	  | |  __| |__   | |   | | | |__  | (___  
	  | | |_ |  __|  | |   | | |  __|  \___ \ 
	  | |__| | |___ _| |_ _| |_| |____ ____) |
	   \_____|_____|_____|_____|______|_____/ 

		*/


		/*
		implements abstract class CGuiDialog
	   _____  _    _ ____  _      _____ _____      _______      _______ 
	  |  __ \| |  | |  _ \| |    |_   _/ ____|    / ____\ \    / / ____|
	  | |__) | |  | | |_) | |      | || |        | |     \ \  / / (___  
	  |  ___/| |  | |  _ <| |      | || |        | |      \ \/ / \___ \ 
	  | |    | |__| | |_) | |____ _| || |____    | |____   \  /  ____) |
	  |_|     \____/|____/|______|_____\_____|    \_____|   \/  |_____/ 

		*/
		
		
		public CGuiAbout()
    	{
    	}

        /// <summary>
        /// goPanel must already be assigned when this runs, because its name is the key. Each call
        /// replaces the panel's button and label maps rather than adding to them.
        /// </summary>
        private void InitLocalization()
        {
            currentLanguage[goPanel.name] = Language.en;
            ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
            ListDfButtons[goPanel.name]["CloseButton"] = LabelID.BACK;

            ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
            ListDfLabels[goPanel.name]["HeaderTitle"] = LabelID.ABOUT_PANELTITLE;
            ListDfLabels[goPanel.name]["AboutContent"] = LabelID.ABOUT_CONTENT;
        }

		public override void Init() {
            InitLocalization();
        }
	}

}
