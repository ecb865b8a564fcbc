/*
 * Runs the client side of the geosound web actions. Each public request method stores a callback
 * under the request's action name, builds a WebRequest with that name and its parameters, and
 * sends it through the shared WebController. The reply comes back to genericActionDelegate or
 * ListGeoSoundDelegate, which parse the JSON, push failures to CError, call the stored callback
 * once and remove it. ListGeoSoundDelegate turns each returned JSON object into a CDataGeoSound
 * through PopulateGeoSound. The class is a lazily created singleton whose Init must run before any
 * request, and it also holds the currently playing geosound, its map marker and a play counter for
 * other code to read and set.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Security.Cryptography;
using IXNOTOR;
using MiniJSON;
using UnityThreading;

namespace IXNOTOR {
    /// <summary>
    /// checkJsonErrorStatus, getJsonPathFile and getJsonSoundFile are not declared here and are
    /// called unqualified, so they come from CWebInterface; every WebRequest built below also
    /// receives this instance as its second constructor argument.
    /// </summary>
    public class CGeoSound : CWebInterface {

        /// <summary>
        /// Singleton
        /// </summary>
        private static volatile CGeoSound _instance;
        /// <summary>
        /// Set by Init from WebController.Instance. Every request method sends through it, so it
        /// stays null until Init has run.
        /// </summary>
        private WebController webController;
        /// <summary>
        /// Pending callbacks for requests whose replies carry geosound lists, keyed by action name.
        /// ListGeoSoundDelegate finds the entry by the reply's actionName, calls it once and
        /// removes it. Only one callback per name can wait at a time, so a second request with the
        /// same name sent before the first reply replaces the first callback.
        /// </summary>
        private Dictionary<string, GeoSoundResultDelegate> callBacksResult;
        /// <summary>
        /// Same keyed scheme for single-action requests answered by genericActionDelegate. Both
        /// overloads of updateGeoSoundPicture store under "updateGeoSoundPicture", so they share
        /// one slot.
        /// </summary>
        private Dictionary<string, GeoSoundActionDelegate> callBacksAction;
        /// <summary>
        /// Marker of the playing geosound. The property, both SetCurrentPlayingGeoSound overloads
        /// and ClearCurrentPlayingGeoSound write it; Clear sets it to null.
        /// </summary>
        private UnitySlippyMap.Marker currentPlayingMarker;
        /// <summary>
        /// Backing object for CurrentPlayingGeosound. It stays null until the getter, the setter or
        /// SetCurrentPlayingGeoSound(CDataGeoSound, ...) assigns it.
        /// </summary>
        private CDataGeoSound currentPlayingGeosound;
        /// <summary>
        /// Only stored and returned through CountPlayingGeoSound; nothing in this class changes it.
        /// </summary>
        private int countPlayingGeoSound;
        private ActionThread myThread;
        private string wlDoi = SettingsManager.GetValue(Settings.WL_DOI);
        /// <summary>
        /// Sent unchanged as control[dataversion] by ListGeoSoundInArea and by every paged list
        /// request except listChannelGeoSound, which sends it too.
        /// </summary>
        private int dataversion = 3;

        /// <summary>
        /// Plain get and set. The SetCurrentPlayingGeoSound overloads and
        /// ClearCurrentPlayingGeoSound change the same field.
        /// </summary>
        public UnitySlippyMap.Marker CurrentPlayingMarker { get { return currentPlayingMarker; } set { currentPlayingMarker = value; } }
        /// <summary>
        /// The getter never returns null. On first read it creates a placeholder with empty doi,
        /// title, author and thumbpicture and false information and synchro, so callers can read
        /// fields without a null check.
        /// </summary>
        public CDataGeoSound CurrentPlayingGeosound {
            get {
                if (currentPlayingGeosound == null) {
                    currentPlayingGeosound = new CDataGeoSound();
                    currentPlayingGeosound.doi = string.Empty;
                    currentPlayingGeosound.title = string.Empty;
                    currentPlayingGeosound.author = string.Empty;
                    currentPlayingGeosound.thumbpicture = string.Empty;
                    currentPlayingGeosound.information = false;
                    currentPlayingGeosound.synchro = false;
                }
                return currentPlayingGeosound;
            }
            // The setter copies seven fields into the existing object instead of keeping value's
            // reference. Later edits to value do not show here, and fields not copied, such as
            // latitude or soundFile, keep whatever they held before.
            set {
                if (currentPlayingGeosound == null)
                    currentPlayingGeosound = new CDataGeoSound();
                currentPlayingGeosound.doi = value.doi;
                currentPlayingGeosound.title = value.title;
                currentPlayingGeosound.author = value.author;
                currentPlayingGeosound.thumbpicture = value.thumbpicture;
                currentPlayingGeosound.duration = value.duration;
                currentPlayingGeosound.information = value.information;
                currentPlayingGeosound.synchro = value.synchro;
            }
        }
        /// <summary>
        /// Plain counter. Callers own its meaning; nothing in this class changes it.
        /// </summary>
        public int CountPlayingGeoSound {
            get { return countPlayingGeoSound; }
            set { countPlayingGeoSound = value; }
        }
        
        /// <summary>
        /// Fills the existing backing object in place through CDataGeoSound.Init. That object must
        /// already exist, created by the getter, the setter or the other overload, because this
        /// line dereferences currentPlayingGeosound directly.
        /// </summary>
        public void SetCurrentPlayingGeoSound(CDataMonoGeoSound monoGeo, UnitySlippyMap.Marker marker) {
            currentPlayingGeosound.Init(monoGeo);
            currentPlayingMarker = marker;
        }
        /// <summary>
        /// Unlike the property setter, this stores the caller's reference. CurrentPlayingGeosound
        /// and the caller then share one object, so later changes to geo show through the property.
        /// </summary>
        public void SetCurrentPlayingGeoSound(CDataGeoSound geo, UnitySlippyMap.Marker marker) { 
            currentPlayingGeosound = geo;
            currentPlayingMarker = marker;
        }
        /// <summary>
        /// Empties only the four text fields and drops the marker. Duration, information and
        /// synchro keep their values, and the object is kept, so the getter does not rebuild it
        /// afterwards.
        /// </summary>
        public void ClearCurrentPlayingGeoSound() {
            currentPlayingGeosound.doi = string.Empty;
            currentPlayingGeosound.title = string.Empty;
            currentPlayingGeosound.author = string.Empty;
            currentPlayingGeosound.thumbpicture = string.Empty;
            currentPlayingMarker = null;
        }


        /// <summary>
        /// Constructor
        /// </summary>
        private CGeoSound() {
        }
        
        /// <summary>
        /// Lock object used only by the double-checked creation in Instance.
        /// </summary>
        private static object _lock = new object();

        public static CGeoSound Instance {
            get {
                // Double-checked creation. The field is volatile, so a reader outside the lock
                // cannot see a partly built instance. The inner null check stops two threads that
                // both passed the outer check from each creating and initialising an instance.
                if (_instance == null)
                    lock(_lock) {
                    if (_instance == null) {
                        _instance = new CGeoSound();
                        // Init runs right after construction, inside the lock. Request methods
                        // rely on the controller and dictionaries it sets, so the instance cannot
                        // send anything before this call.
                        _instance.Init(); 
                    }
		        }
		        return _instance;                   
            }
        }
        
        /// <summary>
        /// Takes the controller reference and creates both empty callback dictionaries. Instance is
        /// its only caller, and it calls it once.
        /// </summary>
        private void Init() {
            webController = WebController.Instance;
            callBacksResult = new Dictionary<string, GeoSoundResultDelegate>();
            callBacksAction = new Dictionary<string, GeoSoundActionDelegate>();
        }

        /// <summary>
        /// Recomputes only soundFile, using the same rule as PopulateGeoSound. The third argument
        /// to getJsonSoundFile is true only when CChannel.Instance.isSynchro is true and the
        /// geosound is itself marked synchro. For example, a synchro geosound on a non-synchro
        /// channel gets false. The geosound's synchro flag must already be set before this call.
        /// </summary>
        public void updateSoundFile(ref CDataGeoSound geoSound, Dictionary<string, object> j) {
            geoSound.soundFile = getJsonSoundFile(ref j,"geosound_soundfile", CChannel.Instance.isSynchro && geoSound.synchro);
        }
        
        /// <summary>
        /// Fills geoSound from one JSON object and returns the same instance. Keys read with a
        /// plain indexer are required: a missing one throws KeyNotFoundException, and a non-string
        /// value under a (string) cast throws InvalidCastException. Keys guarded by ContainsKey are
        /// optional and default to an empty string, false or 0.
        /// </summary>
        public CDataGeoSound PopulateGeoSound(ref CDataGeoSound geoSound, Dictionary<string, object> j) {
            geoSound.doi = (string)j["geosound_doi"];				
            geoSound.creationdate = (string)j["geosound_creationdate"];	
            geoSound.title = (string)j["geosound_title"];
            geoSound.color = (string)j["geosound_color"];
            geoSound.date = j.ContainsKey("geosound_date")?(string)j["geosound_date"]:string.Empty;

            // author
            string author = (string)j["geosound_author"];
            // An empty author falls back to the owner's name joined by one space. For example,
            // firstname "A" and lastname "B" give "A B".
            if (author.Length == 0) {
                author = (string)j["firstname"] + " " + (string)j["lastname"];
            }
            geoSound.author = author;

            // curator
            string curator = (string)j["geosound_curator"];
            // Curator uses the same fallback, so a blank curator also becomes the owner's full
            // name rather than staying empty.
            if (curator.Length == 0)
            {
                curator = (string)j["firstname"] + " " + (string)j["lastname"];
            }
            geoSound.curator = curator;            

            // new description field
            geoSound.description = (string)j["geosound_description"];
            // Path-like values go through the inherited getJsonPathFile helper rather than a
            // direct cast, unlike the plain text fields above.
            geoSound.url = getJsonPathFile(ref j,"geosound_url");	
            geoSound.urlprovider = getJsonPathFile(ref j, "geosound_urlprovider");	
            geoSound.picture = getJsonPathFile(ref j, "geosound_picture");				
            geoSound.thumbpicture = getJsonPathFile(ref j, "geosound_thumbpicture");			
            // Enum.Parse with ignoreCase true accepts the name in any letter case, so "STEREO" and
            // "stereo" give the same value; an unknown name throws ArgumentException. ToString
            // lets a non-string JSON value still reach Parse as text.
            geoSound.geoSoundClass = (GeoSoundClass)System.Enum.Parse(typeof(GeoSoundClass), j["geosound_class"].ToString(), true);
            geoSound.geoSoundType = (GeoSoundType)System.Enum.Parse(typeof(GeoSoundType), j["geosound_type"].ToString(), true);

            // Flags are true only for the exact string "1"; "0", "true" or a missing key all give
            // false. synchro is set before soundFile because the sound-file rule on the next line
            // reads it.
            geoSound.synchro = j.ContainsKey("geosound_synchro") && (string)j["geosound_synchro"] == "1";
            geoSound.soundFile = getJsonSoundFile(ref j, "geosound_soundfile", CChannel.Instance.isSynchro && geoSound.synchro);                        
            geoSound.soundFileName = (string)j["geosound_soundfilename"];
            geoSound.soundfilesource = getJsonPathFile(ref j, "soundfilesource");
            // externalsound is required and cast directly, unlike the optional flags around it.
            geoSound.externalsound = (string)j["externalsound"] == "1";
            geoSound.duration = System.Convert.ToDouble(j["geosound_duration"]);
            geoSound.volume = System.Convert.ToDouble(j["geosound_volume"]);
            geoSound.streamlive = j.ContainsKey("geosound_streamlive") && (string)j["geosound_streamlive"] == "1";
            geoSound.streamurl = getJsonPathFile(ref j, "geosound_streamurl");

            // Position and radius are required and converted the same way as duration and volume.
            geoSound.latitude = System.Convert.ToDouble(j["latitude"]);
            geoSound.longitude = System.Convert.ToDouble(j["longitude"]);
            geoSound.radius = System.Convert.ToDouble(j["radius"]);
            geoSound.published = (string)j["geosound_published"] == "1";
            geoSound.borne = (string)j["geosound_borne"] == "1";
            geoSound.geosound_mute = j.ContainsKey("geosound_mute") && (string)j["geosound_mute"] == "1";
            // Two different keys, geosoundrank and geosound_rank, fill two separate fields; each
            // defaults to 0 when absent.
            geoSound.geosoundrank = j.ContainsKey("geosoundrank")?System.Convert.ToInt32(j["geosoundrank"]):0;
            geoSound.rank = j.ContainsKey("geosound_rank") ? System.Convert.ToInt32(j["geosound_rank"]) : 0;
            geoSound.insitu = j.ContainsKey("geosound_insitu") && (string)j["geosound_insitu"] == "1";
            geoSound.ambient = j.ContainsKey("geosound_ambient") && (string)j["geosound_ambient"] == "1";
            geoSound.once = j.ContainsKey("geosound_once") && (string)j["geosound_once"] == "1";
            geoSound.information = j.ContainsKey("geosound_information") && (string)j["geosound_information"] == "1";
            // geosound_nbview is required. Convert.ToInt32 rounds a fractional double to the
            // nearest integer, with ties going to the even one.
            geoSound.nbviews = System.Convert.ToInt32(j["geosound_nbview"]);
            geoSound.userdoi = (string)j["userdoi"];
            geoSound.firstname = (string)j["firstname"];
            geoSound.lastname = (string)j["lastname"];
            geoSound.email = (string)j["email"];
            // A missing usertype becomes UserType.free; a present one is parsed ignoring case.
            geoSound.usertype = j.ContainsKey("usertype") ? (UserType)System.Enum.Parse(typeof(UserType), (string)j["usertype"], true):UserType.free;
            geoSound.favoriteDoi = j.ContainsKey("favorites_doi") ? (string)j["favorites_doi"] : string.Empty;
            geoSound.historyDoi = j.ContainsKey("history_doi") ? (string)j["history_doi"] : string.Empty;
            geoSound.history_creationdate = j.ContainsKey("history_creationdate") ? (string)j["history_creationdate"] : string.Empty;

            // Share
            geoSound.sharedwithme = j.ContainsKey("sharedwithme") && (string)j["sharedwithme"] == "1";
            geoSound.sharedfromme = j.ContainsKey("sharedfromme") && (string)j["sharedfromme"] == "1";
            geoSound.pending = j.ContainsKey("pending") && (string)j["pending"] == "1";
            geoSound.sharedwith_userdoi = !j.ContainsKey("sharedwith_userdoi") ? string.Empty:(string)j["sharedwith_userdoi"];
            geoSound.sharedwith_firstname = !j.ContainsKey("sharedwith_firstname") ? string.Empty : (string)j["sharedwith_firstname"];
            geoSound.sharedwith_lastname = !j.ContainsKey("sharedwith_lastname") ? string.Empty : (string)j["sharedwith_lastname"];
            geoSound.sharedwith_email = !j.ContainsKey("sharedwith_email") ? string.Empty : (string)j["sharedwith_email"];


            return geoSound;
        }

        /// <summary>
        /// Handles every single-action reply. A null or empty reply is replaced by a small JSON
        /// object carrying an "error" key, so deserialising still has text to parse. When
        /// checkJsonErrorStatus fails, the raw text and action name go to CError. The stored
        /// callback is called in both the success and failure cases.
        /// </summary>
        public void genericActionDelegate(WebRequest webRequest, string returnedString) {
            if (returnedString == null || returnedString == string.Empty)
                returnedString = "{\"error\": \"nok\"}";
            
            // The as cast yields null when the reply is a JSON array or a scalar rather than an
            // object; j is then passed by ref to the status check.
            Dictionary<string, object> j = Json.Deserialize(returnedString) as Dictionary<string, object>;
            if (checkJsonErrorStatus(ref j)) {

            }
            else {
                CError.Instance.PushJSonError(returnedString, webRequest.actionName);
            }
            
            // The callback is found by the reply's actionName, so the key each request method
            // stores must equal the name it gives WebRequest. It is called once and removed; a
            // reply with no stored callback is dropped without notice.
            if (callBacksAction.ContainsKey(webRequest.actionName)) {
                callBacksAction[webRequest.actionName](webRequest.actionName, j);
                callBacksAction.Remove(webRequest.actionName);
            }

        }

        /// <summary>
        /// Builds a local geosound for a new point owned by the current user and returns it without
        /// sending anything. doi is left unset; createGeoSound is what sends such an object.
        /// </summary>
        public CDataGeoSound CreateDefaultGeoSoundData(double latitude, double longitude, double radius) {
            CDataGeoSound geosound = new CDataGeoSound();
            // The title is the NewSound label, " - " and the UTC time as yyyy-MM-dd HH:mm:ss.
            // creationdate reads UtcNow again, so the two can differ if a second boundary passes
            // between the reads.
            geosound.title = CLabel.getLabel(LabelID.NewSound) + " - " + System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
            geosound.author = CUser.Instance.CurrentUser.firstname + " " + CUser.Instance.CurrentUser.lastname;
            geosound.curator = string.Empty;
            geosound.description = CLabel.getLabel(LabelID.NewSound);
            geosound.creationdate = System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");

            // Pro users get class file and all others get mirror; the type is always stereo.
            geosound.geoSoundClass = CUser.Instance.isUserPro ? GeoSoundClass.file : GeoSoundClass.mirror;
            geosound.geoSoundType = GeoSoundType.stereo;
            geosound.soundFile = string.Empty;
            geosound.latitude = latitude;
            geosound.longitude = longitude;
            geosound.radius = radius;
            geosound.published = false;

            geosound.userdoi = CUser.Instance.CurrentUser.userdoi;
            geosound.firstname = CUser.Instance.CurrentUser.firstname;
            geosound.lastname = CUser.Instance.CurrentUser.lastname;
            geosound.email = CUser.Instance.CurrentUser.email;
            geosound.usertype = CUser.Instance.CurrentUser.userType;
            return geosound;
        }
                
        /// <summary>
        /// Pattern used by every action request: store the callback under the action name, build a
        /// WebRequest with the same name, add parameters, route the reply to genericActionDelegate
        /// and send through geosoundRequest. Here only the url is sent, and callBack later receives
        /// the parsed reply dictionary.
        /// </summary>
        public void checkSoundCloudFile(string url, GeoSoundActionDelegate callBack) {
            callBacksAction["checkSoundCloudFile"] = callBack;
            WebRequest webRequest = new WebRequest("checkSoundCloudFile", this);
            webRequest.addParameter("url", url);
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
        }


        /// <summary>
        /// Same parameters as updateGeoSoundSoundFile, except a url replaces the uploaded file. The
        /// type is sent as its enum name, such as "stereo".
        /// </summary>
        public void updateSoundCloudFile(string geosounddoi, GeoSoundType geoSoundType, string soundfilename, string url, GeoSoundActionDelegate callBack) {
            callBacksAction["updateSoundCloudFile"] = callBack;
            WebRequest webRequest = new WebRequest("updateSoundCloudFile", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.addParameter("soundfilename", soundfilename);
            webRequest.addParameter("geosound_type", geoSoundType.ToString());
            webRequest.addParameter("url", url);
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
        }
        /// <summary>
        /// Uploads the local file at pathToFile under the form field "sound", together with the
        /// doi, file name and type. The log line runs after the request has been handed to the
        /// controller.
        /// </summary>
        public void updateGeoSoundSoundFile( string geosounddoi, GeoSoundType geoSoundType, string soundfilename, string pathToFile, GeoSoundActionDelegate callBack) {
            callBacksAction["updateGeoSoundSoundFile"] = callBack;
            WebRequest webRequest = new WebRequest("updateGeoSoundSoundFile", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.addParameter("soundfilename", soundfilename);
            webRequest.addParameter("geosound_type", geoSoundType.ToString());
            webRequest.addFile("sound", pathToFile);
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
            Debug.Log("updateGeoSoundSoundFile " + geosounddoi + " - " + geoSoundType + " - " + soundfilename + " - " + pathToFile);
        }

        /// <summary>
        /// Links the geosound to an already stored sound named by sounddoi, so no file is uploaded.
        /// </summary>
        public void updateGeoSoundSoundFileFromLibrary( string geosounddoi, GeoSoundType geoSoundType, string sounddoi, GeoSoundActionDelegate callBack)
        {
            callBacksAction["updateGeoSoundSoundFileFromLibrary"] = callBack;
            WebRequest webRequest = new WebRequest("updateGeoSoundSoundFileFromLibrary", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.addParameter("sounddoi", sounddoi);
            webRequest.addParameter("geosound_type", geoSoundType.ToString());
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Uploads a picture from a file path under the form field "picture".
        /// </summary>
        public void updateGeoSoundPicture(string geosounddoi, string pathToFile, GeoSoundActionDelegate callBack) {
            callBacksAction["updateGeoSoundPicture"] = callBack;
            WebRequest webRequest = new WebRequest("updateGeoSoundPicture", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.addFile("picture", pathToFile);
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Byte-array variant of the picture upload. It shares its callback key with the path
        /// overload, so if both are pending, the later callback replaces the earlier one.
        /// </summary>
        public void updateGeoSoundPicture( string geosounddoi, byte[] binarydataFile, GeoSoundActionDelegate callBack) {
            callBacksAction["updateGeoSoundPicture"] = callBack;
            WebRequest webRequest = new WebRequest("updateGeoSoundPicture", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.addBinaryData("picture", binarydataFile);
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Sends only the geosound doi; the callback receives the parsed reply.
        /// </summary>
        public void deleteGeoSoundPicture(string geosounddoi, GeoSoundActionDelegate callBack) {
            callBacksAction["deleteGeoSoundPicture"] = callBack;
            WebRequest webRequest = new WebRequest("deleteGeoSoundPicture", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Sends the doi, the array of recipient dois and one email address in a single request.
        /// </summary>
        public void shareGeoSound(string geosounddoi, string[] touserdoi, string touseremail, GeoSoundActionDelegate callBack) {
            callBacksAction["shareGeoSound"] = callBack;
            WebRequest webRequest = new WebRequest("shareGeoSound", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.addParameter("touserdoi", touserdoi);
            webRequest.addParameter("touseremail", touseremail);
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
        }


        /// <summary>
        /// Sends only the doi of the shared geosound being accepted.
        /// </summary>
        public void acceptSharedGeoSound(string geosounddoi, GeoSoundActionDelegate callBack) {
            callBacksAction["acceptSharedGeoSound"] = callBack;
            WebRequest webRequest = new WebRequest("acceptSharedGeoSound", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Takes no parameters beyond the action name. Its reply goes through ListGeoSoundDelegate,
        /// so the callback gets a geosound list and paging info rather than a dictionary.
        /// </summary>
        public void listPendingSharedGeoSoundWithMe(GeoSoundResultDelegate callBack) {
            callBacksResult["listPendingSharedGeoSoundWithMe"] = callBack;
            WebRequest webRequest = new WebRequest("listPendingSharedGeoSoundWithMe", this);
            webRequest.delegateFunction = ListGeoSoundDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Mutes one geosound by doi; unmuteGeoSound below sends the same shape.
        /// </summary>
        public void muteGeoSound(string geosounddoi, GeoSoundActionDelegate callBack) {
            callBacksAction["muteGeoSound"] = callBack;
            WebRequest webRequest = new WebRequest("muteGeoSound", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Counterpart of muteGeoSound, using its own callback key.
        /// </summary>
        public void unmuteGeoSound(string geosounddoi, GeoSoundActionDelegate callBack) {
            callBacksAction["unmuteGeoSound"] = callBack;
            WebRequest webRequest = new WebRequest("unmuteGeoSound", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Sends no parameters; the callback receives the parsed reply dictionary.
        /// </summary>
        public void unmuteAllGeoSound(GeoSoundActionDelegate callBack) {
            callBacksAction["unmuteAllGeoSound"] = callBack;
            WebRequest webRequest = new WebRequest("unmuteAllGeoSound", this);
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Mutes by author, identified by fromuserdoi rather than a geosound doi.
        /// </summary>
        public void muteUserGeoSound(string fromuserdoi, GeoSoundActionDelegate callBack) {
            callBacksAction["muteUserGeoSound"] = callBack;
            WebRequest webRequest = new WebRequest("muteUserGeoSound", this);
            webRequest.addParameter("fromuserdoi", fromuserdoi);
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Counterpart of muteUserGeoSound with the same parameter.
        /// </summary>
        public void unmuteUserGeoSound(string fromuserdoi, GeoSoundActionDelegate callBack) {
            callBacksAction["unmuteUserGeoSound"] = callBack;
            WebRequest webRequest = new WebRequest("unmuteUserGeoSound", this);
            webRequest.addParameter("fromuserdoi", fromuserdoi);
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Mutes by sound course doi.
        /// </summary>
        public void muteSoundCourse( string soundcoursedoi, GeoSoundActionDelegate callBack)
        {
            callBacksAction["muteSoundCourse"] = callBack;
            WebRequest webRequest = new WebRequest("muteSoundCourse", this);
            webRequest.addParameter("soundcoursedoi", soundcoursedoi);
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Counterpart of muteSoundCourse.
        /// </summary>
        public void unmuteSoundCourse( string soundcoursedoi, GeoSoundActionDelegate callBack)
        {
            callBacksAction["unmuteSoundCourse"] = callBack;
            WebRequest webRequest = new WebRequest("unmuteSoundCourse", this);
            webRequest.addParameter("soundcoursedoi", soundcoursedoi);
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Sends a position without a radius.
        /// </summary>
        public void muteLocalGeoSound( double latitude, double longitude, GeoSoundActionDelegate callBack)
        {
            callBacksAction["muteLocalGeoSound"] = callBack;
            WebRequest webRequest = new WebRequest("muteLocalGeoSound", this);
            webRequest.addParameter("latitude", latitude);
            webRequest.addParameter("longitude", longitude);
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Sends the editable fields in data[...] form, with the white-label doi taken from
        /// IxnoTor.Instance.application_doi. soundFile, published and the owner fields of geoSound
        /// are not sent.
        /// </summary>
        public void createGeoSound(CDataGeoSound geoSound, GeoSoundActionDelegate callBack) {
            callBacksAction["createGeoSound"] = callBack;
            WebRequest webRequest = new WebRequest("createGeoSound", this);
            webRequest.addParameter("data[geosound_title]", geoSound.title);
            webRequest.addParameter("data[geosound_author]", geoSound.author);
            webRequest.addParameter("data[geosound_curator]", geoSound.curator);
            webRequest.addParameter("data[geosound_description]", geoSound.description);
            webRequest.addParameter("data[geosound_type]", geoSound.geoSoundType.ToString());
            webRequest.addParameter("data[geosound_class]", geoSound.geoSoundClass.ToString());
            webRequest.addParameter("data[latitude]", geoSound.latitude);
            webRequest.addParameter("data[longitude]", geoSound.longitude);
            webRequest.addParameter("data[radius]", geoSound.radius);
            webRequest.addParameter("data[geosound_wlDoi]", IxnoTor.Instance.application_doi);
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Sends the same fields as createGeoSound plus the sound file name, and names the target
        /// in the top-level geosounddoi parameter. No white-label doi is sent here.
        /// </summary>
        public void updateGeoSound(string geosounddoi, CDataGeoSound geoSound, GeoSoundActionDelegate callBack) {
            callBacksAction["updateGeoSound"] = callBack;
            WebRequest webRequest = new WebRequest("updateGeoSound", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.addParameter("data[geosound_title]", geoSound.title);
            webRequest.addParameter("data[geosound_author]", geoSound.author);
            webRequest.addParameter("data[geosound_curator]", geoSound.curator);
            webRequest.addParameter("data[geosound_description]", geoSound.description);
            webRequest.addParameter("data[geosound_type]", geoSound.geoSoundType.ToString());
            webRequest.addParameter("data[geosound_class]", geoSound.geoSoundClass.ToString());
            webRequest.addParameter("data[latitude]", geoSound.latitude);
            webRequest.addParameter("data[longitude]", geoSound.longitude);
            webRequest.addParameter("data[radius]", geoSound.radius);
            webRequest.addParameter("data[geosound_soundfilename]", geoSound.soundFileName);
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Sends only the position and radius of the given geosound, under the given doi.
        /// </summary>
        public void updateGeoSoundCoordinates( string geosounddoi, CDataGeoSound geoSound, GeoSoundActionDelegate callBack)
        {
            callBacksAction["updateGeoSoundCoordinates"] = callBack;
            WebRequest webRequest = new WebRequest("updateGeoSoundCoordinates", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.addParameter("data[latitude]", geoSound.latitude);
            webRequest.addParameter("data[longitude]", geoSound.longitude);
            webRequest.addParameter("data[radius]", geoSound.radius);
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
        }
        
        /// <summary>
        /// Sends only the doi of the geosound to delete.
        /// </summary>
        public void deleteGeoSound(string geosounddoi, GeoSoundActionDelegate callBack) {
            callBacksAction["deleteGeoSound"] = callBack;
            WebRequest webRequest = new WebRequest("deleteGeoSound", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Volume is sent as a float and logged before the request goes out.
        /// </summary>
        public void setGeoSoundVolume(string geosounddoi, float volume, GeoSoundActionDelegate callBack) {
            callBacksAction["setGeoSoundVolume"] = callBack;
            WebRequest webRequest = new WebRequest("setGeoSoundVolume", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.addParameter("volume", volume);
            Debug.Log("setGeoSoundVolume: " + volume);
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// published is sent as an int. PopulateGeoSound reads this field back as true only for the
        /// string "1".
        /// </summary>
        public void setGeoSoundPublished(string geosounddoi, int published, GeoSoundActionDelegate callBack) {
            callBacksAction["setGeoSoundPublished"] = callBack;
            WebRequest webRequest = new WebRequest("setGeoSoundPublished", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.addParameter("published", published);
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Same shape as setGeoSoundPublished, for the borne flag.
        /// </summary>
        public void setGeoSoundBorne(string geosounddoi, int borne, GeoSoundActionDelegate callBack) {
            callBacksAction["setGeoSoundBorne"] = callBack;
            WebRequest webRequest = new WebRequest("setGeoSoundBorne", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.addParameter("borne", borne);
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Same shape, for the insitu flag.
        /// </summary>
        public void setGeoSoundInSitu( string geosounddoi, int insitu, GeoSoundActionDelegate callBack)
        {
            callBacksAction["setGeoSoundInSitu"] = callBack;
            WebRequest webRequest = new WebRequest("setGeoSoundInSitu", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.addParameter("insitu", insitu);
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Sends only the doi; the server reply reaches callBack as a dictionary.
        /// </summary>
        public void incGeoSoundView(string geosounddoi, GeoSoundActionDelegate callBack) {
            callBacksAction["incGeoSoundView"] = callBack;
            WebRequest webRequest = new WebRequest("incGeoSoundView", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Same shape as incGeoSoundView, under its own action name.
        /// </summary>
        public void incGeoSoundPlay(string geosounddoi, GeoSoundActionDelegate callBack) {
            callBacksAction["incGeoSoundPlay"] = callBack;
            WebRequest webRequest = new WebRequest("incGeoSoundPlay", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.delegateFunction = genericActionDelegate;
            webController.geosoundRequest(webRequest);
        }
        /// <summary>
        /// Fetches one geosound with the current language, but the reply is parsed by the list
        /// handler. The callback therefore receives a list built from the reply's nbItem, not a
        /// single object.
        /// </summary>
        public void getGeoSound(string geosounddoi, GeoSoundResultDelegate callBack) {
            callBacksResult["getGeoSound"] = callBack;
            WebRequest webRequest = new WebRequest("getGeoSound", this);
            webRequest.addParameter("control[lang]", IxnoTor.Instance.currentLanguage.ToString());
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.delegateFunction = ListGeoSoundDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// The callback key "listGeoSoundInArea" matches the action name, not the method name; the
        /// reply is handled by ListGeoSoundDelegate.
        /// </summary>
        public void ListGeoSoundInArea(CGeoRect area, GeoSoundResultDelegate callBack, string channeldoi, CDataGeoLocation geoLocation = null)
        {
            callBacksResult["listGeoSoundInArea"] = callBack;
            WebRequest webRequest = new WebRequest("listGeoSoundInArea", this);
            webRequest.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);
            webRequest.addParameter("control[ownermode]", CUser.Instance.OwnerMode ? 1 : 0);
            webRequest.addParameter("control[dataversion]", dataversion);
            webRequest.addParameter("control[lang]", IxnoTor.Instance.currentLanguage.ToString());

            // geoLocation takes precedence. When it is given, centre, radius and locationmode 1
            // are sent and area is ignored. Area corners are sent only when geoLocation is null,
            // and if both are null, no position parameters are sent.
            if (geoLocation != null)
            {
                webRequest.addParameter("control[latitude]", geoLocation.latitude);
                webRequest.addParameter("control[longitude]", geoLocation.longitude);
                webRequest.addParameter("control[radius]", geoLocation.radius);
                webRequest.addParameter("control[locationmode]", 1);
            }
            else
            {
                if (area != null)
                {
                    webRequest.addParameter("control[longitude_topleft]", area.longitude_topleft);
                    webRequest.addParameter("control[latitude_topleft]", area.latitude_topleft);
                    webRequest.addParameter("control[longitude_topright]", area.longitude_topright);
                    webRequest.addParameter("control[latitude_topright]", area.latitude_topright);
                    webRequest.addParameter("control[longitude_bottomright]", area.longitude_bottomright);
                    webRequest.addParameter("control[latitude_bottomright]", area.latitude_bottomright);
                    webRequest.addParameter("control[longitude_bottomleft]", area.longitude_bottomleft);
                    webRequest.addParameter("control[latitude_bottomleft]", area.latitude_bottomleft);
                }
            }

            // "Public" adds onlypro 1 and no channel, and "Private" adds nothing. Any other value
            // is sent as control[channeldoi], including null, because a switch on a null string
            // falls to default.
            switch (channeldoi)
            {
                case "Public":
                    webRequest.addParameter("control[onlypro]", 1);
                    break;
                case "Private":
                    break;
                default:
                    webRequest.addParameter("control[channeldoi]", channeldoi);
                    break;
            }
            webRequest.delegateFunction = ListGeoSoundDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Paged list of the user's geosounds. navigControl is passed by ref but only read.
        /// </summary>
        public void listUserGeoSound(ref CNavigControl navigControl, CGeoRect area, GeoSoundResultDelegate callBack) {
            callBacksResult["listUserGeoSound"] = callBack;
            WebRequest webRequest = new WebRequest("listUserGeoSound", this);
            webRequest.addParameter("control[itemperpage]", navigControl.itemperpage);
            webRequest.addParameter("control[page]", navigControl.page);
            webRequest.addParameter("control[orderby]", navigControl.orderby);
            webRequest.addParameter("control[searchfor]", navigControl.searchfor);
            webRequest.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);
            webRequest.addParameter("control[ownermode]", CUser.Instance.OwnerMode ? 1 : 0);
            webRequest.addParameter("control[dataversion]", dataversion);
            webRequest.addParameter("control[lang]", IxnoTor.Instance.currentLanguage.ToString());
            // The four corners are sent clockwise from top-left, and only when an area is given.
            if (area != null) {
                webRequest.addParameter("control[longitude_topleft]", area.longitude_topleft);
                webRequest.addParameter("control[latitude_topleft]", area.latitude_topleft);
                webRequest.addParameter("control[longitude_topright]", area.longitude_topright);
                webRequest.addParameter("control[latitude_topright]", area.latitude_topright);
                webRequest.addParameter("control[longitude_bottomright]", area.longitude_bottomright);
                webRequest.addParameter("control[latitude_bottomright]", area.latitude_bottomright);
                webRequest.addParameter("control[longitude_bottomleft]", area.longitude_bottomleft);
                webRequest.addParameter("control[latitude_bottomleft]", area.latitude_bottomleft);
            }
            webRequest.delegateFunction = ListGeoSoundDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Same paging and area parameters as listUserGeoSound, but without control[ownermode].
        /// </summary>
        public void listSharedGeoSoundWithMe(ref CNavigControl navigControl, CGeoRect area, GeoSoundResultDelegate callBack) {
            callBacksResult["listSharedGeoSoundWithMe"] = callBack;
            WebRequest webRequest = new WebRequest("listSharedGeoSoundWithMe", this);
            webRequest.addParameter("control[itemperpage]", navigControl.itemperpage);
            webRequest.addParameter("control[page]", navigControl.page);
            webRequest.addParameter("control[orderby]", navigControl.orderby);
            webRequest.addParameter("control[searchfor]", navigControl.searchfor);
            webRequest.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);
            webRequest.addParameter("control[dataversion]", dataversion);
            webRequest.addParameter("control[lang]", IxnoTor.Instance.currentLanguage.ToString());
            if (area != null) {
                webRequest.addParameter("control[longitude_topleft]", area.longitude_topleft);
                webRequest.addParameter("control[latitude_topleft]", area.latitude_topleft);
                webRequest.addParameter("control[longitude_topright]", area.longitude_topright);
                webRequest.addParameter("control[latitude_topright]", area.latitude_topright);
                webRequest.addParameter("control[longitude_bottomright]", area.longitude_bottomright);
                webRequest.addParameter("control[latitude_bottomright]", area.latitude_bottomright);
                webRequest.addParameter("control[longitude_bottomleft]", area.longitude_bottomleft);
                webRequest.addParameter("control[latitude_bottomleft]", area.latitude_bottomleft);
            }
            webRequest.delegateFunction = ListGeoSoundDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Paged list with no area filter and no owner mode.
        /// </summary>
        public void listAllSharedGeoSound(ref CNavigControl navigControl, GeoSoundResultDelegate callBack) {
            callBacksResult["listAllSharedGeoSound"] = callBack;
            WebRequest webRequest = new WebRequest("listAllSharedGeoSound", this);
            webRequest.addParameter("control[itemperpage]", navigControl.itemperpage);
            webRequest.addParameter("control[page]", navigControl.page);
            webRequest.addParameter("control[orderby]", navigControl.orderby);
            webRequest.addParameter("control[searchfor]", navigControl.searchfor);
            webRequest.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);
            webRequest.addParameter("control[dataversion]", dataversion);
            webRequest.addParameter("control[lang]", IxnoTor.Instance.currentLanguage.ToString());
            webRequest.delegateFunction = ListGeoSoundDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Adds sort direction and playlist mode to the usual paging parameters.
        /// </summary>
        public void listPublicGeoSound(ref CNavigControl navigControl, CGeoRect area, GeoSoundResultDelegate callBack) {
            callBacksResult["listPublicGeoSound"] = callBack;
            WebRequest webRequest = new WebRequest("listPublicGeoSound", this);
            webRequest.addParameter("control[itemperpage]", navigControl.itemperpage);
            webRequest.addParameter("control[page]", navigControl.page);
            webRequest.addParameter("control[orderby]", navigControl.orderby);
            webRequest.addParameter("control[direction]", navigControl.direction);
            webRequest.addParameter("control[searchfor]", navigControl.searchfor);
            webRequest.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);
            webRequest.addParameter("control[ownermode]", CUser.Instance.OwnerMode ? 1 : 0);
            webRequest.addParameter("control[dataversion]", dataversion);
            webRequest.addParameter("control[lang]", IxnoTor.Instance.currentLanguage.ToString());
            webRequest.addParameter("control[playlistmode]", IxnoTor.Instance.PlayListMode ? 1 : 0);

            // Here only "Public" omits the channel. Every other value, "Private" included, is sent
            // as control[channeldoi], unlike ListGeoSoundInArea.
            switch (navigControl.channeldoi)
            {
                case "Public":
                    break;
                default:
                    webRequest.addParameter("control[channeldoi]", navigControl.channeldoi);
                    break;
            }
            if (area != null) {
                webRequest.addParameter("control[longitude_topleft]", area.longitude_topleft);
                webRequest.addParameter("control[latitude_topleft]", area.latitude_topleft);
                webRequest.addParameter("control[longitude_topright]", area.longitude_topright);
                webRequest.addParameter("control[latitude_topright]", area.latitude_topright);
                webRequest.addParameter("control[longitude_bottomright]", area.longitude_bottomright);
                webRequest.addParameter("control[latitude_bottomright]", area.latitude_bottomright);
                webRequest.addParameter("control[longitude_bottomleft]", area.longitude_bottomleft);
                webRequest.addParameter("control[latitude_bottomleft]", area.latitude_bottomleft);
            }
            webRequest.delegateFunction = ListGeoSoundDelegate;
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Uses the action name and key "listGeoSound". It always sends channeldoi and public 1,
        /// and sends no white-label doi.
        /// </summary>
        public void listChannelGeoSound(ref CNavigControl navigControl, CGeoRect area, GeoSoundResultDelegate callBack) {
            callBacksResult["listGeoSound"] = callBack;
            WebRequest webRequest = new WebRequest("listGeoSound", this);
            webRequest.addParameter("control[itemperpage]", navigControl.itemperpage);
            webRequest.addParameter("control[page]", navigControl.page);
            webRequest.addParameter("control[orderby]", navigControl.orderby);
            webRequest.addParameter("control[searchfor]", navigControl.searchfor);
            webRequest.addParameter("control[channeldoi]", navigControl.channeldoi);
            webRequest.addParameter("control[public]", 1);
            webRequest.addParameter("control[ownermode]", CUser.Instance.OwnerMode ? 1 : 0);
            webRequest.addParameter("control[dataversion]", dataversion);
            webRequest.addParameter("control[lang]", IxnoTor.Instance.currentLanguage.ToString());
            if (area != null) {
                webRequest.addParameter("control[longitude_topleft]", area.longitude_topleft);
                webRequest.addParameter("control[latitude_topleft]", area.latitude_topleft);
                webRequest.addParameter("control[longitude_topright]", area.longitude_topright);
                webRequest.addParameter("control[latitude_topright]", area.latitude_topright);
                webRequest.addParameter("control[longitude_bottomright]", area.longitude_bottomright);
                webRequest.addParameter("control[latitude_bottomright]", area.latitude_bottomright);
                webRequest.addParameter("control[longitude_bottomleft]", area.longitude_bottomleft);
                webRequest.addParameter("control[latitude_bottomleft]", area.latitude_bottomleft);
            }
            webRequest.delegateFunction = ListGeoSoundDelegate;
            webController.geosoundRequest(webRequest);
        }


        /// <summary>
        /// For requests the caller has already built. The key comes from the request's own
        /// actionName, so it always matches the reply, and sending goes through SendRequest with
        /// the chosen service instead of geosoundRequest.
        /// </summary>
        public void ListGeoSound(WebController.Services service, WebRequest webRequest, GeoSoundResultDelegate callBack) {
            callBacksResult[webRequest.actionName] = callBack;
            webRequest.delegateFunction = ListGeoSoundDelegate;
            webController.SendRequest(service, webRequest);
        }

        /// <summary>
        /// Parses every list reply. On success it builds one CDataGeoSound per item and reads the
        /// paging info. On failure it pushes the error, and the callback still gets an empty list
        /// and default paging info.
        /// </summary>
        public void ListGeoSoundDelegate(WebRequest webRequest, string returnedString) {
            List<CDataGeoSound> lstGeoSound = new List<CDataGeoSound>();
            CNavigControlInfo controlInfo = new CNavigControlInfo();
            Dictionary<string, object> j = Json.Deserialize(returnedString) as Dictionary<string, object>;
            if (checkJsonErrorStatus(ref j)) {
                // The (long) cast needs nbItem parsed as a JSON integer, as MiniJSON does for
                // whole numbers. The loop takes the first nbItem elements of geosounds, so nbItem
                // 3 with three objects gives three entries, and an nbItem larger than the array
                // throws ArgumentOutOfRangeException.
                int nbItem = Mathf.FloorToInt((long)j["nbItem"]);
                List<object> jsonGeoSounds = (List<object>)j["geosounds"];

                for (int i = 0; i < nbItem; i++) {
                    CDataGeoSound geosound = new CDataGeoSound();
                    lstGeoSound.Add(PopulateGeoSound(ref geosound, (Dictionary<string, object>)jsonGeoSounds[i]));
                }
                if (j.ContainsKey("info")) {
                    Dictionary<string, object> info = (Dictionary<string, object>)j["info"];
                    // Missing keys give currentpage 1, nbitem 0 and nbpage 0. If "info" is absent
                    // altogether, controlInfo keeps its constructor defaults.
                    controlInfo.currentpage = info.ContainsKey("currentpage") ? System.Convert.ToInt32(info["currentpage"]) : 1;
                    controlInfo.nbitem = info.ContainsKey("nbitem") ? System.Convert.ToInt32(info["nbitem"]) : 0;
                    controlInfo.nbpage = info.ContainsKey("nbpage") ? System.Convert.ToInt32(info["nbpage"]) : 0;
                }
            }
            else {
                CError.Instance.PushJSonError(returnedString, webRequest.actionName);
            }
            // The callback is called once with the action name, list and paging info, then removed
            // so a later reply under the same name finds no callback.
            if (callBacksResult.ContainsKey(webRequest.actionName)) {
                callBacksResult[webRequest.actionName](webRequest.actionName, lstGeoSound, controlInfo);
                callBacksResult.Remove(webRequest.actionName);
            }
        }
    }
}
