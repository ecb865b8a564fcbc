/*
 * A Unity singleton boots the app, builds the slippy map and turns touch and mouse input into map
 * panning, zooming, camera tilt and geosound marker actions. Awake initialises settings, screens
 * and input, and Start hands off to launchApplication. launchApplication creates the map and waits
 * for localized text. It then enables the GUI components, hooks ManageGui as the map's GUI
 * delegate and gives the map to the location component. LocationHasBeenChecked places the user
 * marker, sets applicationLaunched and starts a once-a-second poll of playing geosounds. Each
 * frame the map asks ManageGui whether the GUI took the input, then calls the static MapInputs;
 * the static pan and zoom fields carry state between frames and between these two handlers.
 */
namespace IXNOTOR
{
	using VRAudioKit;
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using UnitySlippyMap;
	using System;
	using System.IO;

	/// <summary>
	/// Only one instance is expected, since Awake overwrites the static Instance and the static
	/// input fields are shared by every caller of MapInputs.
	/// </summary>
	public class IxnoTor : MonoBehaviour
	{
		public HoaAudioLicense hoaAudioLicence;
		public HoaAudioHrtf[] hrtfModel;
		public Language currentLanguage;
		public int reloadTextRessource;
		public bool sendGPSData;
		public bool readGPSData;
		public bool layoutHeaderExtraInfo;
		public dfPanel MarkerRank;
		public Transform backGroundPlane;
		public GameObject LeftMenu;
		public GameObject AppliMenu;
		public dfButton toggleViewButton;
		public dfButton toggleLanguageButton;
		/// <summary>
		/// Assigned from Map.Instance in initMap and cleared on quit; launchApplication, the input
		/// handlers and Update all use it after initMap has run.
		/// </summary>
		private UnitySlippyMap.Map map;
		private bool isPerspectiveView;
		/// <summary>
		/// Time.time at which a tilt animation began; Update compares the elapsed time with
		/// animationDuration.
		/// </summary>
		private float animationStartTime;
		/// <summary>
		/// Deadline rather than a start time: set to Time.time + markerHoldDelay when a hold on a
		/// marker begins.
		/// </summary>
		private float markerHoldTime;
		private bool startHold;
		/// <summary>
		/// While true, ManageGui sends every touch event to doMovingMarkerMode instead of the tap
		/// and hold handling.
		/// </summary>
		private bool moveMarkerMode;
		private bool editMode;
		private bool selectApplicationMode;
		public bool SelectGeoSoundFromMapMode;
		public bool DisplaySoundCoursePathMode;
		public bool PlayListMode;
		private Marker currentMarker;
		/// <summary>
		/// Index 0 is always the OSM tile layer added in initMap, which setCurrentMapTileProvider
		/// casts directly; the MBTiles layer, when created, comes after it.
		/// </summary>
		private List<Layer> layers;
		private int currentLayerIndex;
		public bool applicationLaunched;
		public Camera UICamera;
		public Transform sphereCenterPrefab;
		public Transform sphereRadiusPrefab;
		public Transform spherePrefab;
		public Transform userPrefab;
		public float sphereCenterSize;
		public GameObject goLineRenderer;
		public GameObject goCylinderRenderer;
		public GameObject goCubeRenderer;
		public FileBrowser fileBrowser;
		/// <summary>
		/// Together with the next field, the position LocationHasBeenChecked jumps to when a shared
		/// channel is set.
		/// </summary>
		private double sharedGeoSoundLatitude;
		private double sharedGeoSoundLongitude;
		/// <summary>
		/// When true, ManageGui reports every input as taken by the GUI, so MapInputs receives it
		/// as intercepted.
		/// </summary>
		private bool mapInputsLocked;
		
		private const int NOT_INTERCEPTED_INPUT_LEVEL = 0;
		public static int PanelZOrder = 0;
		/// <summary>
		/// Stays at zero or above because the MapInputLevel setter clamps negative values.
		/// </summary>
		private static int mapInputLevel = 0;
		private static Vector3 lastEventPosition = Vector3.zero;
		/// <summary>
		/// Ground-plane point hit on the previous panning frame. Vector3.zero means no pan is under
		/// way, so the next frame only records a point and does not move the map.
		/// </summary>
		private static Vector3 lastHitPosition = Vector3.zero;
		/// <summary>
		/// Zoom measure from the previous frame; MapInputs zooms by the difference from it, so it
		/// is reset whenever a zoom gesture starts or ends.
		/// </summary>
		private static float lastZoomFactor = 0.0f;
		/// <summary>
		/// Both flags are recomputed at the start of every MapInputs call and only describe the
		/// current frame.
		/// </summary>
		private static bool panning = false;
		private static bool panningStopped = false;

		public string cguVersion = "1.0";
		public long maxCacheSize = 500000000;
		public string status = string.Empty;
		public string application_doi = string.Empty;
		/// <summary>
		/// Default HRTF choice; Start replaces it with the stored PlayerPrefs value, or stores this
		/// default if none exists.
		/// </summary>
		public int hrtfIndex = 1;

		private float perspectiveAngle = 45.0f;
		/// <summary>
		/// A non-zero destinationAngle means a tilt animation is pending. With both this and
		/// currentAngle at -45, the first launched Update rotates by -45 - -45 = 0 when more than
		/// animationDuration has passed, then resets both to zero.
		/// </summary>
		private float destinationAngle = -45.0f;
		private float currentAngle = -45.0f;
		private float animationDuration = 0.5f;

		/// <summary>
		/// While set, Update keeps sliding the map by swipeVelocity and damps it until both
		/// components drop below 0.1.
		/// </summary>
		private static bool flagSwipe = false;	
		private static Vector2 swipeVelocity = Vector2.zero;
		/// <summary>
		/// Default of 1.5 seconds, replaced by the MAP_MARKER_HOLDDELAY setting in
		/// launchApplication.
		/// </summary>
		private float markerHoldDelay = 1.5f;
		
		/// <summary>
		/// This field and sharedChannelDoi choose which branch LocationHasBeenChecked takes.
		/// </summary>
		private string sharedGeoSoundDoi = string.Empty;
		private string sharedChannelDoi = string.Empty;

		/// <summary>
		/// Last world point under the finger while dragging a marker; Vector3.zero means there is
		/// no drag target, and MoveMarker then does nothing.
		/// </summary>
		private Vector3 currentMarkerHitPosition = Vector3.zero;

		/// <summary>
		/// Screen position when a marker hold started; the hold only counts while later positions
		/// equal it exactly.
		/// </summary>
		private Vector3 lastScreenPosition = Vector3.zero;

		private string auto_login = string.Empty;
		private string auto_password = string.Empty;

		public static IxnoTor Instance { get; private set; }

		public bool SelectApplicationMode
		{
			set { this.selectApplicationMode = value; }
		}

		/// <summary>
		/// Reads as true while moving a marker or selecting an application, even after EditMode is
		/// set to false, because the setter only changes editMode.
		/// </summary>
		public bool EditMode
		{
			get
			{
				return this.moveMarkerMode || this.editMode || this.selectApplicationMode;
			}
			set
			{
				this.editMode = value;
			}
		}

		/// <summary>
		/// True in playlist mode or when the location component is not in manual mode; MapInputs
		/// then stops one-finger and mouse panning. It looks the "IxnoTor" object up by name on
		/// each read.
		/// </summary>
		private bool mapLocked
		{
			get
			{
				return this.PlayListMode || !GameObject.Find("IxnoTor").GetComponent<CLocation>().Manual;
			}
		}

		public bool MapInputsLocked
		{
			get { return mapInputsLocked; }
			set { mapInputsLocked = value; }
		}

		// The map intercepts inputs only when value is NOT_INTERCEPTED_INPUT_LEVEL (0)
		public static int MapInputLevel
		{
			get { return mapInputLevel; }
			// Negative levels clamp to zero, e.g. -1 becomes 0, which gives the map focus again.
			set
			{
				if (value >= 0)
				{
					mapInputLevel = value;
				}
				else
				{
					mapInputLevel = 0;
				}
			}
		}

		public static bool MapHasFocus
		{
			get { return (MapInputLevel == NOT_INTERCEPTED_INPUT_LEVEL); }
		}

		/// <summary>
		/// Any language other than en switches to en, and fr switches back to en. The button shows
		/// the upper-cased enum name, e.g. "FR", and the text resources reload for the new
		/// language.
		/// </summary>
		public void ToggleLanguage()
		{
			if (this.currentLanguage == Language.en)
			{
				this.currentLanguage = Language.fr;
			}
			else
			{
				this.currentLanguage = Language.en;
			}

			this.toggleLanguageButton.Text = this.currentLanguage.ToString().ToUpper();
			CTextResources.Instance.LoadLocal(this.currentLanguage);
		}

		/// <summary>
		/// Only sets the target angle and start time; Update performs the rotation. From flat view
		/// the target is +45 and the 2D icon is shown; from perspective it is -45, which tilts
		/// back.
		/// </summary>
		public void ToggleViewMode()
		{
			if (this.isPerspectiveView)
			{
				this.destinationAngle = -perspectiveAngle;
				this.toggleViewButton.Find<dfSprite>("Sprite2D3D").SpriteName = "icon-3d";
			}
			else
			{
				this.destinationAngle = perspectiveAngle;
				this.toggleViewButton.Find<dfSprite>("Sprite2D3D").SpriteName = "icon-2d";
			}

			this.animationStartTime = Time.time;
			this.isPerspectiveView = !this.isPerspectiveView;
		}

		/// <summary>
		/// SettingsManager.Init must run before the DOI setting is read here and before later code
		/// reads map settings.
		/// </summary>
		private void Awake()
		{
			Instance = this;
			Application.runInBackground = true;
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			QualitySettings.SetQualityLevel(3);

			SettingsManager.Init();
			CScreens.Init();
			CInputs.Init();
			application_doi = SettingsManager.GetValue(Settings.DOI);
		}

		/// <summary>
		/// Continues straight to the launch sequence; loadUserParameters is the variant that first
		/// loads the connected user's parameters and then calls continueLaunching.
		/// </summary>
		private void Start()
		{
			Globals.waiting = base.gameObject.GetComponent<CWaitingPanel>();
			Globals.waiting.enabled = true;

			UICamera = GameObject.FindWithTag("UICamera").GetComponent<Camera>();
			// Narrows the field of view on large screens: iPhone only needs a longest side over
			// 2000 px for 30 degrees, other platforms also need more than 320 dpi for 45 degrees,
			// and other screens keep the camera's own value.
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{				
				if (Math.Max(Screen.width, Screen.height) > 2000)
				{
					Camera.main.fieldOfView = 30.0f;
				}
			}
			else
			{
				if ((Math.Max(Screen.width, Screen.height) > 2000) && (Screen.dpi > 320.0f))
				{
					Camera.main.fieldOfView = 45.0f;
				}
			}

			dfInputManager manager = GameObject.Find("UI Root").GetComponent<dfInputManager>();
			manager.UseMouse = false;

			base.GetComponent<CGuiError>().enabled = true;

			// The logged-in flag is reset on every launch.
			PlayerPrefs.SetInt("UserLogged", 0);

			if (PlayerPrefs.HasKey("hrtfIndex"))
			{ 
				this.hrtfIndex = PlayerPrefs.GetInt("hrtfIndex");
			}
			else
			{
				PlayerPrefs.SetInt("hrtfIndex", this.hrtfIndex);
			}

			PlayerPrefs.Save();
			this.continueLaunching();
		}

		/// <summary>
		/// Runs only after localized text is ready, from launchApplication.
		/// </summary>
		private void initComponents()
		{
			base.GetComponent<CGuiConfirmation>().enabled = true;
			base.GetComponent<CGuiGeoSound>().enabled = true;
			base.GetComponent<CGuiUserAccount>().enabled = true;
			base.GetComponent<CGuiUserContact>().enabled = true;
			base.GetComponent<CGuiSoundCourse>().enabled = true;
			base.GetComponent<CGuiInformationMessage>().enabled = true;
			base.GetComponent<CGuiGeoSoundList>().enabled = true;
			base.GetComponent<CGuiUserHistoryList>().enabled = true;
			base.GetComponent<CGuiUserFavoritesList>().enabled = true;
			base.GetComponent<CGuiSoundCourseList>().enabled = true;
			base.GetComponent<CGuiUserContactList>().enabled = true;
			base.GetComponent<CGuiGeoSoundSelector>().enabled = true;
			base.GetComponent<CGuiUserContactSelector>().enabled = true;
			base.GetComponent<CGuiShareGeoSound>().enabled = true;
			base.GetComponent<CGuiSharedGeoSound>().enabled = true;
			base.GetComponent<CGuiChannelSelector>().enabled = true;
			base.GetComponent<CGuiSoundLibrary>().enabled = true;
			base.GetComponent<CGuiUserParameters>().enabled = true;
			base.GetComponent<CGps>().enabled = true;
		}

		/// <summary>
		/// Nothing before the end yields, so StartCoroutine runs this whole body at once and
		/// this.map is set before launchApplication continues. SetMapCache may still finish later
		/// on Android.
		/// </summary>
		public IEnumerator initMap()
		{
			UnitySlippyMap.Map.CurrentCamera = Camera.main;	
			this.map = Map.Instance;
			this.map.UseLocation = false;
			this.map.InputsEnabled = true;
			this.map.UpdateCenterWithLocation = false;
			// Registers the static MapInputs as the map's per-frame input handler.
			this.map.InputDelegate += MapInputs;
			this.map.CurrentZoom = SettingsManager.GetValueFloat(Settings.MAP_CURRENTZOOM);
			this.map.MaxZoom = SettingsManager.GetValueFloat(Settings.MAP_MAXZOOM);
			this.layers = new List<Layer>();
			OSMTileLayer osmLayer = this.map.CreateLayer<OSMTileLayer>("OSM");
			osmLayer.BaseURL = SettingsManager.GetValue(Settings.MAP_OSM_BASEURL);
			osmLayer.BaseToken = SettingsManager.GetValue(Settings.MAP_OSM_TOKEN);
			osmLayer.TileImageExtension = SettingsManager.GetValue(Settings.MAP_TILEIMAGEEXTENSION);
			this.layers.Add(osmLayer);
			StartCoroutine(this.SetMapCache());		
			yield break;
		}

		private void loadUserParameters()
		{
			if (CUser.Instance.IsConnected)
			{
				base.GetComponent<CGuiUserParameters>().LoadCurrentUserParameters(new UserParametersDelegate(this.continueLaunching));
			}
			else
			{
				this.continueLaunching();
			}
		}

		private void continueLaunching()
		{
			StartCoroutine(this.launchApplication());
		}

		/// <summary>
		/// Polls every 0.2 s until the local text resources are ready. The GUI delegate and the
		/// location component are set up last, after every component has been enabled and
		/// initialised.
		/// </summary>
		public IEnumerator launchApplication()
		{
			StartCoroutine(this.initMap());

			CTextResources.Instance.LoadLocal(this.currentLanguage);

			while (!CTextResources.IsLocalReady)
			{
				yield return new WaitForSeconds(0.2f);
			}

			this.initComponents();

			CGuiLeftMenu menu = LeftMenu.GetComponent<CGuiLeftMenu>();
			menu.InitMenu();

			if (CGuiWelcome.Instance != null)
			{
				CGuiWelcome.Instance.OpenPanel();
			}

			AppliMenu.gameObject.SetActive(false);
			// markerHoldTime is set to now so no stale deadline is left from before launch.
			this.markerHoldDelay = SettingsManager.GetValueFloat(Settings.MAP_MARKER_HOLDDELAY);
			this.markerHoldTime = Time.time;

			CGuiGeoSound guiGeosound = base.GetComponent<CGuiGeoSound>();
			guiGeosound.EndInit();

			CGuiChannelSelector guiChannel = base.GetComponent<CGuiChannelSelector>();
			guiChannel.EndInit();

			this.map.ShowGUIControls = true;
			this.map.GUIDelegate += ManageGui;

			//Activate location scripts
			CLocation locationScript = base.gameObject.GetComponent<CLocation>();
			locationScript.enabled = true;
			locationScript.InitWithMap(this.map);
		}

		/// <summary>
		/// The early return compares the incoming URL with the current one before any fallback, so
		/// a null or invalid URL still triggers a reload with the default. A URL without "http" is
		/// replaced by the default, and a null or empty token by the default token. Existing tiles
		/// are then cleared and the layer refreshed.
		/// </summary>
		public void setCurrentMapTileProvider(string baseUrl, string baseToken, string tileImageExtension = "@2x.png")
		{
			if (baseUrl == ((OSMTileLayer)this.layers[0]).BaseURL)
			{
				return;
			}

			// The null test comes first so Contains is never called on null.
			if ((baseUrl == null) || ((baseUrl.Contains("http") == false) && (baseUrl.Contains("https") == false)))
			{
				baseUrl = SettingsManager.GetValue(Settings.MAP_OSM_BASEURL);
			}

			if (baseToken == null || baseToken == string.Empty)
			{
				baseToken = SettingsManager.GetValue(Settings.MAP_OSM_TOKEN);
			}

			((OSMTileLayer)this.layers[0]).CleanUpAllTiles();
			((OSMTileLayer)this.layers[0]).BaseURL = baseUrl;
			((OSMTileLayer)this.layers[0]).BaseToken = baseToken;
			((OSMTileLayer)this.layers[0]).TileImageExtension = tileImageExtension;
			((OSMTileLayer)this.layers[0]).UpdateContent();
		}

		// This function is called when the first location is available before app is started
		public void LocationHasBeenChecked()
		{
			// The prefab instance is cloned and the clone is handed to the map, then the first
			// instance is destroyed. After SetLocationMarker, the clone's parent holds the
			// LocationMarker whose OrientationMarker becomes the clone.
			Transform instantiatedUserMarker = Instantiate(this.userPrefab);
			var proto = instantiatedUserMarker.gameObject;
			var go = Instantiate(proto);
			this.map.SetLocationMarker<LocationMarker>(go);

			go.transform.parent.GetComponent<LocationMarker>().OrientationMarker = go.transform;
			DestroyImmediate(proto);

			base.gameObject.GetComponent<CLocation>().RefreshLocationMarkerCoordinate(); 

			// Both identifiers set: jump, select the channel and open the geosound panel. Only a
			// channel: jump and select it. No channel, whatever the geosound identifier: go to the
			// highlighted channel.
			if (this.sharedGeoSoundDoi != string.Empty && this.sharedChannelDoi != string.Empty)
			{
				base.GetComponent<CLocation>().JumpToPosition(this.sharedGeoSoundLongitude, this.sharedGeoSoundLatitude);
				base.GetComponent<CGuiChannelSelector>().SetCurrentChanel(sharedChannelDoi);
				CGuiFlatGeoSound.Instance.OpenGeoSoundPanel(sharedGeoSoundDoi);
			}
			else if (this.sharedGeoSoundDoi == string.Empty && this.sharedChannelDoi != string.Empty)
			{
				base.GetComponent<CLocation>().JumpToPosition(this.sharedGeoSoundLongitude, this.sharedGeoSoundLatitude);
				base.GetComponent<CGuiChannelSelector>().SetCurrentChanel(sharedChannelDoi);
			}
			else
			{
				base.GetComponent<CGuiChannelSelector>().GoToHighlightChannel();
			}

			// From here Update animates and ManageGui handles input; before this point ManageGui
			// reports every input as taken by the GUI.
			this.applicationLaunched = true;

			base.InvokeRepeating("updatePlayingGeoSound", 1.0f, 1.0f);
		}

		/// <summary>
		/// Counts markers whose PlayingSoundVolume is non-zero and returns the first such key in
		/// dictionary enumeration order, or an empty string if none. E.g. volumes a:0, b:0.5, c:1
		/// give a count of 2 and "b" when enumerated in that order.
		/// </summary>
		private string searchPlayingGeoSound(ref int nbGeoSound)
		{
			nbGeoSound = 0;
			bool firstfound = false;
			string first = string.Empty;
			foreach (string doi in this.map.GeoMarkers.Keys)
			{
				if (this.map.GeoMarkers[doi].PlayingSoundVolume != 0)
				{
					nbGeoSound++;
					if (!firstfound)
					{
						first = doi;
						firstfound = true;
					}
				}
			}

			return first;
		}

		/// <summary>
		/// Kept so a running path coroutine is stopped before a new one starts.
		/// </summary>
		private IEnumerator coDisplaySoundCoursePath;

		/// <summary>
		/// Runs once a second. The geosound already shown stays selected while its marker is still
		/// audible; otherwise the first audible marker replaces it, or the selection is cleared.
		/// The count always reflects this pass.
		/// </summary>
		private void updatePlayingGeoSound()
		{
			if (CChannel.Instance.isSoundCourse)
			{
				if (!CDisplaySoundCourseMarker.SoundCourseDisplayed)
				{
					if (coDisplaySoundCoursePath != null) StopCoroutine(coDisplaySoundCoursePath);
					coDisplaySoundCoursePath = CDisplaySoundCourseMarker.DisplaySoundCoursePath(UnitySlippyMap.Map.Instance.Markers.Count);
					StartCoroutine(coDisplaySoundCoursePath);
				}
			}

			// display the right playing geosound
			string geoSoundInfoDoi = CGeoSound.Instance.CurrentPlayingGeosound.doi;
			int nbGeoSound = 0;

			string doi = searchPlayingGeoSound(ref nbGeoSound);
			if (geoSoundInfoDoi != string.Empty && this.map.GeoMarkers.ContainsKey(geoSoundInfoDoi) && this.map.GeoMarkers[geoSoundInfoDoi].PlayingSoundVolume != 0)
			{
				// currently displayed in infomarker, nothing to do
			}
			else if (doi != string.Empty)
			{
				// we select the first found in the map
				CGeoSound.Instance.SetCurrentPlayingGeoSound(this.map.GeoMarkers[doi].DataMonoGeoSound, this.map.GeoMarkers[doi]);
			}
			else
			{
				CGeoSound.Instance.ClearCurrentPlayingGeoSound();
			}

			// update the info panel displayed
			CGeoSound.Instance.CountPlayingGeoSound = nbGeoSound;
		}

		/// <summary>
		/// The MBTiles file path depends on the platform. On Android the file is read from
		/// streaming assets and copied once into temporaryCachePath, and later launches reuse that
		/// copy. A failed read adds no layer, and a created layer starts inactive.
		/// </summary>
		public IEnumerator SetMapCache()
		{
			bool error = false;

			// Create a new MBTilesLayer
			string mbTilesDir = "MBTiles/";
			string filename = "IxnoTor.mbtiles";
			string filepath = null;
			if(Application.platform ==  RuntimePlatform.IPhonePlayer)
			{
				filepath = Application.streamingAssetsPath + "/" + mbTilesDir + filename;
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				// For Android, you can't access to streamingAssetsPath, you first need to get a copy of the file and store it in a local repository you can access
				string newfilepath = Application.temporaryCachePath + "/" + filename;  
				if (!File.Exists(newfilepath))  
				{  
					filepath = Application.streamingAssetsPath + "/" + mbTilesDir + filename;  
					WWW loader = new WWW(filepath);  
					yield return loader;  
					if (loader.error != null)  
					{  
						error = true;
					}  
					else  
					{  
						File.WriteAllBytes(newfilepath, loader.bytes);  
					}  
				}  
				// The cache path is assigned even after a read error, but the error flag then
				// stops the layer from being created.
				filepath = newfilepath;  
			}  
			else
			{
				filepath = Application.streamingAssetsPath + "/" + mbTilesDir + filename;
			}
			
			if (!error)
			{
				MBTilesLayer mbTilesLayer = this.map.CreateLayer<MBTilesLayer>("MBTiles");
				mbTilesLayer.Filepath = filepath;
				mbTilesLayer.gameObject.SetActive(false);
				this.layers.Add(mbTilesLayer);
			}
		}

		/// <summary>
		/// CenterWGS84 is passed as longitude then latitude, the same order LocationHasBeenChecked
		/// uses for JumpToPosition.
		/// </summary>
		public void BringToLoc()
		{
			double[] center = Map.Instance.CenterWGS84;
			base.gameObject.GetComponent<CLocation>().JumpToPosition(center[0], center[1]);
		}

		/// <summary>
		/// Always returns false, so when doMovingMarkerMode passes the result on, a touch that ends
		/// the move is not reported as taken by the GUI.
		/// </summary>
		public bool StopMovingMarkerMode()
		{
			if (this.moveMarkerMode)
			{
				CGuiGeoSoundMarker.Instance.UnlinkMarker();
				this.startHold = false;

				CGuiGeoSound guiGeoSound = base.GetComponent<CGuiGeoSound>();
				guiGeoSound.SetMarkerMovingMode(false);
				guiGeoSound.UpdateGeoSoundCoordinates();

				this.currentMarkerHitPosition = Vector3.zero;
				this.currentMarker = null;
				this.moveMarkerMode = false;
			}

			return false;
		}

		/// <summary>
		/// Only the owner of the current geosound gets a drag target; for others the zero hit
		/// position makes later MoveMarker calls do nothing.
		/// </summary>
		public void StartMovingMarkerMode(RaycastHit hitInfo)
		{
			CDataGeoSound currentGeoSound = base.GetComponent<CGuiGeoSound>().CurrentGeoSound;
			if (CUserRights.IsOwner(ref currentGeoSound) == true)
			{
				this.currentMarkerHitPosition = new Vector3(hitInfo.point.x, hitInfo.point.y, hitInfo.point.z);
				this.currentMarker = base.GetComponent<CGuiGeoSound>().CurrentMarker;
				CGuiGeoSoundMarker.Instance.LinkMarker(this.currentMarker);
			}
			else
			{
				this.currentMarkerHitPosition = Vector3.zero;
				this.currentMarker = null;
			}
		}

		/// <summary>
		/// Either scrolls the map when the finger is near a screen edge, shifting the marker with
		/// it, or drags the marker by the change in its ground hit point. The sound course path is
		/// redrawn after each change.
		/// </summary>
		public void MoveMarker(Vector3 screenPosition, CInputs.TouchEvent e)
		{
			RaycastHit hitInfo;

			if (this.currentMarkerHitPosition == Vector3.zero)
			{
				return;
			}

			// slide the map when the marker is dragged close to a screen border
			double leftLimit = Screen.width * 0.1f;
			double rightLimit = Screen.width - leftLimit;
			double bottomLimit = Screen.height * 0.1f;
			double topLimit = Screen.height - bottomLimit;
			double slideX = 0.0;
			double slideY = 0.0;

			if (screenPosition.x < leftLimit)
			{
				slideX = screenPosition.x - leftLimit;
			}
			if (screenPosition.x > rightLimit)
			{
				slideX = screenPosition.x - rightLimit;
			}
			if (screenPosition.y < bottomLimit)
			{
				slideY = screenPosition.y - bottomLimit;
			}
			if (screenPosition.y > topLimit)
			{
				slideY = screenPosition.y - topLimit;
			}

			if (slideX != 0.0 || slideY != 0.0)
			{
				base.GetComponent<CLocation>().MapSlider(slideX, slideY);

				// Moves the marker in degrees, scaled down by zoom. E.g. slideX=50 at zoom 15 adds
				// 50*0.00001/15 ≈ 0.0000333 to the longitude.
				double newLongitude = this.currentMarker.CoordinatesWGS84[0] + slideX * 0.00001f / this.map.CurrentZoom;
				double newLatitude = this.currentMarker.CoordinatesWGS84[1] + slideY * 0.00001f / this.map.CurrentZoom;
				this.currentMarker.CoordinatesWGS84 = new double[] { newLongitude, newLatitude };

				CDataMonoGeoSound markerData = this.currentMarker.GetComponent<CDataMonoGeoSound>();
				markerData.longitude = this.currentMarker.CoordinatesWGS84[0];
				markerData.latitude = this.currentMarker.CoordinatesWGS84[1];
				markerData.DirtyCoordinates = true;

				// In map-selection mode the path comes from the sound course being edited;
				// otherwise it comes from the course list's markers.
				if (SelectGeoSoundFromMapMode == true)
				{
					CGuiSoundCourse guiSoundCourse = base.GetComponent<CGuiSoundCourse>();
					base.GetComponent<CGuiGeoSound>().DisplaySoundCoursePath(guiSoundCourse.GeoMarkers);
				}
				else
				{
					CGuiSoundCourseList guiSoundCourseList = base.GetComponent<CGuiSoundCourseList>();
					base.GetComponent<CGuiGeoSound>().DisplaySoundCoursePath(guiSoundCourseList.GeoMarkers);
				}
			}
			else
			{
				// The world delta is divided by RoundedScaleMultiplier to get an EPSG900913
				// offset, x for easting and z for northing. Storing the new hit point makes each
				// frame's delta incremental.
				Ray ray = Map.CurrentCamera.ScreenPointToRay(screenPosition);
				if (Physics.Raycast(ray, out hitInfo))
				{
					Vector3 delta = hitInfo.point - this.currentMarkerHitPosition;
					if (delta != Vector3.zero)
					{
						double[] converted = new double[] { delta.x / this.map.RoundedScaleMultiplier, delta.z / this.map.RoundedScaleMultiplier };
						double[] markerPosition = new double[] { this.currentMarker.CoordinatesEPSG900913[0], this.currentMarker.CoordinatesEPSG900913[1] };
						markerPosition[0] += converted[0];
						markerPosition[1] += converted[1];
						this.currentMarker.CoordinatesEPSG900913 = markerPosition;

						CDataMonoGeoSound markerData = this.currentMarker.GetComponent<CDataMonoGeoSound>();
						markerData.longitude = this.currentMarker.CoordinatesWGS84[0];
						markerData.latitude = this.currentMarker.CoordinatesWGS84[1];
						markerData.DirtyCoordinates = true;

						this.currentMarkerHitPosition = hitInfo.point;

						if (SelectGeoSoundFromMapMode == true)
						{
							CGuiSoundCourse guiSoundCourse = base.GetComponent<CGuiSoundCourse>();
							base.GetComponent<CGuiGeoSound>().DisplaySoundCoursePath(guiSoundCourse.GeoMarkers);
						}
						else
						{
							CGuiSoundCourseList guiSoundCourseList = base.GetComponent<CGuiSoundCourseList>();
							base.GetComponent<CGuiGeoSound>().DisplaySoundCoursePath(guiSoundCourseList.GeoMarkers);
						}
					}
				}
			}
		}

		/// <summary>
		/// DOWN on a marker restarts the drag on it; DOWN anywhere else leaves move mode and
		/// returns false. HOLD drags, and every other state returns true.
		/// </summary>
		private bool doMovingMarkerMode(Vector3 screenPosition, CInputs.TouchEvent e)
		{
			RaycastHit hitInfo;

			if (e.state == CInputs.TouchState.DOWN)
			{
				if (Instance.gameObject.GetComponent<CGuiGeoSound>().SearchClickTouchMarker(screenPosition, out hitInfo))
				{
					StartMovingMarkerMode(hitInfo);
				}
				else
				{
					return StopMovingMarkerMode();
				}
			}
			else if (e.state == CInputs.TouchState.HOLD)
			{
				MoveMarker(screenPosition, e);
			}

			return true;
		}


		// Directly return true if we clicked on a GUI
		bool ManageGui(Map map)
		{
			var screenPosition = Vector3.zero;

			// Returning true tells the map the GUI took the input. Before launch every input is
			// taken this way.
			if (this.applicationLaunched == true)
			{
				// While a pan is in progress (a previous hit point exists) marker handling is
				// skipped, so a drag does not become a marker tap.
				if ((lastHitPosition != Vector3.zero))
				{
					return false;
				}

				if (Instance.MapInputsLocked)
				{
					return true;
				}

				if (MapInputLevel > NOT_INTERCEPTED_INPUT_LEVEL)
				{
					return true;
				}

				// The first touch on mobile or the mouse on desktop is checked against the UI; a
				// zero position skips that check.
				if (Application.platform == RuntimePlatform.IPhonePlayer ||
					Application.platform == RuntimePlatform.Android)
				{
					if (Input.multiTouchEnabled && Input.touchCount > 0)
					{
						foreach (Touch touch in Input.touches)
						{
							screenPosition = touch.position;
							break;
						}
					}
				}
				else
				{
					screenPosition = Input.mousePosition;
				}

				// return true and do nothing if the mouse is over a UI
				if (screenPosition != Vector3.zero)
				{
					var control = dfInputManager.ControlUnderMouse;
					if (control != null)
					{
						return true;
					}
				}

				RaycastHit hitInfo;
				foreach (CInputs.TouchEvent touch in CInputs.GetTouchEvents())
				{
					screenPosition = new Vector3(touch.position.x, touch.position.y);

					if (moveMarkerMode)
					{
						return doMovingMarkerMode(screenPosition, touch);
					}
					else
					{ 
						if ((touch.state == CInputs.TouchState.DOWN) || (touch.state == CInputs.TouchState.HOLD))
						{
							if (base.GetComponent<CGuiGeoSound>().SearchClickTouchMarker(screenPosition, out hitInfo))
							{
								// detect holded touch on marker
								if (touch.state == CInputs.TouchState.HOLD && !startHold)
								{
									startHold = true;
									markerHoldTime = Time.time + markerHoldDelay;
									lastScreenPosition = screenPosition;
								}
								
								if (touch.state == CInputs.TouchState.DOWN && startHold == true)
								{
									startHold = false;
								}

								if (startHold == true && Time.time > markerHoldTime && CUser.Instance.IsConnected == true)
								{
									if (lastScreenPosition == screenPosition)
									{
										// start marker edition
										CDataGeoSound currentGeoSound = GetComponent<CGuiGeoSound>().CurrentGeoSound;
										if (CUserRights.IsOwner(ref currentGeoSound) == true)
										{
											moveMarkerMode = true;
											GetComponent<CGuiGeoSound>().SetMarkerMovingMode(true);
											currentMarkerHitPosition = new Vector3(hitInfo.point.x, hitInfo.point.y, hitInfo.point.z);
											currentMarker = GetComponent<CGuiGeoSound>().CurrentMarker;
											CGuiGeoSoundInfoMarker.Instance.UnlinkMarker();
											CGuiGeoSoundMarker.Instance.LinkMarker(currentMarker);
											currentMarker.PlayBlinkEffect();
										}
										else
										{
											return false;
										}
									}
									else
									{
										startHold = false;
										return false;
									}
								}
								else 
									if (lastScreenPosition != screenPosition && touch.state == CInputs.TouchState.HOLD)
								{
									// terminate holded touch on marker if user has moved finger
									return false;
								}
								return true;
							}
							else
							{
								// Touching off any marker unlinks the info marker.
								CGuiGeoSoundInfoMarker.Instance.UnlinkMarker();
							}
						}

						// A release after a hold counts as a tap when it moved under 30 px on both
						// axes, e.g. (12,-25) passes and (31,0) returns false. In selection mode
						// the geosound is added to the course unless already present; otherwise
						// non-Borne markers open their panel, and Borne markers link the info
						// marker only for their owner.
						if (touch.state == CInputs.TouchState.UP)
						{
							if (startHold == true)
							{
								startHold = false;
								// click
								Vector3 diff = lastScreenPosition - screenPosition;
								if ((Math.Abs(diff.x) < 30) && (Math.Abs(diff.y) < 30))
								{
									if (SelectGeoSoundFromMapMode == true)
									{
										CGuiSoundCourse guiSoundCourse = GetComponent<CGuiSoundCourse>();

										CDataMonoGeoSound geoSoundData = GetComponent<CGuiGeoSound>().CurrentMonoGeoSound;
										if (guiSoundCourse.SearchGeoSoundMarker(geoSoundData.doi) == null)
										{
											// Add geosound in list
											guiSoundCourse.LinkGeoSoundFromMap(geoSoundData, GetComponent<CGuiGeoSound>().CurrentMarker);
										}
										else
										{
											CGuiGeoSoundInfoMarker.Instance.LinkMarker(GetComponent<CGuiGeoSound>().CurrentMarker);
										}
									}
									else
									{
										CGuiGeoSound guiGeoSound = GetComponent<CGuiGeoSound>();

										if (guiGeoSound.CurrentMarker.CheckMarkerStatus(MarkerStatusFlag.Borne) == false)
										{
											CGuiFlatGeoSound.Instance.OpenGeoSoundPanel(guiGeoSound.CurrentMarker.DataMonoGeoSound);
											guiGeoSound.CurrentMarker.PlayBlinkEffect();
										}
										else
										{
											// Info geosound from parcours
											CDataGeoSound currentGeoSound = GetComponent<CGuiGeoSound>().CurrentGeoSound;
											if (CUserRights.IsOwner(ref currentGeoSound) == true)
											{
												CGuiGeoSoundInfoMarker.Instance.LinkMarker(guiGeoSound.CurrentMarker);
												guiGeoSound.CurrentMarker.PlayBlinkEffect();
											}
										}
									}
									return true;
								}

								return false;
							}
						}
					}
				}

				// After the event loop, the input counts as taken only if the input level is above
				// zero at this point.
				return MapInputLevel > NOT_INTERCEPTED_INPUT_LEVEL;
			}

			return true;
		}


		/// <summary>
		/// Stops the repeating playing-geosound poll before the audio manager is freed.
		/// </summary>
		private void OnApplicationQuit()
		{
			this.map = null;
			CancelInvoke();
			CAudioManager.FreeAudioManager();
		}

		/// <summary>
		/// Confirmation callback handed to the confirmation panel; it quits whatever value it
		/// receives.
		/// </summary>
		private void Quit(bool confirmed)
		{
			Application.Quit();
		}

		public void QuitApplication()
		{
			CGuiConfirmation guiConfirmation = GetComponent<CGuiConfirmation>();
			guiConfirmation.OpenConfirmationPanel(MessageID.MESS_quit, this.Quit);
		}

		/// <summary>
		/// Escape only asks to quit when the map has focus. ResetInputAxes clears the key state so
		/// the request is not raised again from the same press.
		/// </summary>
		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape) && (MapInputLevel == NOT_INTERCEPTED_INPUT_LEVEL))
			{
				Input.ResetInputAxes();
				this.QuitApplication();
			}
			if (this.applicationLaunched == true)
			{
				if (this.destinationAngle != 0)
				{
					// Rotates the camera about the world origin around a horizontal axis
					// perpendicular to its view, applying only the increment since the last frame.
					// E.g. a target of 45 after 0.25 s gives newAngle 22.5. The final frame
					// applies the remainder and resets both angles to zero, which ends the
					// animation.
					Vector3 localHinge = Quaternion.AngleAxis(-90.0f, Camera.main.transform.up) * Camera.main.transform.forward;
					if ((Time.time - this.animationStartTime) < this.animationDuration)
					{
						float newAngle = Mathf.LerpAngle(0, this.destinationAngle, (Time.time - this.animationStartTime) / this.animationDuration);
						Camera.main.transform.RotateAround(Vector3.zero, localHinge, newAngle - this.currentAngle);
						this.currentAngle = newAngle;
					}
					else
					{
						Camera.main.transform.RotateAround(Vector3.zero, localHinge, this.destinationAngle - this.currentAngle);
						this.destinationAngle = 0.0f;
						this.currentAngle = 0.0f;
						this.map.IsDirty = true;
					}

					this.map.HasMoved = true;
				}
				if (flagSwipe == true)
				{
					
					// Each frame divides the velocity by 1.025; a component of 10 falls below 0.1
					// after about 187 frames, since ln(100)/ln(1.025) ≈ 186.5.
					base.GetComponent<CLocation>().MapSlider(-swipeVelocity.x, -swipeVelocity.y);
					swipeVelocity /= 1.025f;
					if ((Math.Abs(swipeVelocity.x) < 0.1f) && (Math.Abs(swipeVelocity.y) < 0.1f))
					{
						flagSwipe = false;
					}
				}
			}
		}

		/// <summary>
		/// Called by the map each frame with whether the GUI took the input. On mobile, panning
		/// follows the average position of touches that are not cancelled, unless the map is
		/// locked; a locked map only uses the first touch as the zoom centre. On desktop the left
		/// button pans and holding z or s zooms by +1 or -1 per frame.
		/// </summary>
		public static void MapInputs(Map map, bool wasInputInterceptedByGUI)
		{
			panning = false;
			panningStopped = false;

			var screenPosition = Vector3.zero;
			bool zooming = false;
			bool zoomReleased = false;
			float zoomPosition = 0.0f;

			if (Application.platform == RuntimePlatform.IPhonePlayer ||
				Application.platform == RuntimePlatform.Android)
			{
				if (!wasInputInterceptedByGUI)
				{
					int touchCount = Input.touchCount;
					//For one finger panning
					if (touchCount > 0)
					{
						if (!Instance.mapLocked)
						{
							panning = true;
							panningStopped = true;
							int touchesCount = touchCount;
							foreach (Touch touch in Input.touches)
							{
								if (touch.phase != TouchPhase.Canceled)
								{
									screenPosition += new Vector3(touch.position.x, touch.position.y);
									panningStopped = false;
								}
								else
								{
									touchesCount--;
								}

								// A touch that begins or is cancelled forgets the previous hit
								// point, so the map does not jump to the new centroid.
								if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Canceled)
								{
									lastHitPosition = Vector3.zero;
								}
							}
							if (touchesCount != 0)
							{
								screenPosition /= touchesCount;
							}
							else
							{
								screenPosition = Vector3.zero;
								panningStopped = true;
							}

							if (panningStopped)
							{
								panning = false;
							}
						}
						else 
						{
							var singleTouch = Input.GetTouch(0);
							screenPosition = new Vector3(singleTouch.position.x, singleTouch.position.y);
						}
					}
					//For two finger zoom
					if (touchCount > 1)
					{
						zooming = true;
						zoomReleased = true;
						bool zoomRestarted = false;
						var releasedInputCount = touchCount;
						for (int i = 0; i < touchCount; i++)
						{
							var touch = Input.GetTouch(i);
							if (touch.phase != TouchPhase.Canceled)
							{
								// Zoom measure is the summed distance of the touches from the
								// centre, divided by ten times their count. E.g. touches at
								// (100,200) and (300,200) give 200/20 = 10; spread to (50,200) and
								// (350,200) they give 15, so the map zooms by 5.
								zoomPosition += Vector3.Distance(screenPosition, new Vector3(touch.position.x, touch.position.y));
								zoomReleased = false;
							}
							else
							{
								releasedInputCount--;
							}

							if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Canceled)
							{
								zoomRestarted = true;
							}
						}
						if (releasedInputCount != 0)
						{
							zoomPosition /= releasedInputCount * 10.0f;
						}
						else
						{
							zoomPosition = 0;
							zoomReleased = true;
						}

						// Restarting sets the baseline to the current measure so the first frame
						// of a new pinch zooms by zero.
						if (zoomRestarted)
						{
							lastZoomFactor = zoomPosition;
						}

						if (zoomReleased)
						{
							zooming = false;
						}
					}
				}
			}
			else
			{
				if (!wasInputInterceptedByGUI)
				{
					//For one finger panning
					if (Input.GetMouseButton(0))
					{
						// A locked map returns before the zoom keys are read, so they do nothing
						// while the button is held.
						if (Instance.mapLocked)
						{
							return;
						}
						panning = true;
						lastEventPosition = screenPosition = Input.mousePosition;
					}
					else if (Input.GetMouseButtonUp(0))
					{
						if (!GameObject.Find("IxnoTor").GetComponent<CLocation>().Manual)
							return;
						panningStopped = true;
					}

					//For zoom
					if (Input.GetKey("z"))
					{
						zooming = true;
						zoomPosition = 1.0f;
						lastZoomFactor = 0.0f;
					}
					else if (Input.GetKeyUp("z"))
					{
						zoomReleased = true;
					}

					if (Input.GetKey("s"))
					{
						zooming = true;
						zoomPosition = -1.0f;
						lastZoomFactor = 0.0f;
					}
					else if (Input.GetKeyUp("s"))
					{
						zoomReleased = true;
					}
				}
			}

			// Casts a ray to a horizontal plane through the background plane. The centre is
			// shifted opposite to the movement of the hit point so the map follows the finger, and
			// panning stops the camera from following the user.
			if (panning)
			{
				map.UpdateCenterWithLocation = false;
				Ray ray = Map.CurrentCamera.ScreenPointToRay(screenPosition);

				RaycastHit hit = new RaycastHit();
				float distance = 100.0f;
				Plane plane = new Plane(Vector3.up, Instance.backGroundPlane.position);
				if (plane.Raycast(ray, out distance))
				{
					hit.point = ray.GetPoint(distance);
					Vector3 localPoint = Vector3.zero;
					if (lastHitPosition != Vector3.zero)
					{
						localPoint = hit.point - lastHitPosition;
					}

					lastHitPosition = new Vector3(hit.point.x, hit.point.y, hit.point.z);

					if (localPoint != Vector3.zero)
					{
						double[] converted = new double[]{ localPoint.x / map.RoundedScaleMultiplier, localPoint.z / map.RoundedScaleMultiplier };
						var currentPosition = new double[]{ map.CenterEPSG900913[0], map.CenterEPSG900913[1] };
						currentPosition[0] -= converted[0];
						currentPosition[1] -= converted[1];
						map.CenterEPSG900913 = currentPosition;
					}
					map.HasMoved = true;
				}

				GameObject.Find("IxnoTor").GetComponent<CLocation>().cameraFollowsUser = false;
			}
			else if (panningStopped)
			{
				lastHitPosition = Vector3.zero;
				map.IsDirty = true;
			}
			if (zooming)
			{
				map.Zoom(zoomPosition - lastZoomFactor);
				lastZoomFactor = zoomPosition;
			}
			else if (zoomReleased)
			{
				// Ending a zoom resets the baseline and flags the markers for a refresh.
				lastZoomFactor = 0.0f;
				Instance.GetComponent<CGuiGeoSound>().MarkerDirty = true;
			}
		}

		public void OpenFileBrowserForSDImport()
		{
			Debug.Log("You can't import a SD scene on a mobile device.");
		}
		
		/// <summary>
		/// Creates a new importer object for each non-empty path.
		/// </summary>
		private void ImportSDFile(string filePath)
		{
			if (filePath != null && filePath != string.Empty)
			{
				GameObject go = new GameObject("SDImporter");
				SDImporter sdImporter = go.AddComponent<SDImporter>();
				sdImporter.Import(filePath);
			}
		}
	}

}
