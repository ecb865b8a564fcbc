/*
 * Dialog that lists contacts for picking: choosing a row removes it and passes its CDataMonoUser
 * to the caller's select delegate. A caller can pass the scroll panel holding contacts it has
 * already chosen, and while uniqueMode is set, which Init always does, those contacts get no row
 * here. Only page 1 of 30 contacts is requested, and closing runs the caller's close delegate
 * before the panel closes.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using System;

namespace IXNOTOR {
	public class CGuiUserContactSelector : CGuiDialog {
		public dfControl ContactsListElementPrefab;
		private dfPanel mainPanel;
		private dfScrollPanel contactsScrollPanel;
		private CUserContact userContact;
		private ContactSelectDelegate contactSelectDelegate;
		private ContactCloseDelegate contactCloseDelegate;
		private dfScrollPanel parentScrollPanel;
		/// <summary>
		/// When true, contacts already present in parentScrollPanel are left out of the list.
		/// </summary>
		bool uniqueMode;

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
			uniqueMode = true;
			navigControl = new CNavigControl();
		}
		
		public override void DispatchEvent(EVENTS.GameEvent e) {
			if (e.target == this.GetType().Name) {
				switch(e.gameEvent) {
				case EVENTS.GameEventType.Open:
					OpenContactSelectorPanel();
					break;
				case EVENTS.GameEventType.Close:
					CloseContactSelectorPanel();
					break;
				case EVENTS.GameEventType.SelectContact:
					SelectContact(e.control);
					break;
				}
			}
		}
		
		void bindUserResources(ref List<CDataUser> userContacts, ref dfScrollPanel scrollPanel, dfControl prefab) {
			if (scrollPanel != null) {
				foreach (CDataUser entry in userContacts) {
					// A non-null result from SearchContactControl for this userdoi in the caller's
					// panel skips the contact.
					if (parentScrollPanel != null && uniqueMode) {
						if (SearchContactControl(parentScrollPanel, entry.userdoi) != null)
							continue;
					}

					dfPanel row = UnityEngine.Object.Instantiate(prefab) as dfPanel;
					row.gameObject.AddComponent<CDataMonoUser>().Init<CDataUser, CDataMonoUser>(entry);
					scrollPanel.AddControl(row);
					row.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;
					row.Find<dfLabel>("ContactLabel").Text = entry.fullname;
					row.Find<dfWebSprite>("avatarfilename").URL = entry.avatarfilename;
				}
				scrollPanel.Reset();
			}
		}
		
		/// <summary>
		/// Reply callback for listUserContact; an error leaves the list empty and opens the error
		/// panel.
		/// </summary>
		void bindUserContact(List<CDataUser> userContacts, CNavigControlInfo controlInfo) {
			if (!CError.Instance.IsError("listUserContact")) {
				navigControl.nbitem = controlInfo.nbitem;
				navigControl.nbpage = controlInfo.nbpage;
				navigControl.currentpage = controlInfo.currentpage;
				bindUserResources(ref userContacts, ref contactsScrollPanel, ContactsListElementPrefab);
			}
			else
				IxnoTor.Instance.GetComponent<CGuiError>().OpenErrorPanel("listUserContact");
		}

		void SelectContact(dfControl control) {
			CDataMonoUser user = control.Parent.GetComponent<CDataMonoUser>();
			if (user != null) {
				// The row goes before the delegate runs, so one contact cannot be picked twice
				// from the open list.
				contactsScrollPanel.RemoveControl(control.Parent);
				if (contactSelectDelegate != null)
					contactSelectDelegate(user);
			}
		}
		
		public void OpenContactSelectorPanel() {
			// Used for the plain Open event: with no parent panel and no delegates, nothing is
			// filtered and a pick only removes its row.
			OpenContactSelectorPanel(null, null, null);
		}
		
		public void OpenContactSelectorPanel(dfScrollPanel scrollPanel, ContactSelectDelegate selectDelegate, ContactCloseDelegate closeDelegate) {
			parentScrollPanel = scrollPanel;
			contactSelectDelegate = selectDelegate;
			contactCloseDelegate = closeDelegate;
			clearScrollPanel(contactsScrollPanel);
			navigControl.itemperpage = 30;
			navigControl.page = 1;
			navigControl.orderby = string.Empty;
			userContact.listUserContact(bindUserContact, navigControl);			
			OpenPanel();
		}
		
		public void CloseContactSelectorPanel() {
			if (contactCloseDelegate != null)
				contactCloseDelegate();
			ClosePanel(null);
		}
	}
	
}
