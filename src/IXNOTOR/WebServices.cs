/*
 * Sends form requests to a PHP web service and hands each reply back through a callback, with a
 * cache for offline use. Callers fill a WebRequest with an action name, parameters and,
 * optionally, one file or byte array, then pass it to the WebController singleton. The controller
 * picks the service script, builds the URL and form, and runs a coroutine. Uploads go straight to
 * the server; other requests go through WaitForRequest, which can replay a cached reply when the
 * connection is marked down and can save replies when cache creation is on. A successful login
 * replaces the session cookie, which later requests append to the query string and, outside login
 * and uploads, also send as a Cookie header.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using MiniJSON;

using UnitySlippyMap;

namespace IXNOTOR
{
    /// <summary>
    /// Describes one call: the action name, the script it targets (set by WebController), the
    /// values to send, and the callback with its sender. The delegate is only invoked when sender
    /// is non-null, so a request made with a null sender gets no reply.
    /// </summary>
    public class WebRequest
    {
        private string _webService;
        private string _actionName;
        public Hashtable files;
        public Hashtable binarydata;
        public Hashtable parameters;
        public WebRequestDelegate delegateFunction;
        public object sender;

        /// <summary>
        /// Only this constructor creates the three tables. An instance made with the parameterless
        /// constructor has null tables until they are assigned, so the add methods cannot be used
        /// on it before then.
        /// </summary>
        public WebRequest(string _action, object _sender)
        {
            actionName = _action;
            sender = _sender;
            parameters = new Hashtable();
            files = new Hashtable();
			binarydata = new Hashtable();
        }
        public WebRequest()
        {
        }

        public string webService
        {
            get { return _webService; }
            set { _webService = value; }
        }

        public string actionName
        {
            get { return _actionName; }
            set { _actionName = value; }
        }

        /// <summary>
        /// Hashtable.Add throws if the name is already present, so each parameter name can be added
        /// only once per request.
        /// </summary>
        public void addParameter(string _name, string _value)
        {
            this.parameters.Add(_name, _value);
        }
        public void addParameter(string _name, int _value)
        {
            this.parameters.Add(_name, _value);
        }
        /// <summary>
        /// Booleans are sent as 1 or 0; for example, true becomes the field value 1.
        /// </summary>
        public void addParameter(string _name, bool _value)
        {
            this.parameters.Add(_name, (_value) ? 1 : 0);
        }
        public void addParameter(string _name, float _value)
        {
            this.parameters.Add(_name, _value);
        }
        public void addParameter(string _name, double _value)
        {
            this.parameters.Add(_name, _value);
        }
        /// <summary>
        /// Each element becomes its own indexed entry: the name tags with {"a","b"} adds tags[0]=a
        /// and tags[1]=b. An empty array adds nothing.
        /// </summary>
        public void addParameter(string _name, string[] _value)
        {
            int i = 0;
            foreach (string tags in _value)
            {
                this.parameters.Add(_name + "[" + i++ + "]", tags);
            }
        }

        /// <summary>
        /// SendRequest sends a request as an upload only when it holds exactly one file or one byte
        /// array. The value is a local path that UploadFileRequest reads later.
        /// </summary>
        public void addFile(string _fieldname, string _filename)
        {
            this.files.Add(_fieldname, _filename);
        }

		/// <summary>
		/// The bytes are uploaded under the fixed file name image.png.
		/// </summary>
		public void addBinaryData(string _fieldname, byte[] _bytes)
		{
			this.binarydata.Add(_fieldname, _bytes);  
		}
    }

    /// <summary>
    /// Singleton component that owns the service table, the session cookie, and the online, offline
    /// and cache-creation flags. It runs every request as a coroutine on its own GameObject.
    /// </summary>
    public class WebController : MonoBehaviour
    {
        private static System.Object _lock = new System.Object();

        private bool isInternetAccess = true;
        /// <summary>
        /// True only when the last connectivity check did not fail and offline mode is off.
        /// WaitForRequest uses it to choose between the network and the cache.
        /// </summary>
        public bool IsInternetAccess { get { return isInternetAccess && !offlineMode; } }

        private bool offlineMode = false;
        public bool OfflineMode
        {
            get { return offlineMode; }
            // Offline mode and cache creation exclude each other: turning one on turns the other
            // off.
            set
            {
                offlineMode = value;
                if (offlineMode)
                    createCacheMode = false;
            }
        }

        private bool createCacheMode = false;
        public bool CreateCacheMode
        {
            // Cache creation also reads as off whenever IsInternetAccess is false, so nothing is
            // written to the cache while offline.
            get { return IsInternetAccess && createCacheMode; }
            set
            {
                createCacheMode = value;
                if (createCacheMode)
                    offlineMode = false;
            }
        }

        /// <summary>
        /// Reply handed to callbacks in place of the server text whenever a request fails.
        /// </summary>
        public const string strNok = "{\"error\": \"nok\"}";

        /// <summary>
        /// Holds a single entry under the key Cookie. WaitForRequest passes this same dictionary as
        /// the request headers.
        /// </summary>
        private Dictionary<string, string> session_ident = new Dictionary<string, string>();

        private string baseUrl;
        public string BaseUrl {
            get { return baseUrl; }
        }

        public enum Services
        {
            login, profile, geosound, carouselpicture, soundcourse, contact, favorites, history, geosearch, notification, channel, cgu, dictionary, soundlibrary, userparameters, application, location
        };

        /// <summary>
        /// Static map from each service to its script name under /interface/, filled by Init.
        /// </summary>
        private static Dictionary<Services, string> WebServices = new Dictionary<Services, string>();

        private static volatile WebController _instance;
        public static WebController Instance
        {
            get
            {
                // Reuses a WebController already in the scene if one exists; Init runs only on a
                // GameObject created here.
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        _instance = FindObjectOfType(typeof(WebController)) as WebController;

                        if (_instance == null)
                        {
                            GameObject go = new GameObject("[WebController]");
                            _instance = go.AddComponent<WebController>();

                            _instance.Init();
                        }
                    }
                }

                return _instance;
            }
        }

        private WebController()
        { }

        /// <summary>
        /// Clears the static reference so the next Instance access finds or creates a controller
        /// again.
        /// </summary>
        void OnDestroy()
        {
            _instance = null;
        }

        private void OnApplicationQuit()
        {
            DestroyImmediate(this.gameObject);
        }

        private void Init()
        {
            // Every URL built below starts with this base address, read from the settings.
            baseUrl = SettingsManager.GetValue(Settings.WEBSERVICE_BASEURL);

            WebServices[Services.login] = "login.php";
            WebServices[Services.profile] = "userprofile.php";
            WebServices[Services.geosound] = "geosound.php";
            WebServices[Services.carouselpicture] = "geosoundpicture.php";
            WebServices[Services.soundcourse] = "soundcourse.php";
            WebServices[Services.contact] = "usercontact.php";
            WebServices[Services.favorites] = "userfavorites.php";
            WebServices[Services.history] = "userhistory.php";
            WebServices[Services.geosearch] = "geosearch.php";
            WebServices[Services.notification] = "notification.php";
            WebServices[Services.channel] = "channel.php";
            WebServices[Services.cgu] = "cgu.php";
            WebServices[Services.dictionary] = "dictionary.php";
            WebServices[Services.soundlibrary] = "soundlibrary.php";
            WebServices[Services.userparameters] = "userparameters.php";
            WebServices[Services.application] = "application.php";
            WebServices[Services.location] = "location.php";
        }

        /// <summary>
        /// Sets the target script from the service table, then sends through the general
        /// SendRequest. Each named wrapper below does only this for one service.
        /// </summary>
        public void SendRequest(Services service, WebRequest webRequest)
        {
            webRequest.webService = WebServices[service];
            SendRequest(webRequest);
        }

        public void userparametersRequest(WebRequest webRequest)
        {
            SendRequest(Services.userparameters, webRequest);
        }
        public void soundlibraryRequest(WebRequest webRequest)
        {
            SendRequest(Services.soundlibrary, webRequest);
        }
        public void dictionaryRequest(WebRequest webRequest)
        {
            SendRequest(Services.dictionary, webRequest);
        }
        public void loginRequest(WebRequest webRequest)
        {
            SendRequest(Services.login, webRequest);
        }
        public void profileRequest(WebRequest webRequest)
        {
            SendRequest(Services.profile, webRequest);
        }
        public void geosoundRequest(WebRequest webRequest)
        {
            SendRequest(Services.geosound, webRequest);
        }
        public void carouselpictureRequest(WebRequest webRequest)
        {
            SendRequest(Services.carouselpicture, webRequest);
        }
        public void soundcourseRequest(WebRequest webRequest)
        {
            SendRequest(Services.soundcourse, webRequest);
        }
        public void contactRequest(WebRequest webRequest)
        {
            SendRequest(Services.contact, webRequest);
        }
        public void favoritesRequest(WebRequest webRequest)
        {
            SendRequest(Services.favorites, webRequest);
        }
        public void historyRequest(WebRequest webRequest)
        {
            SendRequest(Services.history, webRequest);
        }
        public void notificationRequest(WebRequest webRequest)
        {
            SendRequest(Services.notification, webRequest);
        }
        public void channelRequest(WebRequest webRequest)
        {
            SendRequest(Services.channel, webRequest);
        }
        public void cguRequest(WebRequest webRequest)
        {
            SendRequest(Services.cgu, webRequest);
        }
        public void applicationRequest(WebRequest webRequest)
        {
            SendRequest(Services.application, webRequest);
        }
        public void locationRequest(WebRequest webRequest)
        {
            SendRequest(Services.location, webRequest);
        }
        /// <summary>
        /// Builds a GET address for a picture. For example, doi abc at 64 by 48 gives the base
        /// address followed by
        /// /interface/geosound.php?_action=getGeoSoundPicture&amp;geosounddoi=abc&amp;width=64&amp;height=48.
        /// </summary>
        public static string GetGeoSoundPictureURL(string doi, int width, int height)
        {
            return WebController.Instance.BaseUrl + "/interface/" + WebServices[Services.geosound] + "?_action=getGeoSoundPicture&geosounddoi=" + doi + "&width=" + width + "&height=" + height;
        }
        /// <summary>
        /// Follows the same pattern but uses the carousel picture script and a picturedoi
        /// parameter. The remaining builders differ only in script, action and id field.
        /// </summary>
        public static string GetCarouselPictureURL(string doi, int width, int height)
        {
            return WebController.Instance.BaseUrl + "/interface/" + WebServices[Services.carouselpicture] + "?_action=getGeoSoundPicture&picturedoi=" + doi + "&width=" + width + "&height=" + height;
        }
        public static string GetChannelPictureURL(string doi, int width, int height)
        {
            return WebController.Instance.BaseUrl + "/interface/" + WebServices[Services.channel] + "?_action=getChannelPicture&channeldoi=" + doi + "&width=" + width + "&height=" + height;
        }
        public static string GetApplicationIconMenuURL(string doi, int width, int height)
        {
            return WebController.Instance.BaseUrl + "/interface/" + WebServices[Services.application] + "?_action=getApplicationIconMenu&application_doi=" + doi + "&width=" + width + "&height=" + height;
        }
        public static string GetApplicationIconURL(string doi, int width, int height)
        {
            return WebController.Instance.BaseUrl + "/interface/" + WebServices[Services.application] + "?_action=getApplicationIcon&application_doi=" + doi + "&width=" + width + "&height=" + height;
        }
        public static string GetApplicationIconBackgroundURL(string doi, int width, int height)
        {
            return WebController.Instance.BaseUrl + "/interface/" + WebServices[Services.application] + "?_action=getApplicationIconBackground&application_doi=" + doi + "&width=" + width + "&height=" + height;
        }

        /// <summary>
        /// Keeps the key but sets its value to null, which SessionCookieIsSet treats as no cookie.
        /// </summary>
        public void ClearSessionCookie()
        {
            session_ident["Cookie"] = null;
        }
        public void SetSessionCookie(string s)
        {
            session_ident["Cookie"] = s;
        }
        public Dictionary<string, string> SessionCookie
        {
            get { return session_ident; }
        }
        /// <summary>
        /// Returns the stored cookie string, or an empty string when the key was never added.
        /// </summary>
        public string GetSessionCookie()
        {
            if (session_ident.ContainsKey("Cookie"))
                return session_ident["Cookie"];
            return string.Empty;
        }

        public bool SessionCookieIsSet
        {
            get
            {
                if (!session_ident.ContainsKey("Cookie") || session_ident["Cookie"] == null)
                    return false;
                return true;
            }
        }

        // The action's address without the session cookie.
        string ActionUrl(WebRequest webRequest)
        {
            return baseUrl + "/interface/" + webRequest.webService + "?_action=" + webRequest.actionName;
        }

        /// <summary>
        /// The action is sent twice: in the query string and as the form field _action. The stored
        /// cookie string is appended as is as a query item. A request with exactly one file or one
        /// byte array becomes an upload, and its parameters move into the escaped query string. Any
        /// other request puts its parameters into form fields and goes through WaitForRequest.
        /// </summary>
        public void SendRequest(WebRequest webRequest)
        {
            WWW www = null;
            
            WWWForm form = new WWWForm();
            ICollection keys = null;

            string request = ActionUrl(webRequest);

            form.AddField("_action", webRequest.actionName);

            if (GetSessionCookie() != string.Empty)
            {
                request += "&" + GetSessionCookie();
            }

            // Exactly one item is required. A request with two files falls through to the normal
            // form request, where the files are not sent.
            if ((webRequest.files != null && webRequest.files.Count == 1) || (webRequest.binarydata != null && webRequest.binarydata.Count == 1))
            {
                keys = webRequest.parameters.Keys;
                if (keys != null)
                {
                    foreach (string key in keys)
                    {
                        // Each value is converted to text and URL-escaped before it is appended as
                        // key=value.
                        request += "&" + key + "=" + WWW.EscapeURL(System.Convert.ToString(webRequest.parameters[key]));
                    }
                }

                // When both tables hold one item, the file is uploaded and the byte array is
                // ignored.
                if (webRequest.files.Count == 1)
                {
                    keys = webRequest.files.Keys;
                    foreach (string key in keys)
                    {
                        // The loop runs once: the only key's path is uploaded and the method
                        // returns, skipping the normal request below.
                        StartCoroutine(UploadFileRequest(webRequest, form, request, (string)webRequest.files[key]));
                        return;
                    }
                }
                else // binarydata
                {
                    keys = webRequest.binarydata.Keys;
                    foreach (string key in keys)
                    {
                        StartCoroutine(UploadBinaryFileRequest(webRequest, form, request, (byte[])webRequest.binarydata[key]));
                        return;
                    }
                }
            }
            else if (webRequest.parameters != null && webRequest.parameters.Count > 0)
            {
                keys = webRequest.parameters.Keys;
                if (keys != null)
                {
                    foreach (string key in keys)
                    {
                        // Form fields carry the parameters unescaped in the POST body, unlike in
                        // the upload branch.
                        form.AddField(key, System.Convert.ToString(webRequest.parameters[key]));
                    }
                }
            }

            // The null www only fills the parameter; WaitForRequest creates the actual request.
            StartCoroutine(WaitForRequest(www, webRequest, form, request));
        }

        /// <summary>
        /// Each cycle pings a fixed address, waits five seconds in 0.1 second steps, and then sets
        /// isInternetAccess from whether the ping finished in that time. It then pauses two more
        /// seconds, so the flag is refreshed about every seven seconds.
        /// </summary>
        IEnumerator CheckForConnection()
        {
            while (true)
            {
                Ping png = new Ping("8.8.8.8");
                float startTime = Time.time;

                while (Time.time < startTime + 5f)
                {
                    yield return new WaitForSeconds(0.1f);
                }
                if (png.isDone)
                {
                    Debug.Log("Connected!");
                    isInternetAccess = true;
                }
                else
                {
                    Debug.Log("Not Connected!");
                    isInternetAccess = false;
                }

                yield return new WaitForSeconds(2f);
            }
        }

        /// <summary>
        /// Upload progress between 0 and 1, written every frame by both upload coroutines. With two
        /// uploads at once it shows whichever wrote last.
        /// </summary>
        public float wwwProgress = 0f;

        IEnumerator UploadFileRequest(WebRequest webRequest, WWWForm form, string url, string localFileName)
        {
            WWW www = null;
            // Assuming local file:
            // filename = "file:///C:/path/to/file.png"
            // The following lines formats the name properly.
            // 1, replace any backslash characters by slashes.
            // 2, escape URL.
            WWW localFile = new WWW("file:///" + System.Uri.EscapeUriString(localFileName.Replace('\\', '/')));

            // Waits until the local file has been read before building the form.
            yield return localFile;

            if (localFile.error == null)
            {
                form.AddField("file", "file");
                // The field file is added first as text and then as binary data under the same
                // name, with the given path as the uploaded file name.
                form.AddBinaryData("file", localFile.bytes, localFileName);

                www = new WWW(url, form.data, form.headers);

                // Polls each frame so that wwwProgress follows the upload until it completes.
                while (!www.isDone)
                {
                    wwwProgress = www.uploadProgress;
                    yield return null;
                }

                yield return www;

                if (webRequest.sender != null)
                {
                    webRequest.delegateFunction(webRequest, (!string.IsNullOrEmpty(www.error) ? strNok : www.text));
                }
            }
            else
            {
                // A file that cannot be read is reported and answered with strNok without
                // contacting the server.
                CError.Instance.PushError(localFile.error, webRequest.actionName);

                if (webRequest.sender != null)
                {
                    webRequest.delegateFunction(webRequest, WebController.strNok);
                }
            }
        }

        IEnumerator UploadBinaryFileRequest(WebRequest webRequest, WWWForm form, string url, byte[] binarydata)
        {
            WWW www = null;
            form.AddField("file", "file");
            form.AddBinaryData("file", binarydata, "image.png");

            www = new WWW(url, form.data, form.headers);

            while (!www.isDone)
            {
                wwwProgress = www.uploadProgress;
                yield return null;
            }

            yield return www;

            if (webRequest.sender != null)
            {
                webRequest.delegateFunction(webRequest, (!string.IsNullOrEmpty(www.error) ? strNok : www.text));
            }
        }

        /// <summary>
        /// Keeps the PHP session id from a Set-Cookie header. For PHPSESSID=abc123; path=/ the
        /// header splits on semicolons into PHPSESSID=abc123 and path=/. The second part is under
        /// ten characters and is skipped; the first contains phpsessid, ignoring case, and is
        /// stored trimmed. Within one semicolon part, only the first comma piece naming the session
        /// is stored, and a later part overwrites an earlier one.
        /// </summary>
        void updateCookies(WWW www)
        {
            if (www.responseHeaders.ContainsKey("SET-COOKIE"))
            {
                    char[] charSeparators = new char[] { ';'};
                    string[] cookieParts = www.responseHeaders["SET-COOKIE"].Split(charSeparators);
                    foreach (string cookiePart in cookieParts)
                    {
                        if (string.IsNullOrEmpty(cookiePart) || cookiePart.Length < 10)
                            continue;
                        charSeparators = new char[] { ',' };
                        string[] result = cookiePart.Split(charSeparators);
                        int cpt = 0;
                        int desired = 1;
                        foreach (string r in result)
                        {
                            if (r.ToLower().Contains("phpsessid"))
                            {
                                cpt++;
                                if (cpt == desired)
                                    SetSessionCookie(r.Trim());
                            }
                        }
                    }
             }
        }

        /// <summary>
        /// Sends or replays a request. The cache file name is the MD5 of the URL without the session
        /// cookie followed by the parameters joined without separators, so the same call gives the
        /// same key in any session.
        /// </summary>
        IEnumerator WaitForRequest(WWW www, WebRequest webRequest, WWWForm form, string url)
        {
            // Example of the key text: with ActionUrl ending in ?_action=get and parameters id=5
            // and lang=fr, the text ends in ?_action=getid=5lang=fr, in whatever order the
            // Hashtable enumerates its keys.
            string strRequest = ActionUrl(webRequest);
            if (webRequest.parameters != null && webRequest.parameters.Count > 0)
            {
                ICollection keys = webRequest.parameters.Keys;
                if (keys != null)
                {
                    foreach (string key in keys)
                    {
                        strRequest += key + "=" + System.Convert.ToString(webRequest.parameters[key]);
                    }
                }
            }

            string fileName = UnitySlippyMap.MD5.GetMD5HashFromString(strRequest) + ".txt";
            CFileCacheManager fileCache = CFileCacheManager.Instance;
            bool isCached = fileCache.IsFileCached(fileName);

            // With no cached copy and no connection, the request ends here with an error and
            // strNok.
            if (!isCached && !IsInternetAccess) {
                CError.Instance.PushError(CError.Instance.getErrorMessage(ErrorID.ERROR_Internet), webRequest.actionName);
                if (webRequest.sender != null) {
                    webRequest.delegateFunction(webRequest, strNok);
                }
                yield break;
            }

            // Login always goes to the server, with the form but without the cookie headers, even
            // when a cached copy exists and the connection is marked down.
            if (webRequest.actionName == "login")
            {
                www = new WWW(url, form.data);
            }
            else if (isCached && !IsInternetAccess)
            {
                // When the connection is down and a cached copy exists, the reply is read from the
                // cache file instead of the server.
                string localUrl = fileCache.GetWWWFileCachePath(fileName);
                www = new WWW(localUrl);
            }
            else
            {
                // Marking the reply as not cached lets the cache-creation step below write this
                // fresh reply even when a file already exists.
                isCached = false;
                www = new WWW(url, form.data, SessionCookie);
            }
            
            yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
				if (webRequest.actionName == "login")
				{
					Dictionary<string, object> dict = Json.Deserialize(www.text) as Dictionary<string, object>;
					// The session is replaced only when the login reply's error field is ok. The
					// old cookie is cleared first, so a reply without a session header leaves no
					// cookie set.
					if ((string)dict["error"] == "ok")
					{
						ClearSessionCookie();
                        updateCookies(www);
                     }
				}
            }
            else
            {
                // A host resolution failure is shown to the user as a connection error; other
                // errors are only pushed to CError.
                if (www.error.Contains("resolve host"))
                {
                    IxnoTor.Instance.GetComponent<CGuiError>().DisplayError(ErrorID.ERROR_Internet);
                }
                else
                {
                    CError.Instance.PushError(www.error, webRequest.actionName);
                }
            }
			
            // The callback receives strNok on error, or otherwise the reply text, whether it came
            // from the network or the cache.
            if (webRequest.sender != null)
            {
                webRequest.delegateFunction(webRequest, (!string.IsNullOrEmpty(www.error) ? strNok : www.text));

                // A reply is written to the cache only after the callback and only for requests
                // with a sender. It must also come from the network without an error while cache
                // creation is on.
                if (CreateCacheMode && !isCached && string.IsNullOrEmpty(www.error))
                    fileCache.CreateCacheFile(fileName, www.text);
            }
        }
    }
}
