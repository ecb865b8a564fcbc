/*
 * Collects recipients for sharing the geosound currently held by CGuiGeoSound and sends the share.
 * Contacts arrive as rows through the contact selector's callback, each row carrying a
 * CDataMonoUser. Typed addresses go into a textbox that OnGUI keeps in step with tempEditedEmails.
 * On the share event, the user doi of every row and the textbox text go out in one share request,
 * and a second request marks the sound published. The first callback closes the dialog on success;
 * the second sets MarkerDirty on CGuiGeoSound.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IXNOTOR
{
    public class CGuiShareGeoSound : CGuiDialog
    {
		public dfControl ContactsListElementPrefab;
		private dfPanel mainPanel;
		private dfScrollPanel contactsScrollPanel;
		private CUserContact userContact;

		/// <summary>
		/// Text typed in the IMGUI text area, kept between frames and emptied on each open.
		/// </summary>
		private string tempEditedEmails;

		
		private void InitLocalization (){
			currentLanguage[goPanel.name] = Language.fr;
			
			ListDfButtons[goPanel.name] = new Dictionary<string, LabelID> ();
			
			ListDfButtons[goPanel.name]["CloseButton"] 			= LabelID.CLOSE;
			ListDfButtons[goPanel.name]["ShareButton"] 			= LabelID.SHARE;
			ListDfButtons[goPanel.name]["SelectButton"]			= LabelID.SELECTCONTACTS;
			ListDfButtons[goPanel.name]["ExistingContactsTitle"]= LabelID.EXISTINGCONTACTS;
			ListDfButtons[goPanel.name]["EmailsContactsTitle"]	= LabelID.EMAILSCONTACTS;

			ListDfLabels[goPanel.name]	= new Dictionary<string, LabelID> ();
			
			ListDfLabels[goPanel.name]["Title"] 				= LabelID.SHAREASOUND;

		}


		public override void Init ()
		{
				InitLocalization ();
				userContact = CUserContact.Instance;
				mainPanel = goPanel.GetComponent<dfPanel> ();
				contactsScrollPanel = mainPanel.Find<dfScrollPanel> ("ContactsScrollPanel");
		}

			//-----------------------------------------------------------
			// dispatch event and delegate

		public override void DispatchEvent (EVENTS.GameEvent e)
		{
				// Dispatch event waiting it's my target
				if (e.target == this.GetType ().Name) {
						switch (e.gameEvent) {						
						case EVENTS.GameEventType.Open:
								OpenShareGeoSoundPanel ();
								break;
						case EVENTS.GameEventType.Close:
								CloseShareGeoSoundPanel ();
								break;
						case EVENTS.GameEventType.OpenContactSelector:
								OpenContactSelector ();
								break;
						case EVENTS.GameEventType.ShareGeoSound:
								ShareGeoSound ();
								break;
						case EVENTS.GameEventType.DeleteContact:
							DeleteContact(e.control);
							break;
									
						}
				}
		}
		private void DeleteContact(dfControl control)
		{

				// The event comes from a button inside the row, so the row is the parent; removing
				// it drops that contact from the next share.
				contactsScrollPanel.RemoveControl (control.Parent);
				Destroy (control.Parent.gameObject);
		}
		public void OpenContactSelector ()
		{
				CGuiUserContactSelector guiUserContactSelector = IxnoTor.Instance.GetComponent<CGuiUserContactSelector> ();
				// This dialog's own list is handed over, and picked contacts come back through
				// ContactSelectorSelectDelegate as new rows.
				guiUserContactSelector.OpenContactSelectorPanel (contactsScrollPanel, ContactSelectorSelectDelegate, ContactSelectorCloseDelegate);
		}
		
		public void ContactSelectorSelectDelegate (CDataMonoUser userContact)
		{
								
					dfPanel contactInfo = (Instantiate (ContactsListElementPrefab)) as dfPanel;
					// ShareGeoSound reads this component from every row in the list, so each row
					// needs one.
					contactInfo.gameObject.AddComponent<CDataMonoUser> ().Init (userContact);
					contactsScrollPanel.AddControl (contactInfo);
					contactInfo.Width = contactsScrollPanel.Width - contactsScrollPanel.ScrollPadding.horizontal;
					contactInfo.Find<dfLabel> ("ContactLabel").Text = userContact.fullname;
					// The row shows the contact's avatar, loaded by URL.
					contactInfo.Find<dfWebSprite> ("avatarfilename").URL = userContact.avatarfilename;
				
				
		}
		
		public void ContactSelectorCloseDelegate ()
		{
		}

		private void ShareGeoSound ()
		{
				CDataMonoGeoSound currentMonoGeoSound = IxnoTor.Instance.GetComponent<CGuiGeoSound> ().CurrentMonoGeoSound;
 
				Debug.Log("List emails...");
				// Despite the name, the list holds each row's userdoi, not an address.
				List<string> emails = new List<string>();
				for (int i = 0; i < contactsScrollPanel.Controls.Count; i++) {
						CDataMonoUser monoUser = contactsScrollPanel.Controls[i].GetComponent<CDataMonoUser> ();
						emails.Add (monoUser.userdoi);
				}
				// Typed addresses are sent as one unsplit string alongside the doi list.
				string emailsTo = mainPanel.Find<dfTextbox> ("UserEmailTextbox").Text;
				Globals.waiting.SetWaitingMessage("Envoi des invitations...").OpenWaitingPanel(false);
				// Both requests start at once; neither waits for the other's reply.
				CGeoSound.Instance.shareGeoSound (currentMonoGeoSound.doi, emails.ToArray(), emailsTo, ShareGeoSoundDelegate);
				// Sharing also sets the published flag to 1 for the same sound.
				CGeoSound.Instance.setGeoSoundPublished (currentMonoGeoSound.doi, 1, publishDelegate);
		}
		
		private void ShareGeoSoundDelegate (string action, Dictionary<string, object> j)
		{
				// The waiting panel closes whether or not the share failed; the dialog closes only
				// on success.
				Globals.waiting.ClosePanel (null);
				if (!guiError.CheckAndDisplayError (action)) {
						CloseShareGeoSoundPanel ();
				}
		}
		
		private void publishDelegate (string action, Dictionary<string, object> j)
		{
				if (!guiError.CheckAndDisplayError (action)) {
						CGuiGeoSound guiGeoSound = IxnoTor.Instance.GetComponent<CGuiGeoSound> ();
						guiGeoSound.MarkerDirty = true;
				}
		}

		
		void OnGUI ()
		{
				// Drawing is skipped while an error panel exists, so the text area does not cover
				// it.
				if (goPanel.activeInHierarchy &&  GameObject.Find ("ErrorPanel") == null) {
						dfTextbox dftb = mainPanel.Find<dfTextbox> ("UserEmailTextbox");
						// Each frame an IMGUI text area is drawn over the textbox's screen
						// rectangle and its text copied back into the textbox, which ShareGeoSound
						// reads.
						tempEditedEmails = GUI.TextArea (dftb.GetScreenRect (), tempEditedEmails);
						dftb.Text = tempEditedEmails;
				}
		}


		public void OpenShareGeoSoundPanel ()
		{			
				   // Contacts chosen in an earlier session are cleared on each open.
				   clearScrollPanel (contactsScrollPanel);
				   OpenPanel ();
				   tempEditedEmails = string.Empty;

		}
		
		public void CloseShareGeoSoundPanel ()
		{
				ClosePanel (null);
		}

    }
}
