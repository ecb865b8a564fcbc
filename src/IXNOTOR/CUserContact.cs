/*
 * Talks to the server's contact actions: creating or deleting a contact link to another user by
 * doi, and listing the user's contacts one page at a time. Each call keeps its callback under the
 * action name and sends a WebRequest through WebController.contactRequest. The reply delegates
 * parse the JSON, record a failed status in CError, and then call and remove the stored callback,
 * so each callback runs at most once. One callback is kept per action, so a new request of the
 * same action before the reply replaces the earlier caller's callback.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using System;
using System.Xml.Serialization;

namespace IXNOTOR {
	public class CUserContact {
		private static volatile CUserContact _instance;
		private WebController webController;
		private Dictionary<string, UserContactResultDelegate> 	callBacksResult;
		private Dictionary<string, UserContactActionDelegate> 	callBacksAction;
		/// <summary>
		/// Created in Init; listUserContact uses the CNavigControl it is passed, not this one.
		/// </summary>
		public CNavigControl navigControl;
		private static object _lock = new object();

		public static CUserContact Instance
		{
			get 
			{
				if (_instance == null)
				{
					lock (_lock)
					{
						if (_instance == null)
							_instance = new CUserContact();
						_instance.Init();
					}
				}
				return _instance;
			}
		}
		
		private CUserContact() {
		}
		
		private void Init() {
			webController = WebController.Instance;
			callBacksResult = new Dictionary<string, UserContactResultDelegate>();
			callBacksAction = new Dictionary<string, UserContactActionDelegate>();
			navigControl = new CNavigControl();
		}

		public void genericActionDelegate(WebRequest webRequest, string returnedString) {
			Dictionary<string, object> j = Json.Deserialize(returnedString) as Dictionary<string, object>;
			
			if (CWebInterface.checkJsonErrorStatus(ref j)) {
			}
			else
				CError.Instance.PushJSonError(returnedString, webRequest.actionName);

			if (callBacksAction.ContainsKey(webRequest.actionName)) {
				callBacksAction[webRequest.actionName](j);
				callBacksAction.Remove(webRequest.actionName);
			}
		}

		public void createUserContact(string linkeduserdoi, UserContactActionDelegate callBack) {
			callBacksAction["createUserContact"] = callBack; 
			WebRequest webRequest = new WebRequest("createUserContact", this);
			webRequest.addParameter("linkeduserdoi", linkeduserdoi);
			webRequest.delegateFunction = genericActionDelegate;
			webController.contactRequest(webRequest);
		}

		public void deleteUserContact(string linkeduserdoi, UserContactActionDelegate callBack) {
			callBacksAction["deleteUserContact"] = callBack; 
			WebRequest webRequest = new WebRequest("deleteUserContact", this);
			webRequest.addParameter("linkeduserdoi", linkeduserdoi);
			webRequest.delegateFunction = genericActionDelegate;
			webController.contactRequest(webRequest);
		}

		/// <summary>
		/// Paging comes from the caller's control; both contact dialogs send 30 items per page, the
		/// page number and an empty orderby.
		/// </summary>
		public void listUserContact(UserContactResultDelegate callBack, CNavigControl navigControl) {
			callBacksResult["listUserContact"] = callBack; 
			WebRequest webRequest = new WebRequest("listUserContact", this);
			webRequest.addParameter("control[itemperpage]", navigControl.itemperpage);
			webRequest.addParameter("control[page]", navigControl.page);
			webRequest.addParameter("control[orderby]", navigControl.orderby);
			webRequest.delegateFunction = listUserContactDelegate;
			webController.contactRequest(webRequest);
		}
		
		public void listUserContactDelegate(WebRequest webRequest, string returnedString) {
			List<CDataUser> userContacts = new List<CDataUser>();
			CNavigControlInfo controlInfo = new CNavigControlInfo();
			Dictionary<string, object> j = Json.Deserialize(returnedString) as Dictionary<string, object>;
			if (CWebInterface.checkJsonErrorStatus(ref j))	{
				// nbItem sets how many entries of userprofiles are parsed, each through
				// CUser.PopulateUser.
				int nbItem = Mathf.FloorToInt((long)j["nbItem"]);
				for (int i = 0; i < nbItem; i++) {
					CDataUser userContact = new CDataUser();
					userContacts.Add(CUser.PopulateUser(ref userContact, (Dictionary<string, object>)((List<object>)j["userprofiles"])[i]));
				}
				if (j.ContainsKey("info")) {
					Dictionary<string, object> info = (Dictionary<string, object>)j["info"];
					// Missing info fields fall back to page 1, 0 items and 0 pages, and when info
					// itself is absent controlInfo keeps whatever CNavigControlInfo starts with.
					controlInfo.currentpage = !info.ContainsKey("currentpage") ? 1 : Convert.ToInt32(info["currentpage"]);
					controlInfo.nbitem = !info.ContainsKey("nbitem") ? 0 : Convert.ToInt32(info["nbitem"]);
					controlInfo.nbpage = !info.ContainsKey("nbpage") ? 0 : Convert.ToInt32(info["nbpage"]);
				}
			}
			else
				CError.Instance.PushJSonError(returnedString, webRequest.actionName);
			
			// An error reply still reaches the callback, with an empty list and default paging;
			// the contact dialogs tell it apart by asking CError.
			if (callBacksResult.ContainsKey(webRequest.actionName)) {
				callBacksResult[webRequest.actionName](userContacts, controlInfo);
				callBacksResult.Remove(webRequest.actionName);
			}
		}
	}
}
