/*
 * Talks to the server's location actions: setLocation posts one channel's position and heading,
 * and getLocation fetches the positions stored for a channel. Each call stores its callback under
 * the action name, builds a WebRequest whose reply comes back to a delegate here, and passes it to
 * WebController.locationRequest. The reply delegate parses the JSON, records a failed status in
 * CError, then calls and removes the stored callback. Only one callback is kept per action, so a
 * second request of the same action before the first reply replaces the first callback.
 */
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace IXNOTOR {
	public class CRemoteLocation : CWebInterface {
		private CDataRemoteLocation currentLocation;
		private static volatile CRemoteLocation 	_instance;
		private static object _lock = new object();
		WebController webController;
		Dictionary<string, LocationResultDelegate> 	callBacksResult;
		Dictionary<string, LocationActionDelegate> 	callBacksAction;
		
		public CDataRemoteLocation CurrentLocation {
			get {
				if (currentLocation == null)
					currentLocation = new CDataRemoteLocation();
				return currentLocation;
			}
			set {
				currentLocation = value;
			}
		}

		CRemoteLocation() {
		}

		/// <summary>
		/// Created on first use under _lock; Init runs inside the lock to fetch the web controller
		/// and create the callback tables.
		/// </summary>
		public static CRemoteLocation Instance {
			get {
				if (_instance == null) {
					lock (_lock) {
						if (_instance == null)
							_instance = new CRemoteLocation();
						_instance.Init();
					}
				}
				return _instance;
			}
		}

		void Init() {
			webController = WebController.Instance;
			callBacksResult = new Dictionary<string, LocationResultDelegate>();
			callBacksAction = new Dictionary<string, LocationActionDelegate>();
		}
		
		/// <summary>
		/// Fills and returns the given object from one JSON entry; a missing channel_doi key throws
		/// from the dictionary lookup.
		/// </summary>
		CDataRemoteLocation PopulateRemoteLocation(ref CDataRemoteLocation location, Dictionary<string, object> j) {
			location.channel_doi = (string)j["channel_doi"];
			location.latitude = getJsonDouble(ref j, "latitude");
			location.longitude = getJsonDouble(ref j, "longitude");
			location.heading = getJsonDouble(ref j, "heading");
			return location;
		}
		
		public void genericActionDelegate(WebRequest webRequest, string returnedString) {
			Dictionary<string, object> j = Json.Deserialize(returnedString) as Dictionary<string, object>;
			
			if (checkJsonErrorStatus(ref j)) {
			}
			else
				CError.Instance.PushJSonError(returnedString, webRequest.actionName);

			// The callback gets the parsed reply even on error, so callers check CError
			// themselves, as CGps.callbackSetLocation clears the setLocation error.
			if (callBacksAction.ContainsKey(webRequest.actionName)) {
				callBacksAction[webRequest.actionName](webRequest.actionName, j);
				callBacksAction.Remove(webRequest.actionName);
			}
		}

		public void setLocation(CDataRemoteLocation location, LocationActionDelegate callBack) {
			callBacksAction["setLocation"] = callBack; 
			WebRequest webRequest = new WebRequest("setLocation", this);
			webRequest.addParameter("data[channel_doi]", location.channel_doi);
			webRequest.addParameter("data[latitude]", location.latitude);
			webRequest.addParameter("data[longitude]", location.longitude);
			webRequest.addParameter("data[heading]", location.heading);
			webRequest.delegateFunction = genericActionDelegate;
			webController.locationRequest(webRequest);
		}
		
		public void getLocation(string channeldoi, LocationResultDelegate callBack) {
			callBacksResult["getLocation"] = callBack; 
			WebRequest webRequest = new WebRequest("getLocation", this);
			webRequest.addParameter("channel_doi", channeldoi);
			webRequest.delegateFunction = getLocationDelegate;
			webController.locationRequest(webRequest);
		}
		
		public void getLocationDelegate(WebRequest webRequest, string returnedString) {
			List<CDataRemoteLocation> locations = new List<CDataRemoteLocation>();

			Dictionary<string, object> j = Json.Deserialize(returnedString) as Dictionary<string, object>;
			if (checkJsonErrorStatus(ref j))	{
				// MiniJSON yields whole numbers as long, hence the cast before flooring; nbItem
				// sets how many entries of the locations array are read.
				int nbItem = Mathf.FloorToInt((long)j["nbItem"]);
				for (int i = 0; i < nbItem; i++) {
					CDataRemoteLocation location = new CDataRemoteLocation();
					locations.Add(PopulateRemoteLocation(ref location, (Dictionary<string, object>)((List<object>)j["locations"])[i]));
				}
			}
			else
				CError.Instance.PushJSonError(returnedString, webRequest.actionName);

			// On an error reply the callback still runs, with an empty list.
			if (callBacksResult.ContainsKey(webRequest.actionName)) {
				callBacksResult[webRequest.actionName](locations);
				callBacksResult.Remove(webRequest.actionName);
			}
			else
				Debug.Log (webRequest.actionName  + " - Not found");
		}
	}
}
