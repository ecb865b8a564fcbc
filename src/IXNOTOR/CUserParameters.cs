/*
 * Holds the user's quota and preference values and exchanges them with the web service.
 * getUserParameters and updateUserParameters store the caller's callback under the action name and
 * send the request through WebController. The reply goes to a delegate that parses the JSON,
 * records any error in CError, invokes the callback once and removes it. Fetched values can be
 * stored in CurrentUserParameters, which IsLocation and IsHistory read.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using IXNOTOR;

namespace IXNOTOR {
	
	/// <summary>
	/// These defaults apply whenever the server sends no entry: history is on and location is off.
	/// </summary>
	public class CDataUserParameters {
		public int maxCacheSize = 500;
		public int maxSoundDuration = 3600;
		public int totalSoundDuration;
		public int maxContact = 100;
		public int totalContact;
		public int maxChannel = 1;
		public int totalChannel;
		public bool historyOnOff = true;
		public bool locationOnOff;
	}

	public class CUserParameters:CWebInterface
	{
		private static volatile CUserParameters _instance;
		private static object _lock = new object();
		private WebController webController;
		private Dictionary<string, UserParametersResultDelegate> callBacksResult;
		private Dictionary<string, UserParametersActionDelegate> callBacksAction;
		private string wlDoi = SettingsManager.GetValue(Settings.WL_DOI);
		private CDataUserParameters currentUserParameters;
		
		public CDataUserParameters CurrentUserParameters
		{
			get {
				// The object is created on first read, so IsLocation and IsHistory return the
				// defaults before any fetch has completed.
				if (currentUserParameters == null)
					currentUserParameters = new CDataUserParameters();
				return currentUserParameters;
			}
			set {currentUserParameters = value;}
		}
		
		public bool IsLocation
		{
			get {return CurrentUserParameters.locationOnOff;}
		}

		
		public bool IsHistory
		{
			get {return CurrentUserParameters.historyOnOff;}
		}

		public static CUserParameters Instance
		{
			get
			{
				if(_instance == null)
				{
					lock(_lock)
					{
						if(_instance == null)
						{
							_instance = new CUserParameters();
						}
						_instance.Init();
					}
				}
				return _instance;
			}
		}

		private CUserParameters() {}

		private void Init() {
			webController = WebController.Instance;
			callBacksResult = new Dictionary<string, UserParametersResultDelegate>();
			callBacksAction = new Dictionary<string, UserParametersActionDelegate>();
		}

		/// <summary>
		/// Convert.ToInt32 accepts the long values MiniJSON produces as well as numeric strings. A
		/// flag is true only for the string "1", so "0" or any other string gives false, while a
		/// value that is not a string throws.
		/// </summary>
		public static CDataUserParameters PopulateUserParameters(ref CDataUserParameters parameters, Dictionary<string, object> j) {
			parameters.maxCacheSize = Convert.ToInt32(j ["maxCacheSize"]);
			parameters.maxChannel = Convert.ToInt32(j ["maxChannel"]);
			parameters.totalChannel = Convert.ToInt32(j ["totalChannel"]);
			parameters.maxContact = Convert.ToInt32(j ["maxContact"]);
			parameters.totalContact = Convert.ToInt32(j ["totalContact"]);
			parameters.maxSoundDuration = Convert.ToInt32(j ["maxSoundDuration"]);
			parameters.totalSoundDuration = Convert.ToInt32(j ["totalSoundDuration"]);
			parameters.historyOnOff = (string)j ["historyOnOff"] == "1";
			parameters.locationOnOff = (string)j ["locationOnOff"] == "1";
			return parameters;
		}

		public void genericActionDelegate(WebRequest webRequest, string returnedString) {
			Dictionary<string, object> j = MiniJSON.Json.Deserialize(returnedString) as Dictionary<string, object>;
			Debug.Log (returnedString);
			if (checkJsonErrorStatus (ref j)) {
			}
			else 
				CError.Instance.PushJSonError(returnedString, webRequest.actionName);
			if (callBacksAction.ContainsKey (webRequest.actionName)) {
				// The callback receives the parsed reply whatever its status, so callers check
				// CError themselves, as the dialog does.
				callBacksAction [webRequest.actionName] (j);
				callBacksAction.Remove(webRequest.actionName);
			}
		}
		
		public void UserParametersDelegate(WebRequest webRequest, string returnedString) {
			Dictionary<string, object> j = MiniJSON.Json.Deserialize(returnedString) as Dictionary<string, object>;
			CDataUserParameters userParameters = new CDataUserParameters ();
			
			if (checkJsonErrorStatus (ref j)) {
				int nbItem = Mathf.FloorToInt ((long)j ["nbItem"]);
				// Only the first element of usersparameters is read. With nbItem 0 or an error
				// status, the callback gets an object holding the defaults.
				if (nbItem > 0) {
					PopulateUserParameters (ref userParameters, (Dictionary<string, object>)((List<object>)j ["usersparameters"])[0]);
				}
			}
			else
				CError.Instance.PushJSonError(returnedString, webRequest.actionName);
			if (callBacksResult.ContainsKey (webRequest.actionName)) {
				callBacksResult [webRequest.actionName] (userParameters);
				callBacksResult.Remove(webRequest.actionName);
			}
		}


		/// <summary>
		/// getUserParameters 
		/// Gets the current user's parameters
		/// </summary>
		/// <param name='callBack'>
		/// Callback.
		/// </param>
		public void getUserParameters(UserParametersResultDelegate callBack) {
			callBacksResult ["getUserParameters"] = callBack;
			WebRequest webRequest = new WebRequest ("getUserParameters", this);
			webRequest.delegateFunction = UserParametersDelegate;
			webController.userparametersRequest(webRequest);
		}
		

		public void updateUserParameters(CDataUserParameters userParameters, UserParametersActionDelegate callBack) {
			callBacksAction ["updateUserParameters"] = callBack;
			WebRequest webRequest = new WebRequest ("updateUserParameters", this);
			// Only the two flags are sent, as data[historyOnOff] and data[locationOnOff]; the
			// quota fields are not part of the request.
			webRequest.addParameter ("data[historyOnOff]", userParameters.historyOnOff);
			webRequest.addParameter ("data[locationOnOff]", userParameters.locationOnOff);
			webRequest.delegateFunction = genericActionDelegate;
			webController.userparametersRequest(webRequest);
		}
		
	}
}
