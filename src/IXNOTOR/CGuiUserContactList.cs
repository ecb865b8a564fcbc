/*
 * Dialog that shows the user's contacts as rows in a scroll panel, one page at a time, and lets a
 * row be opened or deleted. Events whose target is this class name are dispatched here; opening
 * resets paging and asks CUserContact for page 1, and bindUserContact builds rows from the reply.
 * Each row carries a CDataMonoUser, which is how deletion later finds the contact's userdoi.
 * Deleting goes through the confirmation panel, which is handed DeleteContact as its callback.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using System;

namespace IXNOTOR {
	public class CGuiUserContactList : CGuiDialog {
		public dfControl ContactsListElementPrefab;
		private dfPanel mainPanel;
		private dfScrollPanel contactsScrollPanel;
		private CUserContact userContact;
		
		/// <summary>
		/// nbpage comes from the last server reply, so on the last page the next arrow is disabled
		/// instead of sending a request.
		/// </summary>
		public void NextPage() {
			if (navigControl.page < navigControl.nbpage) {
				navigControl.page ++;
				clearScrollPanel(contactsScrollPanel);
				userContact.listUserContact(bindUserContact, navigControl);			
			}
			else	
    			nextPage.enabled = false;
		}
		
		public void PreviousPage() {
			// Pages start at 1 here, so previous stops at page 1.
			if (navigControl.page > 1) {
				navigControl.page --;
				clearScrollPanel(contactsScrollPanel);
				userContact.listUserContact(bindUserContact, navigControl);			
			}
			else
    			previousPage.enabled = false;
		}

		void InitLocalization() {
			currentLanguage[goPanel.name] = Language.fr;
			ListDfButtons[goPanel.name] = new Dictionary<string, LabelID >();
			ListDfButtons[goPanel.name]["CloseButton"] = LabelID.CLOSE;
			ListDfLabels[goPanel.name] = new Dictionary<string, LabelID >();
			ListDfLabels[goPanel.name]["Title"] = LabelID.USERCONTACTSTITLE;
		}

		public override void Init() {
			InitLocalization();
			userContact = CUserContact.Instance;
			mainPanel = goPanel.GetComponent<dfPanel>();
			contactsScrollPanel = mainPanel.Find<dfScrollPanel>("ContactsScrollPanel");
			navigPanel = mainPanel.Find<dfPanel>("Navig");
			nextPage = navigPanel.Find<dfSprite>("NextPage");
			previousPage = navigPanel.Find<dfSprite>("PreviousPage");
			navigControl = new CNavigControl();
		}
		
		public override void DispatchEvent(EVENTS.GameEvent e) {
			if (e.target == this.GetType().Name) {
				switch(e.gameEvent) {
				case EVENTS.GameEventType.Open:
					OpenContactListPanel();
					break;
				case EVENTS.GameEventType.Close:
					CloseContactListPanel();
					break;
				case EVENTS.GameEventType.DeleteContact:
					DeleteContact(true, e.control);
					break;
				case EVENTS.GameEventType.OpenContactPanel:
					IxnoTor.Instance.GetComponent<CGuiUserContact>().OpenUserContactPanel(e.control);
					break;
				}
			}
		}
		
		/// <summary>
		/// Appends one row per contact beneath any rows already in the panel; the clearScrollPanel
		/// call before each request is what keeps pages from piling up.
		/// </summary>
		void bindUserResources(ref List<CDataUser> userContacts, ref dfScrollPanel scrollPanel, dfControl prefab, bool editmode, bool ownermode) {
			if (scrollPanel != null) {
				foreach (CDataUser entry in userContacts) {
					dfPanel row = UnityEngine.Object.Instantiate(prefab) as dfPanel;
					// DeleteContact later reads this component from the row to get the contact's
					// userdoi.
					row.gameObject.AddComponent<CDataMonoUser>().Init<CDataUser, CDataMonoUser>(entry);
					scrollPanel.AddControl(row);
					// Count is read after AddControl, so one is taken off and the first row sits at
					// 0; for example, with rows of height 40 the second row is at y 40.
					row.RelativePosition = new Vector3(0, (scrollPanel.Controls.Count - 1) * row.Size.y);
					row.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;
					row.Find<dfLabel>("ContactLabel").Text = entry.fullname;
					row.Find<dfWebSprite>("avatarfilename").URL = entry.avatarfilename;
				}
				scrollPanel.Reset();
			}
			if(editmode) {
			}
		}

		/// <summary>
		/// Reply callback for listUserContact; on error no rows are added and the error panel opens
		/// instead. NbPage and CurrentPage are set alongside navigControl so UpdateNavigControl
		/// sees the new paging.
		/// </summary>
		void bindUserContact(List<CDataUser> userContacts, CNavigControlInfo controlInfo) {
			if (!CError.Instance.IsError("listUserContact")) {
				navigControl.nbitem = controlInfo.nbitem;
				navigControl.nbpage = NbPage = controlInfo.nbpage;
				navigControl.currentpage = CurrentPage = controlInfo.currentpage;
				UpdateNavigControl();
				bindUserResources(ref userContacts, ref contactsScrollPanel, ContactsListElementPrefab, true, true);
			}
			else
				IxnoTor.Instance.GetComponent<CGuiError>().OpenErrorPanel("listUserContact");

		}
		
		/// <summary>
		/// The DeleteContact event passes true, which only opens the confirmation panel with this
		/// method as its callback; a call with false sends the delete and removes the row at once,
		/// without waiting for the reply.
		/// </summary>
		void DeleteContact(bool flagDisplayConfPanel, dfControl control) {
			// control is a button inside a row, so its parent is the row carrying CDataMonoUser.
			CDataMonoUser user = control.Parent.GetComponent<CDataMonoUser>();

			if (flagDisplayConfPanel) {
				CGuiConfirmation confirmation = IxnoTor.Instance.GetComponent<CGuiConfirmation>();
				confirmation.OpenConfirmationPanel(MessageID.MESS_deletecontact, control, DeleteContact);
			}
			else if (user != null) {
				CUserContact.Instance.deleteUserContact(user.userdoi, DeleteContactDelegate);
				contactsScrollPanel.RemoveControl(control.Parent);
			}
		}

		void DeleteContactDelegate(Dictionary<string, object> j) {
			// A failed delete is shown, since its row is already gone.
			if (CError.Instance.IsError("deleteUserContact"))
				IxnoTor.Instance.GetComponent<CGuiError>().OpenErrorPanel("deleteUserContact");
		}
		
		public void OpenContactListPanel() {
			clearScrollPanel(contactsScrollPanel);
			// Every open restarts at page 1 with 30 contacts per page and no ordering, and
			// disables navigPanel before the request is sent.
			navigControl.itemperpage = 30;
			navigControl.page = 1;
			navigControl.orderby = string.Empty;
			navigPanel.enabled = false;
			userContact.listUserContact(bindUserContact, navigControl);			
			OpenPanel();
		}
		
		public void CloseContactListPanel() {
			ClosePanel(null);
		}
	}

}
