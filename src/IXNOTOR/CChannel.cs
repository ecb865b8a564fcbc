/*
 * Manages the app's current channel and wraps the server's channel web actions. CChannel is a
 * lazily built singleton. Its CurrentChannel starts as a built-in Public entry and is replaced by
 * SetCurrentChannel, which pushes the channel's map settings, saves its doi to PlayerPrefs and may
 * move the user. Each request method stores the caller's callback in one of two dictionaries under
 * the action name, builds a WebRequest with form parameters and hands it to WebController. The
 * reply comes back to genericActionDelegate or listChannelDelegate, which parse the JSON, report
 * errors to CError and pass the result to the stored callback. CDataChannel and CDataMonoChannel
 * carry the same channel fields, and PopulateChannel fills a CDataChannel from one JSON channel
 * object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
namespace IXNOTOR
{
	public class CChannel : CWebInterface
	{
		/// <summary>
		/// Reserved doi values for the two built-in channels; isPublic, isPrivate and
		/// GetCurrentChannelTitle compare the current doi against them.
		/// </summary>
		public const string PUBLIC = "Public";
		public const string PRIVATE = "Private";

		/// <summary>
		/// Stays null until CurrentChannel is first read or assigned; isPrivate, isPublic,
		/// isSoundCourse and isSynchro read this field directly, not through the property.
		/// </summary>
		private CDataChannel currentChannel = null;

		public  CDataChannel CurrentChannel {
			get {
				// The new object must be stored in currentChannel before SetCurrentChannelToPublic
				// runs, because that method reads CurrentChannel again; with the field already
				// set, the nested read returns it instead of recursing.
				if (currentChannel == null) {
					currentChannel = new CDataChannel ();
					SetCurrentChannelToPublic ();
				}
				return currentChannel;
			}
			set {
				currentChannel = value;
			}
		}

		/// <summary>
		/// Overwrites only the display fields and flags of the existing current channel object with
		/// the Public values and localized labels; map settings such as zoomlevel and the
		/// coordinates keep whatever the object held.
		/// </summary>
		public void SetCurrentChannelToPublic ()
		{
			CurrentChannel.doi = PUBLIC;
			CurrentChannel.title = CLabel.getLabel (LabelID.PublicChannel);
			CurrentChannel.maintitle = CLabel.getLabel (LabelID.PublicChannel);
			CurrentChannel.subtitle = string.Empty;
			CurrentChannel.description = CLabel.getLabel (LabelID.PublicChannelInfo);
			CurrentChannel.timeline = false;
			CurrentChannel.soundcourse = false;
            CurrentChannel.channel_event = false;
            CurrentChannel.synchro = false;
		}

		/// <summary>
		/// Same as SetCurrentChannelToPublic but with the Private doi and labels; the object is
		/// edited in place, so any reference taken earlier sees the change.
		/// </summary>
		public void SetCurrentChannelToPrivate ()
		{
			CurrentChannel.doi = PRIVATE;
			CurrentChannel.title = CLabel.getLabel (LabelID.PrivateChannel);
			CurrentChannel.maintitle = CLabel.getLabel (LabelID.PrivateChannel);
			CurrentChannel.subtitle = string.Empty;
			CurrentChannel.description = CLabel.getLabel (LabelID.PrivateChannelInfo);
			CurrentChannel.timeline = false;
            CurrentChannel.soundcourse = false;
            CurrentChannel.channel_event = false;
            CurrentChannel.synchro = false;
        }

		public bool isPrivate {
			get {
				return currentChannel.doi == CChannel.PRIVATE;
			}
		}
		public bool isPublic {
			get {
				return currentChannel.doi == CChannel.PUBLIC;
			}
		}
        public bool isSoundCourse
        {
            get
            {
                return currentChannel.soundcourse;
            }
        }
        public bool isSynchro
        {
            get
            {
                return currentChannel.synchro;
            }
        }

        /// <summary>
        /// For the two built-in channels the localized label is returned whatever fullTitle is. Any
        /// other channel yields title, or fullTitle, which appends the subtitle in parentheses when
        /// one is set. It reads the singleton's channel rather than this instance's.
        /// </summary>
        public string GetCurrentChannelTitle(bool fullTitle = true)
        {
            switch (Instance.CurrentChannel.doi)
            {
                case PUBLIC:
                    return CLabel.getLabel(LabelID.PublicChannel);
                case PRIVATE:
                    return CLabel.getLabel(LabelID.PrivateChannel);
                default:
                    return !fullTitle ? CurrentChannel.title : CurrentChannel.fullTitle;
            }
        }
        /// <summary>
        /// Replaces the current channel with one built from dataMono, then applies its settings to
        /// the map in order: light intensity, zoom, marker fade duration and tile provider. The doi
        /// is persisted, old markers are freed before the synchro flag is set, and the channel
        /// panel opens only when the application setting asks for it.
        /// </summary>
        public void SetCurrentChannel (CDataMonoChannel dataMono, bool stopGPS = true)
		{
            CurrentChannel = new CDataChannel ().Init<CDataMonoChannel, CDataChannel> (dataMono);
			// The channel stores these values as doubles, while Unity and the map take floats, so
			// each is narrowed; for example, the default zoomlevel 16d becomes 16f.
			UnitySlippyMap.Map.Instance.MapLight.GetComponent<Light> ().intensity = (float)CurrentChannel.lightintensity;
			UnitySlippyMap.Map.Instance.ZoomTo ((float)CurrentChannel.zoomlevel);
			UnitySlippyMap.Marker.FadeDuration = (float)CurrentChannel.balisecrossfade;
			IxnoTor.Instance.setCurrentMapTileProvider (CurrentChannel.osmbaseurl, CurrentChannel.osmbasetoken, CurrentChannel.tileImageExtension);

			// Save writes the preference out immediately instead of waiting for the application to
			// quit, so the chosen doi survives a restart.
			PlayerPrefs.SetString ("Channel", CurrentChannel.doi);
			PlayerPrefs.Save ();

			// Free Markers
			CGuiGeoSound lCGuiGeoSound = IxnoTor.Instance.GetComponent<CGuiGeoSound> ();
			lCGuiGeoSound.FreeMarkers ();

            // Synchro
            UnitySlippyMap.Marker.WaitSynchro = isSynchro;

            // Open Channel Panel after changing channel
            if (CApplication.isAutoOpenChannelPanel)
            {
                // Receives the original dataMono, not the converted CurrentChannel.
                CGuiFlatChannel.Instance.OpenChannelPanel(dataMono);
            }

            CLocation lCLocation = IxnoTor.Instance.GetComponent<CLocation> ();
            // Location is only touched when the caller asks to stop GPS or the user is already in
            // manual mode; otherwise tracking continues and the map is not moved to the channel.
            if (stopGPS || lCLocation.Manual) {
                IxnoTor.Instance.GetComponent<CLocation> ().MoveUserManually ();
                // A latitude of exactly 0 is the CDataChannel default, so it is taken as no
                // position and the jump is skipped. JumpToPosition takes longitude first, then
                // latitude.
                if (CurrentChannel.latitude != 0) {
                    IxnoTor.Instance.GetComponent<CLocation> ().JumpToPosition (CurrentChannel.longitude, CurrentChannel.latitude);
                }
            } 

		}

		/// <summary>
		/// Private, so the only way to obtain an instance is through Instance.
		/// </summary>
		private CChannel ()
		{
		}

		/// <summary>
		/// volatile so the unlocked null check in Instance sees a fully published reference written
		/// by another thread.
		/// </summary>
		private static volatile CChannel _instance;
		private static object _lock = new object ();

		/// <summary>
		/// Double-checked locking: the first test avoids taking the lock once the instance exists,
		/// and the second, inside the lock, stops two threads that both saw null from each creating
		/// one. Init runs inside the lock to set up the dictionaries before the instance is
		/// returned.
		/// </summary>
		public static CChannel Instance {
			get {
				if (_instance == null) {
					lock (_lock) {
						if (_instance == null)
							_instance = new CChannel ();
						_instance.Init ();
					}
				}

				return _instance;
			}
		}

		private WebController webController;

		/// <summary>
		/// Pending callbacks keyed by action name: callBacksResult serves list-style requests
		/// answered by listChannelDelegate, and callBacksAction serves requests answered by
		/// genericActionDelegate.
		/// </summary>
		private Dictionary<string, ChannelResultDelegate> callBacksResult;
		private Dictionary<string, ChannelActionDelegate> callBacksAction;
        private string wlDoi = SettingsManager.GetValue(Settings.WL_DOI);
        /// <summary>
        /// Sent as control[dataversion] with most list and get requests.
        /// </summary>
        private int dataversion = 3;
		/// <summary>
		/// Must run before any request method, since each one writes into the two dictionaries and
		/// sends through webController; Instance calls it.
		/// </summary>
		private void Init ()
		{
			webController = WebController.Instance;
			callBacksResult = new Dictionary<string, ChannelResultDelegate> ();
			callBacksAction = new Dictionary<string, ChannelActionDelegate> ();
		}

		/// <summary>
		/// Fills channel in place from one JSON channel object and returns the same object, so it
		/// can be used inline. Fields read with a plain cast need their key present, because the
		/// dictionary indexer throws on a missing key, while a JSON null casts to a null string;
		/// the other fields go through the getJson helpers.
		/// </summary>
		private CDataChannel PopulateChannel (ref CDataChannel channel, Dictionary<string, System.Object> j)
		{
			channel.doi = (string)j ["channel_doi"];
            channel.wlDoi = (string)j["channel_wlDoi"];
            channel.title = getJsonString (ref j, "channel_title");
			channel.maintitle = (string)j ["channel_maintitle"];
			channel.subtitle = (string)j ["channel_subtitle"];
			channel.description = (string)j ["channel_description"];
			channel.color = (string)j ["channel_color"];
			// picture and thumbpicture go through getJsonPathFile; hasPicture later tests
			// thumbpicture for the substring http.
			channel.picture = getJsonPathFile (ref j, "channel_picture");
			channel.thumbpicture = getJsonPathFile (ref j, "channel_thumbpicture");
			channel.userdoi = (string)j ["channel_ownerdoi"];
			channel.published = getJsonBool (ref j, "channel_published");
			channel.soundcourse = getJsonBool (ref j, "channel_soundcourse");
			channel.timeline = getJsonBool (ref j, "channel_timeline");
            channel.synchro = getJsonBool(ref j, "channel_synchro");
            channel.channel_event = getJsonBool (ref j, "channel_event");
			channel.start_date = (string)j ["channel_startdate"];
			channel.end_date = (string)j ["channel_enddate"];
			channel.latitude = getJsonDouble (ref j, "channel_latitude");
			channel.longitude = getJsonDouble (ref j, "channel_longitude");
			channel.balisecrossfade = getJsonDouble (ref j, "channel_balisecrossfade");
			channel.lightintensity = getJsonDouble (ref j, "channel_lightintensity");
			channel.zoomlevel = getJsonDouble (ref j, "channel_zoomlevel");
			channel.osmbaseurl = (string)j ["channel_osmbaseurl"];
			// The only field read with a fallback argument, here the MAP_OSM_TOKEN setting.
			channel.osmbasetoken = getJsonString (ref j, "channel_osmbasetoken", SettingsManager.GetValue (Settings.MAP_OSM_TOKEN));
			channel.tileImageExtension = (string)j ["channel_osmtileimageextension"];
			return channel;
		}

		/// <summary>
		/// Handles replies to every action-style request. The reply is logged, and a failed status
		/// is reported to CError with the action name. The callback is called with the parsed data
		/// in either case, so callbacks need to check the status themselves.
		/// </summary>
		public void genericActionDelegate (WebRequest webRequest, string returnedString)
		{
			// The as cast gives null if the reply is not a JSON object.
			var jdata = MiniJSON.Json.Deserialize (returnedString) as Dictionary<string,object>;

            Debug.Log(returnedString);
            if (checkJsonErrorStatus (ref jdata)) {
			} else {
				CError.Instance.PushJSonError (returnedString, webRequest.actionName);
			}

			// Callbacks are keyed by action name, so only one callback per action can be pending.
			// A second request with the same name replaces the first callback before the reply
			// arrives. The entry is removed before its one use, so a request made by the callback
			// keeps its own.
			if (callBacksAction.ContainsKey (webRequest.actionName)) {
				ChannelActionDelegate callBack = callBacksAction [webRequest.actionName];
				callBacksAction.Remove (webRequest.actionName);
				callBack (jdata);
			}
		}

		/// <summary>
		/// The owner application is sent as data[wlDoi] from IxnoTor.Instance.application_doi, not
		/// from channel.wlDoi; published goes as 1 or 0.
		/// </summary>
		public void createChannel (CDataChannel channel, ChannelActionDelegate callBack)
		{
			callBacksAction ["createChannel"] = callBack;
			WebRequest webRequest = new WebRequest ("createChannel", this);
			webRequest.addParameter ("data[title]", channel.title);
			webRequest.addParameter ("data[subtitle]", channel.subtitle);
			webRequest.addParameter ("data[description]", channel.description);
			webRequest.addParameter ("data[latitude]", channel.latitude);
			webRequest.addParameter ("data[longitude]", channel.longitude);
			webRequest.addParameter ("data[published]", channel.published ? 1 : 0);
            webRequest.addParameter("data[wlDoi]", IxnoTor.Instance.application_doi);
			webRequest.delegateFunction = genericActionDelegate;
			webController.channelRequest (webRequest);
		}

		/// <summary>
		/// Unlike createChannel, this identifies the target by control[channeldoi] and sends the
		/// current language, but not wlDoi.
		/// </summary>
		public void updateChannel (CDataChannel channel, ChannelActionDelegate callBack)
		{
			callBacksAction ["updateChannel"] = callBack;
			WebRequest webRequest = new WebRequest ("updateChannel", this);
			webRequest.addParameter ("control[channeldoi]", channel.doi);
			webRequest.addParameter ("control[lang]", IxnoTor.Instance.currentLanguage.ToString ());
			webRequest.addParameter ("data[title]", channel.title);
			webRequest.addParameter ("data[subtitle]", channel.subtitle);
			webRequest.addParameter ("data[description]", channel.description);
			webRequest.addParameter ("data[latitude]", channel.latitude);
			webRequest.addParameter ("data[longitude]", channel.longitude);
			webRequest.addParameter ("data[published]", channel.published ? 1 : 0);
			webRequest.delegateFunction = genericActionDelegate;
			webController.channelRequest (webRequest);
		}

		public void deleteChannel (string channeldoi, ChannelActionDelegate callBack)
		{
			callBacksAction ["deleteChannel"] = callBack;
			WebRequest webRequest = new WebRequest ("deleteChannel", this);
			webRequest.addParameter ("channeldoi", channeldoi);
			webRequest.delegateFunction = genericActionDelegate;
			webController.channelRequest (webRequest);
		}

		/// <summary>
		/// Sent through geosoundRequest, while the other channel actions use channelRequest.
		/// </summary>
		public void updateChannelCoordinates (string channeldoi, double latitude, double longitude, ChannelActionDelegate callBack)
		{
			callBacksAction ["updateChannelCoordinates"] = callBack;
			WebRequest webRequest = new WebRequest ("updateChannelCoordinates", this);
			webRequest.addParameter ("channeldoi", channeldoi);
			webRequest.addParameter ("data[latitude]", latitude);
			webRequest.addParameter ("data[longitude]", longitude);
			webRequest.delegateFunction = genericActionDelegate;
			webController.geosoundRequest (webRequest);
		}

		/// <summary>
		/// Convenience overload that forwards the channel's own doi and coordinates.
		/// </summary>
		public void updateChannelCoordinates (CDataChannel channel, ChannelActionDelegate callBack)
		{
			updateChannelCoordinates (channel.doi, channel.latitude, channel.longitude, callBack);
		}

		/// <summary>
		/// published is passed through unchanged, so the caller supplies the 1 or 0 that
		/// createChannel and updateChannel derive from a bool.
		/// </summary>
		public void setChannelPublished (string channeldoi, int published, ChannelActionDelegate callBack)
		{
			callBacksAction ["setChannelPublished"] = callBack;
			WebRequest webRequest = new WebRequest ("setChannelPublished", this);
			webRequest.addParameter ("control[channeldoi]", channeldoi);
			webRequest.addParameter ("control[published]", published);
			webRequest.delegateFunction = genericActionDelegate;
			webController.channelRequest (webRequest);
		}

		/// <summary>
		/// timeline is sent as given, in the same way as published above.
		/// </summary>
		public void setChannelTimeline (string channeldoi, int timeline, ChannelActionDelegate callBack)
		{
			callBacksAction ["setChannelTimeline"] = callBack;
			WebRequest webRequest = new WebRequest ("setChannelTimeline", this);
			webRequest.addParameter ("control[channeldoi]", channeldoi);
			webRequest.addParameter ("control[timeline]", timeline);
			webRequest.delegateFunction = genericActionDelegate;
			webController.channelRequest (webRequest);
		}


		/// <summary>
		/// The link and unlink actions send bare channeldoi and geosounddoi or soundcoursedoi
		/// parameters, without the control[] prefix.
		/// </summary>
		public void linkGeoSound (string channeldoi, string geosounddoi, ChannelActionDelegate callBack)
		{
			callBacksAction ["linkGeoSound"] = callBack;
			WebRequest webRequest = new WebRequest ("linkGeoSound", this);
			webRequest.addParameter ("channeldoi", channeldoi);
			webRequest.addParameter ("geosounddoi", geosounddoi);
			webRequest.delegateFunction = genericActionDelegate;
			webController.channelRequest (webRequest);
		}

		public void linkUserGeoSound (string channeldoi, ChannelActionDelegate callBack)
		{
			callBacksAction ["linkUserGeoSound"] = callBack;
			WebRequest webRequest = new WebRequest ("linkUserGeoSound", this);
			webRequest.addParameter ("channeldoi", channeldoi);
			webRequest.delegateFunction = genericActionDelegate;
			webController.channelRequest (webRequest);
		}

		public void unlinkGeoSound (string channeldoi, string geosounddoi, ChannelActionDelegate callBack)
		{
			callBacksAction ["unlinkGeoSound"] = callBack;
			WebRequest webRequest = new WebRequest ("unlinkGeoSound", this);
			webRequest.addParameter ("channeldoi", channeldoi);
			webRequest.addParameter ("geosounddoi", geosounddoi);
			webRequest.delegateFunction = genericActionDelegate;
			webController.channelRequest (webRequest);
		}

		public void linkSoundCourse (string channeldoi, string soundcoursedoi, ChannelActionDelegate callBack)
		{
			callBacksAction ["linkSoundCourse"] = callBack;
			WebRequest webRequest = new WebRequest ("linkSoundCourse", this);
			webRequest.addParameter ("channeldoi", channeldoi);
			webRequest.addParameter ("soundcoursedoi", soundcoursedoi);
			webRequest.delegateFunction = genericActionDelegate;
			webController.channelRequest (webRequest);
		}

		public void unlinkSoundCourse (string channeldoi, string soundcoursedoi, ChannelActionDelegate callBack)
		{
			callBacksAction ["unlinkSoundCourse"] = callBack;
			WebRequest webRequest = new WebRequest ("unlinkSoundCourse", this);
			webRequest.addParameter ("channeldoi", channeldoi);
			webRequest.addParameter ("soundcoursedoi", soundcoursedoi);
			webRequest.delegateFunction = genericActionDelegate;
			webController.channelRequest (webRequest);
		}

		/// <summary>
		/// Takes only the geosound doi, with no channel.
		/// </summary>
		public void clearGeoSoundChannelLink (string geosounddoi, ChannelActionDelegate callBack)
		{
			callBacksAction ["clearGeoSoundChannelLink"] = callBack;
			WebRequest webRequest = new WebRequest ("clearGeoSoundChannelLink", this);
			webRequest.addParameter ("geosounddoi", geosounddoi);
			webRequest.delegateFunction = genericActionDelegate;
			webController.channelRequest (webRequest);
		}

		public void clearSoundCourseChannelLink (string soundcoursedoi, ChannelActionDelegate callBack)
		{
			callBacksAction ["clearSoundCourseChannelLink"] = callBack;
			WebRequest webRequest = new WebRequest ("clearSoundCourseChannelLink", this);
			webRequest.addParameter ("soundcoursedoi", soundcoursedoi);
			webRequest.delegateFunction = genericActionDelegate;
			webController.channelRequest (webRequest);
		}

		/// <summary>
		/// The server's answer reaches the callback as the parsed JSON dictionary; no field is
		/// extracted here.
		/// </summary>
		public void hasRights (string channeldoi, ChannelActionDelegate callBack)
		{
			callBacksAction ["hasRights"] = callBack;
			WebRequest webRequest = new WebRequest ("hasRights", this);
			webRequest.addParameter ("channeldoi", channeldoi);
			webRequest.delegateFunction = genericActionDelegate;
			webController.channelRequest (webRequest);
		}

		/// <summary>
		/// Sends the language, the application doi, owner mode as 1 or 0 and dataversion;
		/// listChannelDelegate parses the reply into CDataChannel objects.
		/// </summary>
		public void listChannel (ChannelResultDelegate callBack)
		{
			callBacksResult ["listChannel"] = callBack;
			WebRequest webRequest = new WebRequest ("listChannel", this);
			webRequest.addParameter ("control[lang]", IxnoTor.Instance.currentLanguage.ToString());
			webRequest.addParameter ("control[wlDoi]", IxnoTor.Instance.application_doi);
			webRequest.addParameter ("control[ownermode]", CUser.Instance.OwnerMode ? 1 : 0);
			webRequest.addParameter ("control[dataversion]", dataversion);
			webRequest.delegateFunction = listChannelDelegate;
			webController.channelRequest (webRequest);
		}

		/// <summary>
		/// Same as listChannel under its own action name, but without control[wlDoi].
		/// </summary>
		public void listApplicationChannel (ChannelResultDelegate callBack)
		{
			callBacksResult ["listApplicationChannel"] = callBack;
			WebRequest webRequest = new WebRequest ("listApplicationChannel", this);
			webRequest.addParameter ("control[lang]", IxnoTor.Instance.currentLanguage.ToString());
			webRequest.addParameter ("control[ownermode]", CUser.Instance.OwnerMode ? 1 : 0);
			webRequest.addParameter ("control[dataversion]", dataversion);
			webRequest.delegateFunction = listChannelDelegate;
			webController.channelRequest (webRequest);
		}

		/// <summary>
		/// Shares the listChannel action name and callback slot with listChannel,
		/// listGeoSoundChannel and listSoundCourseChannel, so only the latest of these four can be
		/// waiting for a reply. It adds the search centre, the radius and control[locationmode] 1.
		/// </summary>
		public void listLocalChannel (double latitude, double longitude, double radius, ChannelResultDelegate callBack)
		{
			callBacksResult ["listChannel"] = callBack;
			WebRequest webRequest = new WebRequest ("listChannel", this);
			webRequest.addParameter ("control[lang]", IxnoTor.Instance.currentLanguage.ToString());
			webRequest.addParameter ("control[wlDoi]", IxnoTor.Instance.application_doi);
			webRequest.addParameter ("control[ownermode]", CUser.Instance.OwnerMode ? 1 : 0);
	 		webRequest.addParameter ("control[latitude]", latitude);
	 		webRequest.addParameter ("control[longitude]", longitude);
	 		webRequest.addParameter ("control[radius]", radius);
			webRequest.addParameter ("control[locationmode]", 1);
            webRequest.addParameter("control[dataversion]", dataversion);
            webRequest.delegateFunction = listChannelDelegate;
			webController.channelRequest (webRequest);
		}

		/// <summary>
		/// The reply goes through listChannelDelegate, so the callback gets a list rather than a
		/// single channel.
		/// </summary>
		public void getChannel (string channeldoi, ChannelResultDelegate callBack)
		{
			callBacksResult ["getChannel"] = callBack;
			WebRequest webRequest = new WebRequest ("getChannel", this);
			webRequest.addParameter ("control[lang]", IxnoTor.Instance.currentLanguage.ToString());
			webRequest.addParameter ("channeldoi", channeldoi);
            webRequest.addParameter("control[dataversion]", dataversion);
			webRequest.delegateFunction = listChannelDelegate;
			webController.channelRequest (webRequest);
		}

		public void getHighlightChannel (ChannelResultDelegate callBack)
		{
			callBacksResult ["getHighlightChannel"] = callBack;
			WebRequest webRequest = new WebRequest ("getHighlightChannel", this);
			webRequest.addParameter ("control[lang]", IxnoTor.Instance.currentLanguage.ToString());
			webRequest.addParameter ("control[wlDoi]", IxnoTor.Instance.application_doi);
            webRequest.addParameter("control[dataversion]", dataversion);
            webRequest.delegateFunction = listChannelDelegate;
			webController.channelRequest (webRequest);
		}

		public void getApplicationHighlightChannel (ChannelResultDelegate callBack)
		{
			callBacksResult ["getApplicationHighlightChannel"] = callBack;
			WebRequest webRequest = new WebRequest ("getApplicationHighlightChannel", this);
			webRequest.addParameter ("control[lang]", IxnoTor.Instance.currentLanguage.ToString());
			webRequest.addParameter ("control[wlDoi]", IxnoTor.Instance.application_doi);
            webRequest.addParameter("control[dataversion]", dataversion);
            webRequest.delegateFunction = listChannelDelegate;
			webController.channelRequest (webRequest);
		}

		public void listHighlightChannel (ChannelResultDelegate callBack)
		{
			callBacksResult ["listHighlightChannel"] = callBack;
			WebRequest webRequest = new WebRequest ("listHighlightChannel", this);
			webRequest.addParameter ("control[lang]", IxnoTor.Instance.currentLanguage.ToString());
			webRequest.addParameter ("control[wlDoi]", IxnoTor.Instance.application_doi);
            webRequest.addParameter("control[dataversion]", dataversion);
            webRequest.delegateFunction = listChannelDelegate;
			webController.channelRequest (webRequest);
		}

		/// <summary>
		/// Sends only the geosound doi, without language, wlDoi or dataversion.
		/// </summary>
		public void listGeoSoundChannel (string geosounddoi, ChannelResultDelegate callBack)
		{
			callBacksResult ["listChannel"] = callBack;
			WebRequest webRequest = new WebRequest ("listChannel", this);
			webRequest.addParameter ("geosounddoi", geosounddoi);
			webRequest.delegateFunction = listChannelDelegate;
			webController.channelRequest (webRequest);
		}

		public void listSoundCourseChannel (string soundcoursedoi, ChannelResultDelegate callBack)
		{
			callBacksResult ["listChannel"] = callBack;
			WebRequest webRequest = new WebRequest ("listChannel", this);
			webRequest.addParameter ("soundcoursedoi", soundcoursedoi);
			webRequest.delegateFunction = listChannelDelegate;
			webController.channelRequest (webRequest);
		}

		/// <summary>
		/// Turns a list reply into CDataChannel objects and passes them to the callback stored
		/// under the action name. On an error status the error is pushed and the callback still
		/// gets an empty list. With no stored callback, the result is dropped and only logged.
		/// </summary>
		public void listChannelDelegate (WebRequest webRequest, string returnedString)
		{
			List<CDataChannel> resultList = new List<CDataChannel> ();

			var jdata = MiniJSON.Json.Deserialize (returnedString) as Dictionary<string,object>;

			if (checkJsonErrorStatus (ref jdata)) {
				// MiniJSON yields whole numbers as long, and the value is narrowed to float for
				// FloorToInt; for example, 3 gives 3. Entries 0 to nbItem minus 1 are then read by
				// index from the channels array, which must hold at least that many.
				int nbItem = Mathf.FloorToInt ((long)jdata ["nbItem"]);
				for(int i=0; i<nbItem; ++i)
				{
					CDataChannel channelData = new CDataChannel ();
					resultList.Add (PopulateChannel (ref channelData, (Dictionary<string, System.Object>)((List<System.Object>)jdata ["channels"])[i]));
				}
			} else {
				CError.Instance.PushJSonError (returnedString, webRequest.actionName);
			}
			if (callBacksResult.ContainsKey (webRequest.actionName)) {
				ChannelResultDelegate callBack = callBacksResult [webRequest.actionName];
				callBacksResult.Remove (webRequest.actionName);
				callBack (resultList);
			} else {
                   Debug.Log(webRequest.actionName + " - Not found");
			}
		}

	}

	/// <summary>
	/// Channel record held as CurrentChannel and returned by list requests; its field set matches
	/// CDataMonoChannel one for one.
	/// </summary>
	public class CDataChannel : CData
	{
		/// <summary>
		/// null until set; the built-in channels use PUBLIC or PRIVATE.
		/// </summary>
		public string doi = null;
		public string wlDoi = string.Empty;
		public string title = string.Empty;
		public string maintitle = string.Empty;
		public string subtitle = string.Empty;
		/// <summary>
		/// Joins title and subtitle; for example, title Harbour and subtitle Night give Harbour
		/// (Night), and an empty subtitle gives just the title. Assignments are ignored.
		/// </summary>
		public string fullTitle {
			get {
				return ((subtitle == string.Empty) ? title : title + " (" + subtitle + ")");
			}
			set {
			}
		}
		public string description = string.Empty;
		public string picture = string.Empty;
		public string thumbpicture = string.Empty;
		/// <summary>
		/// True only when thumbpicture contains http anywhere; a null or relative path gives false.
		/// Assignments are ignored.
		/// </summary>
		public bool hasPicture {
			get {
				return thumbpicture != null && thumbpicture.Contains ("http");
			}
			set {
			}
		}
		public string userdoi = string.Empty;
		/// <summary>
		/// Kept as a comma-separated string; nothing here parses it.
		/// </summary>
		public string color = "0,255,255,80";
		public bool published = false;
		public bool soundcourse = false;
		public bool timeline = false;
        public bool synchro = false;
        public bool channel_event = false;
		/// <summary>
		/// SetCurrentChannel applies lightintensity, balisecrossfade and zoomlevel to the map
		/// light, marker fade and zoom, so a channel left at these defaults zooms to 16 with a fade
		/// of 5.
		/// </summary>
		public double lightintensity = 0d;
		public double balisecrossfade = 5d;
		public double zoomlevel = 16d;
		public string osmbaseurl = string.Empty;
		public string osmbasetoken = string.Empty;
		/// <summary>
		/// Passed with osmbaseurl and osmbasetoken to setCurrentMapTileProvider.
		/// </summary>
		public string tileImageExtension = "@2x.png";
		/// <summary>
		/// Dates stay in this string form; nothing in this class converts them.
		/// </summary>
		public string start_date = "0000-00-00 00:00:00";
		public string end_date = "0000-00-00 00:00:00";
		/// <summary>
		/// 0 also means no position: SetCurrentChannel skips the jump when latitude is 0.
		/// </summary>
		public double latitude = 0;
		public double longitude = 0;
		public CDataChannel ()
		{
		}
	}

    /// <summary>
    /// Same fields and defaults as CDataChannel, but based on CDataMono. SetCurrentChannel converts
    /// one into a CDataChannel through Init and hands the original to the channel panel.
    /// </summary>
    public class CDataMonoChannel : CDataMono
    {
        public string doi = null;
        public string wlDoi = string.Empty;
        public string title = string.Empty;
        public string maintitle = string.Empty;
        public string subtitle = string.Empty;
        /// <summary>
        /// Same title joining as CDataChannel.fullTitle, with assignments ignored.
        /// </summary>
        public string fullTitle {
            get
            {
                return ((subtitle == string.Empty) ? title : title + " (" + subtitle + ")");
            }
            set
            {
            }
        }
        public string description = string.Empty;
        public string picture = string.Empty;
        public string thumbpicture = string.Empty;
        public bool hasPicture
        {
            get
            {
                return thumbpicture != null && thumbpicture.Contains("http");
            }
            set
            {
            }
        }
        public string userdoi = string.Empty;
        public string color = "0,255,255,80";
        public bool published = false;
        public bool soundcourse = false;
        public bool timeline = false;
        public bool synchro = false;
        public bool channel_event = false;
        public double lightintensity = 0d;
        public double balisecrossfade = 5d;
        public double zoomlevel = 16d;
        public string osmbaseurl = string.Empty;
        public string osmbasetoken = string.Empty;
        public string tileImageExtension = "@2x.png";
        public string start_date = "0000-00-00 00:00:00";
        public string end_date = "0000-00-00 00:00:00";
        public double latitude = 0;
        public double longitude = 0;
        public CDataMonoChannel ()
        {
        }
    }
}
