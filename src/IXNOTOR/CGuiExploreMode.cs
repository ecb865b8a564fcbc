/*
 * Sets up the welcome dialog and exposes its instance to other code. Init fills the panel's
 * localization maps in English, with a header label and a rich-text content label, and only then
 * records itself as the static instance.
 */
using UnityEngine;
using EVENTS;
using System.Collections.Generic;

namespace IXNOTOR
{
	public class CGuiExploreMode : CGuiDialog
	{



		/*
	    ____ _____ _____ _____ ______  _____ 
	   / ____|  ___|_   _|_   _|  ____|/ ____|
	  | |  __| |__   | |   | | | |__  | (___  
	  | | |_ |  __|  | |   | | |  __|  \___ \ 
	  | |__| | |___ _| |_ _| |_| |____ ____) |
	   \_____|_____|_____|_____|______|_____/ 

		*/
        private static CGuiExploreMode _instance;
        /// <summary>
        /// Returns null until Init has run on a component; after that it returns the last instance
        /// that ran Init.
        /// </summary>
        public static CGuiExploreMode Instance
        {
            get { return _instance; }
            private set { }
        }
		
		

		
		public CGuiExploreMode()
    	{
    	}


        /// <summary>
        /// The button map is created empty because this panel registers no localized buttons. The
        /// welcome text goes into the rich label map rather than the plain label map.
        /// </summary>
        private void InitLocalization()
        {
            currentLanguage[goPanel.name] = Language.en;
            ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();

            ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
            ListDfLabels[goPanel.name]["HeaderTitle"] = LabelID.WELCOME_PANELTITLE;
            
            ListDfRichLabels[goPanel.name] = new Dictionary<string, LabelID>();
            ListDfRichLabels[goPanel.name]["WelcomeContent"] = LabelID.WELCOME_CONTENT;
        }


        /*
        implements abstract class CGuiDialog
       _____  _    _ ____  _      _____ _____      _______      _______ 
      |  __ \| |  | |  _ \| |    |_   _/ ____|    / ____\ \    / / ____|
      | |__) | |  | | |_) | |      | || |        | |     \ \  / / (___  
      |  ___/| |  | |  _ <| |      | || |        | |      \ \/ / \___ \ 
      | |    | |__| | |_) | |____ _| || |____    | |____   \  /  ____) |
      |_|     \____/|____/|______|_____\_____|    \_____|   \/  |_____/ 

        */
        public override void Init()
        {
            InitLocalization();
            _instance = this;
        }
        

	}

}
