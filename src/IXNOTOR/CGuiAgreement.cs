/*
 * Drives the agreement dialog, which can show two button layouts. Init maps the panel's buttons
 * and two content labels to label IDs under the panel's name, in English. An Open event addressed
 * to this class shows the read-only layout with only the close button. OpenAgreementForAccepting,
 * called directly, shows accept and decline instead. A Close event hides the panel.
 */
using UnityEngine;
using EVENTS;
using System.Collections.Generic;

namespace IXNOTOR
{
	public class CGuiAgreement : CGuiDialog
	{

		/*
	    ____ _____ _____ _____ ______  _____ 
	   / ____|  ___|_   _|_   _|  ____|/ ____|
	  | |  __| |__   | |   | | | |__  | (___  
	  | | |_ |  __|  | |   | | |  __|  \___ \ 
	  | |__| | |___ _| |_ _| |_| |____ ____) |
	   \_____|_____|_____|_____|______|_____/ 

		*/

		
		public CGuiAgreement()
    	{
    	}


        /// <summary>
        /// Keys are child control names. CloseButton, OKButton and DeclineButton all get labels,
        /// although each layout shows only some of them.
        /// </summary>
        private void InitLocalization()
        {
            currentLanguage[goPanel.name] = Language.en;
            ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
            ListDfButtons[goPanel.name]["CloseButton"] = LabelID.BACK;
            ListDfButtons[goPanel.name]["OKButton"] = LabelID.ACCEPT;
            ListDfButtons[goPanel.name]["DeclineButton"] = LabelID.DECLINE;

            ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
            ListDfLabels[goPanel.name]["HeaderTitle"] = LabelID.AGREEMENT_PANELTITLE;
            ListDfLabels[goPanel.name]["AgreementContent0"] = LabelID.AGREEMENT_CONTENT0;
            ListDfLabels[goPanel.name]["AgreementContent1"] = LabelID.AGREEMENT_CONTENT1;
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
		public override void Init() {
            InitLocalization();
        }
		/// <summary>
		/// Only events whose target equals this type's name are handled. Event types other than
		/// Open and Close are dropped.
		/// </summary>
		public override void DispatchEvent (GameEvent e)
		{

			if (e.target == GetType().Name) {
				switch (e.gameEvent) {

				case GameEventType.Open:
					OpenAgreement ();
					break;
				case GameEventType.Close:
					ClosePanel(null);
					break;

				default:
					break;
				}
			}
		}
		/*
	   _____  _    _ ____  _      _____ _____      _    _ _____ 
	  |  __ \| |  | |  _ \| |    |_   _/ ____|    | |  | |_   _|
	  | |__) | |  | | |_) | |      | || |         | |  | | | |  
	  |  ___/| |  | |  _ <| |      | || |         | |  | | | |  
	  | |    | |__| | |_) | |____ _| || |____     | |__| |_| |_ 
	  |_|     \____/|____/|______|_____\_____|     \____/|_____|

		*/

		public void OpenAgreement(){
			// The panel is opened first and the buttons are toggled after, each looked up under
			// the Container child. If a child is missing, FindChild returns null and the chained
			// gameObject access throws.
			OpenPanel ();
			goPanel.transform.FindChild("Container").FindChild("OKButton").gameObject.SetActive(false);
			goPanel.transform.FindChild("Container").FindChild("CloseButton").gameObject.SetActive(true);
			goPanel.transform.FindChild("Container").FindChild("DeclineButton").gameObject.SetActive(false);
		}

		/// <summary>
		/// Mirror of OpenAgreement: accept and decline become visible and the close button is
		/// hidden, so the dialog can only be left by choosing one.
		/// </summary>
		public void OpenAgreementForAccepting(){
			OpenPanel ();
			goPanel.transform.FindChild("Container").FindChild("OKButton").gameObject.SetActive(true);
			goPanel.transform.FindChild("Container").FindChild("CloseButton").gameObject.SetActive(false);
			goPanel.transform.FindChild("Container").FindChild("DeclineButton").gameObject.SetActive(true);
		}

	}

}
