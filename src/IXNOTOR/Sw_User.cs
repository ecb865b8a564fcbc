/*
 * Holds the signed-in user's state and sends the account, profile, password and terms-of-use
 * requests for it through WebController. Every public request method stores the caller's callback
 * in a dictionary under the request's action name, then sends the request with a response handler.
 * The handler parses the JSON, checks its status, records failures in CError, then calls the
 * stored callback once and removes it. Login and Reconnect fill currentUser and persist the login,
 * channel and wlDoi in PlayerPrefs, and Logout clears them. CUserRights compares an object's
 * userdoi with the connected user's to decide ownership.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MiniJSON;

namespace IXNOTOR
	{

		public class CUser : CWebInterface
		{
				private static volatile CUser _instance;
				private static object _lock = new System.Object ();
		

	private WebController webController = null;
				
				/// <summary>
				/// Pending callbacks keyed by action name: at most one per action, and a second
				/// request for the same action before the reply replaces the first callback.
				/// </summary>
				Dictionary<string,UserResultDelegate> callBacksResult = null;
				Dictionary<string,UserBasicDelegate> callBacksBasic = null;
				Dictionary<string,UserActionDelegate> callBacksAction = null;
	
				private bool isConnected;
				private CDataUser currentUser;
				/// <summary>
				/// Saved in PlayerPrefs at login so ReconnectDelegate only restores a stored
				/// channel that was saved under the same value.
				/// </summary>
				string wlDoi = SettingsManager.GetValue(Settings.WL_DOI);
				private bool ownerMode = true;	// only to beta test on Android

				private CUser ()
				{
				}

				public bool OwnerMode {
						get {
								return ownerMode;
						}
						set {
								ownerMode = value;
						}
				}
		
				public bool IsConnected {
						get {
								return isConnected;
						}
			set {
								isConnected = value;
						}
				}

				public CDataUser CurrentUser {
						get {
								return currentUser;
						}
				}

				/// <summary>
				/// Reads currentUser only while connected; otherwise it returns false without
				/// looking at it.
				/// </summary>
				public bool isUserPro {
						get {
								if (isConnected)
										return currentUser.userType == IXNOTOR.UserType.Pro ? true : false;
								else
										return false;
						}
				}

				public bool isAdmin {
						get {
								if (isConnected)
										return currentUser.flagadmin;
								else
										return false;
						}
				}

				public static CUser Instance {
						get {
								// Created on first access; Init then builds the callback
								// dictionaries and a fresh empty user before the instance is
								// returned.
								if (_instance == null) {
										lock (_lock) {
												if (_instance == null) {
														_instance = new CUser ();
												}
							 _instance.Init ();
								}
						}

						return _instance;

				}
		}

				/// <summary>
				/// Replaces the user with an empty CDataUser rather than null, so properties that
				/// read CurrentUser do not hit a null reference.
				/// </summary>
				void resetUser ()
				{
						currentUser = new CDataUser ();
						isConnected = false;
				}
  
				void Init ()
				{
						webController = WebController.Instance;
						callBacksResult = new Dictionary<string, UserResultDelegate> ();
						callBacksAction = new Dictionary<string, UserActionDelegate> ();
						callBacksBasic = new Dictionary<string, UserBasicDelegate> ();
						resetUser ();
				}

		/// <summary>
		/// Fills the given user from one JSON object and returns that same instance. userdoi,
		/// firstname, lastname, email and userType must be present, or the dictionary indexer
		/// throws. The other keys fall back to an empty string, 0 or false.
		/// </summary>
		public static CDataUser PopulateUser (ref CDataUser user, Dictionary<string,object> j) 
		{
			user.userdoi 			= (string)	j ["userdoi"];
			user.userprofile_doi 	= (string)	(j.ContainsKey("userprofile_doi") ? j ["userprofile_doi"] : string.Empty);
			user.firstname 			= (string)	j ["firstname"];
			user.lastname 			= (string)	j ["lastname"];
			user.email 				= (string)	j ["email"];
			user.company 			= (string)	(j.ContainsKey("company") ? j ["company"] : string.Empty);
			user.information 		= (string)	(j.ContainsKey("information") ? j ["information"] : string.Empty);
			// Turns escaped slashes back into plain ones, e.g. "img\/a.png" becomes "img/a.png".
			user.avatarfilename 	= 			(j.ContainsKey("avatarfilename") ? j ["avatarfilename"].ToString().Replace("\\/","/") : string.Empty);
			user.thumbavatarfilename = 			(j.ContainsKey("thumbavatarfilename") ? j ["thumbavatarfilename"].ToString().Replace("\\/","/") : string.Empty);
			user.nbvisit 			= 			j.ContainsKey("nbvisit") ? Convert.ToInt32( j ["nbvisit"]) : 0;
			user.lastaccess 		= (string)	(j.ContainsKey("lastaccess") ? j ["lastaccess"] : string.Empty);
			// Parsed case-insensitively, so "pro" and "Pro" both give UserType.Pro.
			user.userType 			= (UserType) System.Enum.Parse(typeof(UserType), (string)j ["userType"], true);
			// Admin only when the value converts to exactly 1; 0, 2 or a missing key give false.
			user.flagadmin 			= 			j.ContainsKey("flagadmin") ? Convert.ToInt32( j ["flagadmin"]) == 1 : false;
			return user;
		}

		/// <summary>
		/// Shared reply handler for requests whose callback takes the raw JSON dictionary. The
		/// callback runs whether or not the status check passed, so callers check CError for the
		/// action name to tell failure from success.
		/// </summary>
		public void genericActionDelegate(WebRequest webRequest, string returnedString)
		{
			var j = MiniJSON.Json.Deserialize(returnedString) as Dictionary<string,object>;
			if (checkJsonErrorStatus(ref j))
			{	
			}
			else
			{
				CError.Instance.PushJSonError(returnedString, webRequest.actionName);
			}
			if (callBacksAction.ContainsKey(webRequest.actionName))
			{
				callBacksAction[webRequest.actionName](j);
				callBacksAction.Remove(webRequest.actionName);
			}
			
		}

		public void getUserProfile(UserResultDelegate callBack)
		{
			// Keyed by the action name, which must match the name given to WebRequest so the reply
			// handler can find this callback.
			callBacksResult["getUserProfile"] = callBack;
			WebRequest webRequest = new WebRequest("getUserProfile", this);
			webRequest.delegateFunction = new WebRequestDelegate(this.getUserProfileDelegate);
			webController.profileRequest(webRequest);
		}

		public void getUserContact(string userdoi, UserResultDelegate callBack)
		{
			callBacksResult["getUserContact"] = callBack;
			WebRequest webRequest = new WebRequest("getUserContact", this);
			webRequest.addParameter("userdoi", userdoi);
			// Reuses the profile handler; the callback is found under "getUserContact" because the
			// handler looks it up by the request's own action name.
			webRequest.delegateFunction = new WebRequestDelegate(this.getUserProfileDelegate);
			webController.profileRequest(webRequest);
		}

		public void getUserProfileDelegate(WebRequest webRequest, string returnedString)
		{
			// Left empty when the status check fails, so the callback then receives an empty list
			// instead of not running.
			List<CDataUser> results = new List<CDataUser>();
			var j = MiniJSON.Json.Deserialize(returnedString) as Dictionary<string,object>;
			if (checkJsonErrorStatus(ref j))
			{
				CDataUser user = new CDataUser();
				// Only the first entry of "userprofiles" is read.
				PopulateUser(ref user, (Dictionary<string,object> )((List<object>) j ["userprofiles"])[0]);
				results.Add(user);
				
			}
			else
			{
				CError.Instance.PushJSonError(returnedString, webRequest.actionName);
			}
			if (callBacksResult.ContainsKey(webRequest.actionName))
			{
				callBacksResult[webRequest.actionName](results);
				callBacksResult.Remove(webRequest.actionName);
			}
		}

		public void updateUserProfile(CDataUser userProfile, UserActionDelegate callBack)
		{
			callBacksAction["updateUserProfile"] = callBack;
			WebRequest webRequest = new WebRequest("updateUserProfile", this);
			webRequest.addParameter("data[firstname]", userProfile.firstname);
			webRequest.addParameter("data[lastname]", userProfile.lastname);
			webRequest.addParameter("data[email]", userProfile.email);
			// Company and information are sent only for Pro users.
			if (userProfile.userType == UserType.Pro)
			{
				webRequest.addParameter("data[company]", userProfile.company);
				webRequest.addParameter("data[information]", userProfile.information);
			}
			
			webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
			webController.profileRequest(webRequest);
		}

		public void updateUserProfileAvatar(string userprofiledoi, string pathToFile, UserActionDelegate callBack)
		{
			callBacksAction["updateUserProfileAvatar"] = callBack;
			WebRequest webRequest = new WebRequest("updateUserProfileAvatar", this);
			webRequest.addParameter("userprofiledoi", userprofiledoi);
			webRequest.addFile("picture", pathToFile);
			webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
			webController.profileRequest(webRequest);
		}
	public void updateUserProfileAvatar(byte[] binarydataFile, UserActionDelegate callBack)
	{
		callBacksAction["updateUserProfileAvatar"] = callBack;
		WebRequest webRequest = new WebRequest("updateUserProfileAvatar", this);
		webRequest.addBinaryData("picture", binarydataFile);
		webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
		webController.profileRequest(webRequest);
	}

	public void deleteUserProfileAvatar(UserActionDelegate callBack)
		{
			callBacksAction["deleteUserProfileAvatar"] = callBack;
			WebRequest webRequest = new WebRequest("deleteUserProfileAvatar", this);
			webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
			webController.profileRequest(webRequest);
		}

		public void createSubscriptionRequest(CDataUserRequest userRequest, UserActionDelegate callBack)
		{
			callBacksAction["createSubscriptionRequest"] = callBack;
			WebRequest webRequest = new WebRequest("createSubscriptionRequest", this);
			webRequest.addParameter("data[firstname]", userRequest.firstname);
			webRequest.addParameter("data[lastname]", userRequest.lastname);
			webRequest.addParameter("data[email]", userRequest.email);
			webRequest.addParameter("data[confemail]", userRequest.confemail);
			// Pro requests carry company and information; other requests carry login and password
			// fields instead.
			if (userRequest.flagpro) {
				webRequest.addParameter("data[company]", userRequest.company);
				webRequest.addParameter("data[information]", userRequest.information);
			} else {
				webRequest.addParameter("data[login]", userRequest.login);
				webRequest.addParameter("data[password]", userRequest.password);
				webRequest.addParameter("data[confpassword]", userRequest.confpassword);
			}
			// The flag is sent as 1 or 0, not as a boolean.
			webRequest.addParameter("data[flagpro]",userRequest.flagpro ? 1 : 0);
		
			webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
			webController.profileRequest(webRequest);
		}
		//sendLostPassword
		public void SendLostPassword(string email, UserActionDelegate callBack)
		{
			callBacksAction["lostpassword"] = callBack;
			WebRequest webrequest = new WebRequest("lostpassword", this);
			webrequest.addParameter("email", email);
			webrequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
			webController.loginRequest(webrequest);
		}
		//updateLoginPassword
		public void updateLoginPassword(string login, string oldpassword, string newpassword, string confnewpassword, UserActionDelegate callBack)
		{
			callBacksAction["updateLoginPassword"] = callBack;
			WebRequest webrequest = new WebRequest("updateLoginPassword", this);
			webrequest.addParameter("login", login);
			webrequest.addParameter("oldpassword", oldpassword);
			webrequest.addParameter("newpassword", newpassword);
			webrequest.addParameter("confnewpassword", confnewpassword);

			webrequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
			webController.loginRequest(webrequest);
		}

				/// <summary>
				/// Only acts when PlayerPrefs marks a user as logged in; returns false without
				/// sending anything otherwise. The password comes from the in-memory currentUser,
				/// since SetUserPref deletes any stored password.
				/// </summary>
				public bool Reconnect (UserBasicDelegate callBack)
				{
						if (PlayerPrefs.HasKey ("UserLogged") && PlayerPrefs.GetInt ("UserLogged") == 1) {
								callBacksBasic ["login"] = callBack;
								WebRequest webrequest = new WebRequest ("login", this);
								webrequest.addParameter ("login", PlayerPrefs.GetString ("UserLogin"));
								webrequest.addParameter ("password", currentUser.password);
								webrequest.delegateFunction = new WebRequestDelegate (this.ReconnectDelegate);
								webController.loginRequest (webrequest);
								return (true);
						}
						return (false);
				}
		
				public void ReconnectDelegate (WebRequest webRequest, string returnedString)
				{
						var j = MiniJSON.Json.Deserialize (returnedString) as Dictionary<string, object>;
						// Login and password come from the request parameters, because
						// PopulateUser does not set them.
						if (checkJsonErrorStatus (ref j)) {
                                CDataUser user = new CDataUser ();
                                user.login = webRequest.parameters["login"].ToString();
                                user.password = webRequest.parameters["password"].ToString();
                                PopulateUser(ref user, j);
								// The saved channel is restored only when it is non-empty and was
								// saved under the same wlDoi as the current setting.
								if (PlayerPrefs.GetString("Channel") != string.Empty && PlayerPrefs.GetString("wlDoi") == wlDoi)
								{
									IxnoTor.Instance.GetComponent<CGuiChannelSelector>().SetCurrentChanel(PlayerPrefs.GetString("Channel"));
								}
								// The user is assigned before SetUserPref, which marks the session
								// connected.
								currentUser = user;
								SetUserPref (webRequest.parameters ["login"].ToString (), webRequest.parameters ["password"].ToString ());
								
								
								// After reconnecting, the terms-of-use status is fetched for the
								// current version and checked in GetConditionsStatusDelegate.
								Instance.GetConditionsStatus (IxnoTor.Instance.cguVersion, GetConditionsStatusDelegate);
						} else {
								CError.Instance.PushJSonError (returnedString, webRequest.actionName);
						}
						if (callBacksBasic.ContainsKey (webRequest.actionName)) {
								callBacksBasic [webRequest.actionName]();
								callBacksBasic.Remove (webRequest.actionName);
						}
        	}
		
				/// <summary>
				/// Opens the error panel if the status request failed. Otherwise any status other
				/// than 1 reopens the agreement; for example status 2, which RejectConditions
				/// sends, asks the user to accept again.
				/// </summary>
				public void GetConditionsStatusDelegate (Dictionary<string,object> j)
				{
						if (CError.Instance.IsError ("getUserCguStatus"))
								IxnoTor.Instance.GetComponent<CGuiError> ().OpenErrorPanel ("Conditions d'utilisation");
						else if (Convert.ToInt32 (j ["status"]) != 1)
								GameObject.Find ("IxnoTor").GetComponent<CGuiAgreement> ().OpenAgreementForAccepting ();
						
				}
		
				/**********************************************/

				public void Login (string login, string password, UserResultDelegate callBack)
				{
						callBacksResult ["login"] = callBack;
						WebRequest webrequest = new WebRequest ("login", this);
						webrequest.addParameter ("login", login);
						webrequest.addParameter ("password", password);
						webrequest.delegateFunction = new WebRequestDelegate (this.LoginDelegate);
						webController.loginRequest (webrequest);
				}
		
				/// <summary>
				/// Builds the user from the reply plus the submitted credentials, stores it as
				/// currentUser, persists the login and loads the user's parameters. The callback
				/// gets a one-element list on success or an empty list on failure.
				/// </summary>
				public void LoginDelegate (WebRequest webRequest, string returnedString)
				{
						List<CDataUser> results = new List<CDataUser> ();
						var j = MiniJSON.Json.Deserialize (returnedString) as Dictionary<string, object>;
						if (checkJsonErrorStatus (ref j)) {
                                CDataUser user = new CDataUser();
                                user.login = webRequest.parameters["login"].ToString();
                                user.password = webRequest.parameters["password"].ToString();
								results.Add(PopulateUser(ref user, j));
								currentUser = user;
								SetUserPref (user.login, user.password);
								IxnoTor.Instance.GetComponent<CGuiUserParameters> ().LoadCurrentUserParameters (null);
						} else {
								CError.Instance.PushJSonError (returnedString, webRequest.actionName);
						}
						if (callBacksResult.ContainsKey (webRequest.actionName)) {
								// A null callback is tolerated here; the entry is still removed.
								if (callBacksResult [webRequest.actionName] != null) {
										callBacksResult [webRequest.actionName] (results);
								}
								callBacksResult.Remove (webRequest.actionName);
						}
				}
		
				// logout
				public void Logout (UserBasicDelegate callBack)
				{
						callBacksBasic ["logout"] = callBack;
						WebRequest webrequest = new WebRequest ("logout", this);
						webrequest.delegateFunction = new WebRequestDelegate (this.LogoutDelegate);
						webController.loginRequest (webrequest);
				}
		
				public void LogoutDelegate (WebRequest webRequest, string returnedString)
				{
						var j = MiniJSON.Json.Deserialize (returnedString) as Dictionary<string, object>;
						if (checkJsonErrorStatus (ref j)) {
								// Preferences are cleared before the user so both the stored login
								// and the connected flag are reset before the UI changes below.
								ResetUserPref ();
								resetUser ();
				
								// A private channel is left for "Public" once no user is signed
								// in.
								if (CChannel.Instance.CurrentChannel.doi == "Private") {
						IxnoTor.Instance.GetComponent<CGuiChannelSelector> ().SetCurrentChanel ("Public");
								}
				
								IXNOTOR.IxnoTor.Instance.GetComponent<CGuiGeoSound> ().FreeMarkers ();
						} else {
								CError.Instance.PushJSonError (returnedString, webRequest.actionName);
						}
						if (callBacksBasic.ContainsKey (webRequest.actionName)) {
								callBacksBasic [webRequest.actionName]();
								callBacksBasic.Remove (webRequest.actionName);
						} 
        	}
		
				//getConditionsStatus
				public void GetConditionsStatus (string version, UserActionDelegate callBack)
				{
						// The status request reuses the generic handler, so the callback receives
						// the raw reply dictionary.
						callBacksAction ["getUserCguStatus"] = callBack;
						WebRequest webrequest = new WebRequest ("getUserCguStatus", this);
						webrequest.addParameter ("control[version]", version);
						webrequest.delegateFunction = new WebRequestDelegate (this.genericActionDelegate);
						webController.cguRequest (webrequest);
				}
		
				//setConditionsStatus
				public void AcceptConditions (string version, UserActionDelegate callBack)
				{
						callBacksAction ["setUserCguStatus"] = callBack;
						WebRequest webrequest = new WebRequest ("setUserCguStatus", this);
						webrequest.addParameter ("control[version]", version);
						// Status 1 marks the given terms version as accepted; RejectConditions
						// sends 2 under the same action key, so the two share one pending
						// callback.
						webrequest.addParameter ("control[status]", 1);
						webrequest.delegateFunction = new WebRequestDelegate (this.genericActionDelegate);
						webController.cguRequest (webrequest);
				}
		
				public void RejectConditions (string version, UserActionDelegate callBack)
				{
						callBacksAction ["setUserCguStatus"] = callBack;
						WebRequest webrequest = new WebRequest ("setUserCguStatus", this);
						webrequest.addParameter ("control[version]", version);
						webrequest.addParameter ("control[status]", 2);
						webrequest.delegateFunction = new WebRequestDelegate (this.genericActionDelegate);
						webController.cguRequest (webrequest);
				}

				/// <summary>
				/// Persists the login with the current channel and wlDoi for the next Reconnect.
				/// Any stored password is deleted, and the session is marked connected.
				/// </summary>
				public void SetUserPref (string login, string password)
				{
						PlayerPrefs.SetInt ("UserLogged", 1);
						PlayerPrefs.SetString ("UserLogin", login);
						PlayerPrefs.DeleteKey ("UserPassword");
                        CDataChannel channel = CChannel.Instance.CurrentChannel;
						PlayerPrefs.SetString("Channel", channel.doi);
						PlayerPrefs.SetString("wlDoi", wlDoi);
						PlayerPrefs.Save ();
						this.isConnected = true;
				}

				/// <summary>
				/// Clears every key SetUserPref writes and marks the session disconnected.
				/// </summary>
				private void ResetUserPref ()
				{
						PlayerPrefs.SetInt ("UserLogged", 0);
						PlayerPrefs.DeleteKey ("UserLogin");
						PlayerPrefs.DeleteKey ("UserPassword");
						PlayerPrefs.DeleteKey ("Channel");
						PlayerPrefs.DeleteKey("wlDoi");
						PlayerPrefs.Save ();
						this.isConnected = false;
				}

		}

		/// <summary>
		/// Ownership helpers: each overload returns false for a null object, otherwise compares the
		/// object's userdoi with the connected user's through the private IsOwner(string).
		/// </summary>
		public static class CUserRights 
		{
				
				public static bool IsMyChannel ()
				{
						// Reports the current channel's isPrivate flag; it does not compare
						// owners.
						return CChannel.Instance.isPrivate;
				}
				
				//------------------------------------------
				
				public static bool IsOwner (ref CDataChannel channel)
				{
						// The ref overloads behave the same as the by-value ones.
						if (channel != null) {
								return IsOwner (channel.userdoi);
						}
						return false;
				}
				
				public static bool IsOwner (CDataChannel channel)
				{
						if (channel != null) {
								return IsOwner (channel.userdoi);
						}
						return false;
				}
				
				//------------------------------------------
        
				public static bool IsOwner (ref CDataMonoChannel channel)
				{
						if (channel != null) {
								return IsOwner (channel.userdoi);
						}
						return false;
				}
				
				public static bool IsOwner (CDataMonoChannel channel)
				{
						if (channel != null) {
								return IsOwner (channel.userdoi);
						}
						return false;
				}
				
				//------------------------------------------
        
				public static bool IsOwner (ref CDataGeoSound geoSound)
				{
						if (geoSound != null) {
								return IsOwner (geoSound.userdoi);
						}
						return false;
				}
		
				public static bool IsOwner (CDataGeoSound geoSound)
				{
						if (geoSound != null) {
								return IsOwner (geoSound.userdoi);
						}
						return false;
				}
		
				//------------------------------------------------
		
				public static bool IsOwner (ref CDataMonoGeoSound geoSound)
				{
						if (geoSound != null) {
								return IsOwner (geoSound.userdoi);
						}
						return false;
				}
				
				public static bool IsOwner (CDataMonoGeoSound geoSound)
				{
						if (geoSound != null) {
								return IsOwner (geoSound.userdoi);
						}
						return false;
				}

				//------------------------------------------------
				
				public static bool IsSharedWithMe (ref CDataGeoSound geoSound)
				{
						if (geoSound != null && CUser.Instance.IsConnected) {
						}
						return false;
				}
				
				//------------------------------------------
				
				public static bool IsOwner (ref CDataSoundCourse soundCourse)
				{
						if (soundCourse != null) {
								return IsOwner (soundCourse.userdoi);
						}
						return false;
				}
				
				public static bool IsOwner (CDataSoundCourse soundCourse)
				{
						if (soundCourse != null) {
								return IsOwner (soundCourse.userdoi);
						}
						return false;
				}
				
				//------------------------------------------------
				
				public static bool IsOwner (ref CDataMonoSoundCourse soundCourse)
				{
						if (soundCourse != null) {
								return IsOwner (soundCourse.userdoi);
						}
						return false;
				}
				
				public static bool IsOwner (CDataMonoSoundCourse soundCourse)
				{
						if (soundCourse != null) {
								return IsOwner (soundCourse.userdoi);
						}
						return false;
				}
				
				//------------------------------------------------
				
				public static bool IsOwner (ref CDataUser user)
				{
						if (user != null) {
								return IsOwner (user.userdoi);
						}
						return false;
				}
				
				public static bool IsOwner (ref CDataMonoUser user)
				{
						if (user != null) {
								return IsOwner (user.userdoi);
						}
						return false;
				}
		
				//------------------------------------------------
		
				private static bool IsOwner (string ownerdoi)
				{
						if (CUser.Instance.IsConnected) {
								if (CUser.Instance.CurrentUser.userdoi == ownerdoi) {
										return true;
								}
						}
						return false;
				}

		}

}
