/*
 * Drives the login, logout, lost-password and terms-of-use steps of the interface, sending each
 * request through CUser and handling the reply in a matching callback. DispatchEvent turns events
 * aimed at this class into panel and request calls. A successful login closes the login panel and
 * asks for the terms status for IxnoTor's cguVersion, opening the agreement when the terms are not
 * accepted; accepting or refusing then goes back through CUser. The callbacks read failures from
 * CError by request key rather than from the reply data. Init builds both panels' localization
 * tables and hides the lost-password panel.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using EVENTS;

namespace IXNOTOR
{
	public class CGuiUser : CGuiDialog
	{
		public GameObject goLostPasswordPanel;

		public dfControl compositionModeOnButton;
    
		/// <summary>
		/// Keys every table by the panel GameObject's name, so goPanel and goLostPasswordPanel must
		/// both be assigned before this runs; each maps a child control name to the LabelID it
		/// displays, with French as the starting language.
		/// </summary>
		private void InitLocalization()
		{

			currentLanguage[goPanel.name] = Language.fr;

			ListDfButtons[goPanel.name]= new Dictionary<String, LabelID>();
			ListDfButtons[goPanel.name]["CloseButton"] = LabelID.BACK;
			ListDfButtons[goPanel.name]["CreateAccountButton"] = LabelID.CREATEACCOUNT_BUTTON;
			ListDfButtons[goPanel.name]["LoginButton"] = LabelID.LOGIN_BUTTON;
            ListDfButtons[goPanel.name]["LostPasswordButton"] = LabelID.LOSTPASSWORD_BUTTON;

			ListDfLabels[goPanel.name]= new Dictionary<String, LabelID>();
			ListDfLabels[goPanel.name]["HeaderTitle"] = LabelID.LOGIN_PANELTITLE;
			ListDfLabels[goPanel.name]["PasswordTitle"] = LabelID.PASSWORD_TITLE;
			ListDfLabels[goPanel.name]["LoginTitle"] = LabelID.IDENT_TITLE;


			currentLanguage[goLostPasswordPanel.name] = Language.fr;

			ListDfButtons[goLostPasswordPanel.name] = new Dictionary<String, LabelID>();
			ListDfButtons[goLostPasswordPanel.name]["CloseButton"] = LabelID.BACK;
			ListDfButtons[goLostPasswordPanel.name]["SendButton"] = LabelID.SEND;
            ListDfButtons[goLostPasswordPanel.name]["EmailTitle"] = LabelID.EMAIL;

			ListDfLabels[goLostPasswordPanel.name]= new Dictionary<String, LabelID>();
			ListDfLabels[goLostPasswordPanel.name]["HeaderTitle"] = LabelID.LOSTPASSWORD_PANELTITLE;
		}      

		/// <summary>
		/// Localization is set up first, and then the lost-password panel is hidden so that it
		/// starts closed.
		/// </summary>
		public override void Init()
		{
			InitLocalization ();

			goLostPasswordPanel.SetActive (false);

            // Each call to Init adds one more handler, which recomputes the lost-password panel's
            // size and position whenever the orientation changes.
            CGuiCameraHelper.Instance.OnOrientationChanged += () => {
                computeSizeAndPosition(goLostPasswordPanel);
            };
		}
        
        //
        // Event Dispatching
        //
        public override void DispatchEvent(GameEvent e)
        {
            // An event is handled only when its target string equals this object's runtime type
            // name; other targets and unlisted event types are ignored.
            if (e.target == GetType().Name) {
                switch(e.gameEvent) {
                case GameEventType.Open:
                    OpenLoginPanel();
                    break;
                case GameEventType.Close:
                    CloseLoginPanel();
                    break;
                case GameEventType.Login:
                    DoLogin();
                    break;
                case GameEventType.Logout:
                    // Passing true means a user-triggered logout always goes through the
                    // confirmation panel first.
                    DoLogout(true);
                    break;
                case GameEventType.OpenLostPasswordPanel:
                    OpenLostPasswordPanel ();
                    break;
                case GameEventType.CloseLostPasswordPanel:
                    CloseLostPasswordPanel ();
                    break;
                case GameEventType.SendLostPassword:
                    // Also passes true, so the lost-password email is sent only after
                    // confirmation.
                    DoLostPassword(true);
                    break;
                default:
                    break;
                }
            }
        }

        public void OpenLoginPanel() {
            // The textboxes are cleared only when OpenPanel returns true, so a reopened login
            // panel does not show earlier input.
            if (OpenPanel()) {
                dfPanel panel = goPanel.GetComponent<dfPanel> ();
                panel.Find<dfTextbox> ("login").Text = String.Empty;
                panel.Find<dfTextbox> ("password").Text = String.Empty;
            }
        }

        public void CloseLoginPanel() {
            ClosePanel();
        }

        private void DoLogin() {
            dfPanel panel = goPanel.GetComponent<dfPanel> ();
            CUser cuser = CUser.Instance;
            String login = panel.Find<dfTextbox> ("login").Text;
            String password = panel.Find<dfTextbox> ("password").Text;
            // Both values are passed exactly as typed, empty strings included; the outcome arrives
            // later in DoLoginDelegate.
            cuser.Login (login, password, DoLoginDelegate);
        }
        
        private void DoLoginDelegate(List<CDataUser> users) {
            // On success the status of the terms of use for the current cguVersion is asked; the
            // agreement opens when they aren't accepted.
            if (CError.Instance.IsError("login")) {
                // Failure is detected through CError's "login" entry, not through the users
                // argument, which this callback never reads.
                IxnoTor.Instance.GetComponent<CGuiError> ().OpenErrorPanel ("login");
            } else {
                CloseLoginPanel();
                CUser.Instance.GetConditionsStatus (IxnoTor.Instance.cguVersion, GetConditionsStatusDelegate);
            }            
        }
      
        //
        //Logout button
        //
        public void DoLogout() {
            DoLogout(true);
        }

        /// <summary>
        /// Two-pass flow: with true, only the confirmation panel opens; with false, the logout
        /// request is sent and CGuiGeoSound's markers are flagged dirty immediately, without
        /// waiting for DoLogoutDelegate.
        /// </summary>
        public void DoLogout(bool flagDisplayConfPanel) {

            CGuiConfirmation confirmation = IxnoTor.Instance.GetComponent<CGuiConfirmation> ();

            if (flagDisplayConfPanel) {
                // The confirmation calls back DoLogout(bool) with false, which does the actual
                // sign-out.
                confirmation.OpenConfirmationPanel (MessageID.MESS_logout, DoLogout);
            } else {
                CUser.Instance.Logout (DoLogoutDelegate);
                IxnoTor.Instance.GetComponent<CGuiGeoSound>().MarkerDirty = true;
            }
        }

        private void DoLogoutDelegate()
        {
        }

        //
        //Lost Password
        //
        private void OpenLostPasswordPanel() {
            if (OpenPanel(goLostPasswordPanel)) {
            }
        }
        
        /// <summary>
        /// Same two-pass pattern as DoLogout: the confirmation calls back with false, and only then
        /// is the email read from the lost-password panel and sent, as typed and unchecked.
        /// </summary>
        private void DoLostPassword(bool flagDisplayConfPanel)
        {
            CGuiConfirmation confirmation = IxnoTor.Instance.GetComponent<CGuiConfirmation> ();
            if (flagDisplayConfPanel) {
                confirmation.OpenConfirmationPanel(MessageID.MESS_lostpassword, DoLostPassword);
            } else {
                dfPanel panel = goLostPasswordPanel.GetComponent<dfPanel> ();
                String email = panel.Find<dfTextbox> ("email").Text;
                CUser.Instance.SendLostPassword (email, DoLostPasswordDelegate);
            }
        }
        
        /// <summary>
        /// The reply dictionary is ignored; CloseLostPasswordPanel decides between showing the
        /// error and closing, based on CError's "lostpassword" entry.
        /// </summary>
        private void DoLostPasswordDelegate(Dictionary<string, object> j)
        {
            CloseLostPasswordPanel ();
        }

        private void CloseLostPasswordPanel()
        {
            // Because CError is checked first, the panel stays open while "lostpassword" is
            // reported as an error, whether this is reached from the send callback or from the
            // close event.
            if (CError.Instance.IsError("lostpassword")) {
                IxnoTor.Instance.GetComponent<CGuiError> ().OpenErrorPanel ("lostpassword");
            } else {
                ClosePanel(goLostPasswordPanel);
            }
        }

        //
        //gestion du panel des conditions d'utilisation
        //

		public void GetConditionsStatusDelegate (Dictionary<string, object> j) {
			// On a "getUserCguStatus" error, the terms check is skipped and the user stays logged
			// in with the error panel shown.
			if (CError.Instance.IsError ("getUserCguStatus")) {
				IxnoTor.Instance.GetComponent<CGuiError> ().OpenErrorPanel ("Conditions d'utilisation");
			} else {

				// Convert.ToInt32 accepts a boxed number or a numeric string, and a missing
				// "status" key throws. Only 1 counts as accepted; for example, 0 opens the
				// agreement.
				int status = Convert.ToInt32 (j["status"]);
				if (status == 1) {
					//ok
				}else {
					GameObject.Find("IxnoTor").GetComponent<CGuiAgreement>().OpenAgreementForAccepting();
				}
				
			}

		}
        
		/// <summary>
		/// Refuses the terms for the same cguVersion that the status query used; the answer comes
		/// back in RejectConditionsDelegate.
		/// </summary>
		public void RejectConditions () {
			CUser.Instance.RejectConditions (IxnoTor.Instance.cguVersion, RejectConditionsDelegate);
		}
		
		public void RejectConditionsDelegate (Dictionary<string, object> j) {
			if (CError.Instance.IsError ("setUserCguStatus")) {
				IxnoTor.Instance.GetComponent<CGuiError> ().OpenErrorPanel ("Conditions d'utilisation");
			} else {
                // Passing false signs the user out at once without a confirmation panel, before
                // the agreement closes.
                DoLogout(false);
				GameObject.Find("IxnoTor").GetComponent<CGuiAgreement>().ClosePanel();
			}
		}

		public void AcceptConditions () {
			// Acceptance is recorded for the current cguVersion; on success only the agreement
			// panel closes, and the session continues.
			CUser.Instance.AcceptConditions (IxnoTor.Instance.cguVersion, AcceptConditionsDelegate);
		}
		
		private void AcceptConditionsDelegate (Dictionary<string, object> j) {
			if (CError.Instance.IsError ("setUserCguStatus")) {
				IxnoTor.Instance.GetComponent<CGuiError> ().OpenErrorPanel ("Conditions d'utilisation");
			} else {
				GameObject.Find("IxnoTor").GetComponent<CGuiAgreement>().ClosePanel();
			}
		}
      
	}
}
