using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using System;
using System.Collections;
using UnityEngine;
using System.Globalization;
using UnitySlippyMap;
using System.Collections.Generic;

namespace IXNOTOR
{
	public class CLocation : MonoBehaviour {
		
		#region Fields
		
		//Rotation indicator enabled or not
		private bool rotateMapMode = false;									//disable by default
		
		//Should user position follow screen center
		public bool userFollowsCamera;										//don't follow the user by default
		public bool cameraFollowsUser;										//follow user by default
		
		//Button for moving from manual to GPS mode
		public GameObject FollowUserButton;
		private bool _manual;												//Manual control of user marker
		private bool _mapIsMovingByUser = false;
		private bool _userIsReachingCamera = false;
		public float manualTranslationSpeed;								//Translation speed in manual mode
		public float manualRotationSpeed;  
		private float _degToRad = (float)(Math.PI / 180);
		
		//Map
		private Map _map;
		
		//Marker
		private Transform _locationMarker;
		
		//Location
		private bool _useLocation = false;
		public bool _gpsOk = false;
		private bool _ipOk = false;
		private double _latitude;
		private double _longitude;
		public float _heading;
			
		//field
		private double _initLongitude;
		private double _initLatitude;
		public double _filteredLongitude;
		public double _filteredLatitude;
		private double _filteredCameraLongitude;
		private double _filteredCameraLatitude;

		private CompositionModeController _compositionModeController;
		
		#endregion Fields
	
		#region Properties
			
		//isMapRotating provides access to private attribute rotateMapMode
		public bool RotateMapMode{
			get{ return rotateMapMode; }
			set{ rotateMapMode = value; }
		}
		
		public bool Manual{
			get{ return _manual;}
			set { _manual = value; }
		}
		
		protected Transform locationMarker {
			get {
				if (_locationMarker == null)
				{
					_locationMarker = GameObject.Find("[location marker]").transform;
				}
				return _locationMarker;
			}
		}
		
		private double Latitude{
			get { return _latitude;}
		}
		
		private double Longitude{
			get { return _longitude;}
		}
		
		private dfButton _gpsButton;
		public dfButton GPSButton{
			get{
				if(_gpsButton == null)
				{
					_gpsButton = GameObject.Find("FollowUserButton").GetComponent<dfButton>();
				}
				return _gpsButton;
			}
		}
		
		#endregion Properties
	
		
		#region Unity methods
		
		// Start is called just after any of the Awake functions.
		void Start () {
			manualTranslationSpeed = 0.3f;						//IMPORTANT modif par rapport au yml!!!
			manualRotationSpeed = 1.0f;
			userFollowsCamera = false;
			cameraFollowsUser = true;
			_gpsButton = GameObject.Find("FollowUserButton").GetComponent<dfButton>();
			_compositionModeController = GameObject.Find("CompositionModeOnButton").GetComponent<CompositionModeController>();
		}
		
		
		public void InitWithMap(Map map)
		{
			_map = map;
			
			try {
				StartCoroutine(Locate()) ;
			}
			catch (UnityException e) {
				IxnoTor.Instance.GetComponent<CGuiError>().DisplayError(ErrorID.ERROR_Internet);
			}
			
		}
		
		public void MapSlider(double deltaX, double deltaY)
		{
			
			// The drag delta is scaled by 0.00001 and divided by zoom, so the same pixel drag
			// moves fewer degrees when zoomed in.
			double pixelMoveLg = deltaX * 0.00001f / _map.CurrentZoom;
			double pixelMoveLat = deltaY * 0.00001f / _map.CurrentZoom;	
			_map.CenterWGS84 = new double[]{_map.CenterWGS84[0] + pixelMoveLg, _map.CenterWGS84[1] + pixelMoveLat};
			JumpToPosition(_map.CenterWGS84[0], _map.CenterWGS84[1]);
		}
		
		// FixedUpdate is called once a frame
		void FixedUpdate () {
			
			if (IxnoTor.Instance==null || !IxnoTor.Instance.applicationLaunched)
				return;
			
			// Manual speed goes down as zoom goes up: below 16.2 it is 0.3, between 16.2 and 17.2
			// it is 0.2, above 17.2 it is 0.1.
			if(Map.Instance.CurrentZoom < 16.2f)
			{
				manualTranslationSpeed = 0.3f;
			}
			
			else{
				if(Map.Instance.CurrentZoom > 17.2f)
				{
					manualTranslationSpeed = 0.1f;
				}
				
				else
				{
					manualTranslationSpeed = 0.2f;
				}
			}
			
			bool mapHasChanged = false;														//flag indicating that the map has changed (for the next xx time invervall the map will turn and show the user heading)
			

			if(userFollowsCamera)															//Si velo pour recentrer la map
			{
				// When the user follows the camera, the user position copies the map centre, and
				// only a real change counts as a map change.
				if(_longitude != _map.CenterWGS84[0] || _latitude != _map.CenterWGS84[1])  	//changement de position on refreshera "la map touche nous"
				{
					_longitude = _map.CenterWGS84[0];
					_latitude = _map.CenterWGS84[1] ;
					mapHasChanged = true;
				}
			}
				
			if(!_gpsOk || _manual)															//Si manuel
			{
				// Step size in degrees for this step; dividing by zoom shortens the step further
				// when zoomed in.
				float distance = manualTranslationSpeed * Time.deltaTime / _map.CurrentZoom;     
				
				// With GPS running in manual mode, the marker and the camera show the compass
				// heading, unless the composition panel is open.
				if(_gpsOk && _compositionModeController != null && !_compositionModeController.IsOpen)		//affichage boussole
				{
					_heading = CGps.FilteredHeading(_heading);
					locationMarker.transform.localEulerAngles = new Vector3(0, _heading, 0);
							
					if(RotateMapMode)																	//rotation camera
					{
						Vector3 camAngles = Camera.main.transform.localEulerAngles;
						camAngles.y = _heading;
						Camera.main.transform.localEulerAngles = camAngles;
						mapHasChanged = true;
					}
				}
				
				else if(IxnoTor.MapHasFocus)													//rotation user marker
				{
					if(Input.GetKey(KeyCode.LeftArrow)){
						if(RotateMapMode)
						{
							Camera.main.transform.RotateAround(Vector3.zero, Vector3.up, -15f * Time.deltaTime);
							locationMarker.RotateAround(Vector3.zero, Vector3.up, -15f * Time.deltaTime);
							mapHasChanged = true;
						}
						else
						{
							locationMarker.Rotate(new Vector3(0,- manualRotationSpeed, 0));
						}
					}
					
					if(Input.GetKey(KeyCode.RightArrow))
					{
						if(RotateMapMode)
						{
							Camera.main.transform.RotateAround(Vector3.zero, Vector3.up, 15f * Time.deltaTime);
							locationMarker.RotateAround(Vector3.zero, Vector3.up, 15f * Time.deltaTime);
							mapHasChanged = true;
						}
						else
						{
							locationMarker.Rotate(new Vector3(0,manualRotationSpeed, 0));
						}
					}
				}
				
				
				// Arrow moves are ignored while the marker is still gliding toward the camera
				// after a jump, so the two moves do not fight each other.
				if(userFollowsCamera==false && _userIsReachingCamera==false && IxnoTor.MapHasFocus)				//translation user	
				{
					if(Input.GetKey(KeyCode.UpArrow))
					{
						MoveUserManually();
						// Heading 0 moves north (latitude only) and 90 moves east (longitude
						// only), starting from the marker's current map coordinate and not from
						// the unfiltered target.
						_longitude = _map.GetLocationMarkerLongitude() + distance * Mathf.Sin(locationMarker.transform.localEulerAngles.y*_degToRad);
						_latitude = _map.GetLocationMarkerLatitude() + distance * Mathf.Cos(locationMarker.transform.localEulerAngles.y*_degToRad);
						mapHasChanged = true;
					}
					if(Input.GetKey(KeyCode.DownArrow))
					{
						MoveUserManually();
						_longitude = _map.GetLocationMarkerLongitude() - distance * Mathf.Sin(locationMarker.transform.localEulerAngles.y*_degToRad);
						_latitude = _map.GetLocationMarkerLatitude() - distance * Mathf.Cos(locationMarker.transform.localEulerAngles.y*_degToRad);
						mapHasChanged = true;
					}
				}
			}
			
			else																						//Si GPS
			{	
				LocationInfoExt locInfo = CGps.loc;
				if (userFollowsCamera==false){															// sinon la marker user n'a pas de raison de bouger
					if (_longitude!=locInfo.longitude || _latitude!=locInfo.latitude) {					// only if user coordinates have changed
						_longitude = locInfo.longitude;
						_latitude = locInfo.latitude;
						mapHasChanged = true;																	
					}
				}
				
				_heading = CGps.FilteredHeading(_heading);
				locationMarker.transform.localEulerAngles = new Vector3(0, _heading, 0);
				
				if(RotateMapMode)
				{
					Vector3 camAngles = Camera.main.transform.localEulerAngles;
					camAngles.y = _heading;
					Camera.main.transform.localEulerAngles = camAngles;
					mapHasChanged = true;
				}
			}																							//Fin manuel/gps
			
			
			//Regroupement changements
			if(mapHasChanged && !invokeSetMarkerDirty) {
				invokeSetMarkerDirty = true;
				Invoke("setMarkerDirty", 3);
			}
			
			double cameraCutFrequency = 0.8;
			
			
			
			//Camera follows user
			if(cameraFollowsUser){
				// Exponential smoothing: each step keeps 80% of the old camera centre and adds 20%
				// of the target, so a 1.0 gap shrinks to 0.8, then 0.64, and reaches under 0.1
				// after about 11 steps.
				_filteredCameraLongitude = _longitude * (1 - cameraCutFrequency) + _filteredCameraLongitude * cameraCutFrequency;
				_filteredCameraLatitude = _latitude * (1 - cameraCutFrequency) + _filteredCameraLatitude * cameraCutFrequency;
				_map.CenterWGS84 = new double[]{_filteredCameraLongitude, _filteredCameraLatitude};
			}
			
			
			double markerCutFrequency = 0.99;
			
			if(_userIsReachingCamera){
				markerCutFrequency = 0.8;
			}
			
			//Filt
			_filteredLongitude = _longitude * (1 - markerCutFrequency) + _filteredLongitude * markerCutFrequency;
			_filteredLatitude = _latitude * (1 - markerCutFrequency) + _filteredLatitude * markerCutFrequency;
			
			
			_map.SetLocationMarkerCoordinate(_filteredLongitude, _filteredLatitude);
			
			
			//If user is reaching camera
			if(_userIsReachingCamera){
				// Reaching mode ends once the filtered marker is within 0.0001 degree of the map
				// centre on both axes; after that the slow 0.99 filter applies again.
				if(Mathf.Abs((float)_filteredLongitude - (float)_map.CenterWGS84[0]) < 0.0001f 
					&& Mathf.Abs((float)_filteredLatitude - (float)_map.CenterWGS84[1]) < 0.0001f){
						_userIsReachingCamera = false;
					}
			}
			
			//update mapwise tiles list displayed
			if(_mapIsMovingByUser  && !(_map.IsDirty) && _manual){
				JumpToPosition(_map.CenterWGS84[0], _map.CenterWGS84[1]);
			}
			
			// Remembers whether the map was still moving, so that the step when IsDirty goes false
			// (the user stopped dragging) triggers one JumpToPosition in manual mode.
			_mapIsMovingByUser = _map.IsDirty;
		}
		
		bool invokeSetMarkerDirty = false; // evite d'appeler la fonction SetMarkerDirty toutes les FixedUpdate()
		public void setMarkerDirty() {
			IxnoTor.Instance.GetComponent<CGuiGeoSound>().MarkerDirty = true;
			// Clearing the flag here lets the next change schedule a new call.
			invokeSetMarkerDirty = false; // next call is allowed after previous call has affected to MarkerDirty
		}
		
		#endregion Unity methods
		
		#region public methods



		
		public void JumpToPosition(double longitude, double latitude){
			// Switches the marker filter to the fast 0.8 rate and blocks arrow moves until the
			// marker reaches the new centre.
			_userIsReachingCamera = true;
			
			_longitude = longitude;
			_latitude = latitude;
			
			// Setting the camera filter straight to the target makes the camera jump at once,
			// while the marker still glides toward it.
			_filteredCameraLongitude = longitude;
			_filteredCameraLatitude = latitude;
			
			// Same single-pending rule as in FixedUpdate, with a 1 second delay here.
			if(!invokeSetMarkerDirty) {
				invokeSetMarkerDirty = true;
				Invoke("setMarkerDirty", 1);
			}
			
			FollowUser();

		}
		
		/// <summary>
		/// Puts the marker and the map centre exactly on the unfiltered position, so reloading
		/// tiles while zooming does not make the marker look as if it moved.
		/// </summary>
		public void RefreshLocationMarkerCoordinate() {
			//evite le faux deplacement du marker user au chargement des tuiles lorsque l'on joue sur le zoom
			_map.SetLocationMarkerCoordinate(_longitude, _latitude);
			_map.CenterWGS84 = new double[]{_longitude, _latitude};

			if(!invokeSetMarkerDirty) {
				invokeSetMarkerDirty = true;
				Invoke("setMarkerDirty", 1);
			}
		}
		
		public void FollowUser(){
			cameraFollowsUser = true;
			_map.CenterWGS84 = new double[]{_longitude, _latitude};
		}
		
		
		/// <summary>
		/// Debug when pressing arrow keys test anim
		/// </summary>
		public void MoveUserManually(){
			// Any manual move stops GPS, and the button marker is hidden at once instead of fading
			// out.
			IxnoTor.Instance.GetComponent<CGps>().StopGps();
			
			//anim marker user
			_gpsButton.Find<dfSprite>("marker").GetComponent<dfTweenFloat>().Stop();		//INFO si je le met pas il y a un fade out quand je déplace avec les touches mais manque des instants!
			_gpsButton.Find<dfSprite>("marker").Opacity = 0.0f;							//tween out immediat

			_manual = true;
		}
		
		public void SetGPSActivity(double longitude, double latitude)
		{
			_latitude = latitude;
			_longitude = longitude;
			
			_manual = false;
			_gpsOk = true;
			
			//anim marker user
			_gpsButton.Find<dfSprite>("marker").GetComponent<dfTweenFloat>().Play();
		}
		
		public void BackToGPS(){
			_manual = false;
			
			//anim marker user
			_gpsButton.Find<dfSprite>("marker").GetComponent<dfTweenFloat>().Play();
			
			Globals.waiting.ClosePanel(null);
			
			// Without GPS, returns to the detected position, or the configured start point if none
			// was found.
			if(_gpsOk)
			{
				JumpToPosition(CGps.loc.longitude, CGps.loc.latitude);
			}
			
			else
			{
				JumpToPosition(_initLongitude, _initLatitude);
			}
		}
		
		////// Fonctions suivantes Appelées par anim dans prefabs/ ou ControllerGeosoundList
		#region reused
		
		public void StartGPSCallBack(bool result)
		{
			if(result)
			{
				Debug.Log("GPS started...");
				_gpsOk = true;
				BackToGPS();
			}
			else
			{
				Debug.Log("GPS not started...");
				_gpsOk = false;
				// The waiting panel opened by ToggleGPS is closed before the error is shown.
				Globals.waiting.ClosePanel(null);
				IxnoTor.Instance.GetComponent<CGuiError>().DisplayError(ErrorID.ERROR_GPS);
			}
			
		}
		
		public void DoNothingWithGPSButton(){
			
		}
		
		public void ToggleGPS(){
			// In manual mode the button starts GPS and shows a waiting panel; StartGPSCallBack
			// decides the result. Otherwise it switches to manual mode.
			if(_manual){
				Debug.Log("Lancement GPS");
				Globals.waiting.SetWaitingMessage("Lancement localisation...").OpenWaitingPanel(false);
				IxnoTor.Instance.GetComponent<CGps>().StartGps(StartGPSCallBack);
				
				return;
			}
			
			
			
			MoveUserManually();
	
		}
		
		#endregion reused
		
		
		////// Methodes privées
		//Locate : GPS ou IP
		public IEnumerator Locate(){		//INFO public car appelée depuis GuiTother
			if (CUserParameters.Instance.IsLocation)			// optional
			{
				yield return StartCoroutine(GetCountryCodeViaGPS());
				if(_gpsOk == false) {
					yield return StartCoroutine(GetCountryCodeViaIP());
				}
			}
			
			// Exactly (0, 0) means neither GPS nor IP produced a position, so the configured start
			// point becomes the place BackToGPS returns to when GPS is not available.
			if(_longitude == 0.0d && _latitude == 0.0d)	//INFO si aucune loc detectée on utilise celle par défaut
			{
				_initLongitude = SettingsManager.GetValueFloat(Settings.MAP_STARTLONG);
				_initLatitude = SettingsManager.GetValueFloat(Settings.MAP_STARTLAT);
			}
			
			else
			{
				_initLongitude = _longitude;
				_initLatitude = _latitude;
			}
			
			
			// The live position is always reset to the configured start point, whatever was
			// detected; the detected one is kept only in _initLongitude/_initLatitude.
			_longitude = SettingsManager.GetValueFloat(Settings.MAP_STARTLONG);
			_latitude = SettingsManager.GetValueFloat(Settings.MAP_STARTLAT);
			
			// Seeding the filters with the start point keeps the marker from gliding in from (0,
			// 0) on the first frames.
			_filteredLongitude = _longitude;
			_filteredLatitude = _latitude;
			
			// The app always starts in manual mode; GPS tracking begins only through the button
			// (ToggleGPS).
			_manual = true;
			GPSButton.Opacity = 1.0f;									//anim bouton active gps visible
			
			IxnoTor.Instance.LocationHasBeenChecked();				//go to next stage
		}
		
		
		IEnumerator GetCountryCodeViaGPS() {
			// Check if the user has location service enabled
			if (!Input.location.isEnabledByUser) yield break ;
			// Starts the location service.
			Input.location.Start();
			
			// Waits up to 20 one-second polls for the location service to start; if it is still
			// initializing after that, no position is taken.
			int maxWait = 20;
			while(Input.location.status == LocationServiceStatus.Initializing && maxWait > 0){
				yield return new WaitForSeconds(1);
				maxWait--;
				}
			
			if (maxWait < 1) {
				// Service didn't initialize in 20 seconds
				Debug.Log("LocationService timed out");
				Input.location.Stop();
				yield break;
			}
			
			if (Input.location.status == LocationServiceStatus.Failed) {
				// Connection has failed
				Debug.Log("Unable to determine device location");
				_gpsOk = false;
				Input.location.Stop();
				yield break;
			}
			Debug.Log("Location found: " + Input.location.lastData.latitude + " " +
				Input.location.lastData.longitude + " " +
					Input.location.lastData.altitude + " " +
						Input.location.lastData.horizontalAccuracy + " " +
							Input.location.lastData.timestamp);
			
			// A reading with every field equal to zero counts as no fix. The service is stopped
			// either way.
			if ((Input.location.lastData.longitude!=0.0f) || (Input.location.lastData.latitude!=0.0f) ||
				(Input.location.lastData.horizontalAccuracy!=0.0f) || (Input.location.lastData.timestamp!=0.0f)) {
				_gpsOk = true;
				_latitude = Input.location.lastData.latitude;
				_longitude = Input.location.lastData.longitude;
			} else {
				_gpsOk = false;
			}
			Input.location.Stop();
		}
		
		
		public IEnumerator GetCountryCodeViaIP(){

			string url = "http://www.geoplugin.net/json.gp";
			
			WWW www = new WWW(url);
			float startTime = Time.time;
			// Polls every 0.2 s and gives up after 8 s or at the first error; on a timeout isDone
			// stays false and the position is left unchanged.
			while (!www.isDone)
			{
				if(www.error != null || Time.time - startTime > 8f)
				{
					break;
				}
				yield return new WaitForSeconds(0.2f);
			}
			if(www.error != null){
				Debug.Log(www.error);
			}
			if (www.isDone && www.error == null && www.text!=null) {
				_ipOk = true;
				
				// The text is read by position: each value is taken to start 3 characters after
				// its key name, and to end 1 character before the next comma.
				string countryCode = www.text.Substring(www.text.IndexOf("countryCode") + 11 + 3, 2);
				Debug.Log("CountryCode from IP: " + countryCode);
				
				
				//longitude
				int valueStart = www.text.IndexOf("longitude") + 9 + 3;
				int valueEnd = www.text.IndexOf(',', valueStart) - 1;			//- 1 to eliminate last '"'
				
				// If parsing fails the coordinate becomes 0, which Locate treats as "no location
				// found" only when both coordinates are 0.
				if (!double.TryParse(www.text.Substring(valueStart, valueEnd - valueStart), NumberStyles.Any, CultureInfo.InvariantCulture, out _longitude)) {
					_longitude = 0.0d;
				}
				
				//latitude
				valueStart = www.text.IndexOf("latitude") + 8 + 3;
				valueEnd = www.text.IndexOf(',', valueStart) - 1;	//- 1 to eliminate last '"'

				string latTxt = www.text.Substring(valueStart, valueEnd - valueStart);
				if (!double.TryParse(latTxt, NumberStyles.Any, CultureInfo.InvariantCulture, out _latitude)) {
					_latitude = 0.0d;
				}
				Debug.Log("lat: " + www.text.Substring(valueStart, valueEnd - valueStart) + ": " + latTxt + " >> " +_latitude);
				
				
				Debug.Log("#######" + _longitude + ", " + _latitude);
			}
		}
		
		
		
		public IEnumerator GetLocationViaIP(GpsDelegate gpsResult){
			
			string url = "http://www.geoplugin.net/json.gp";
			
			WWW www = new WWW(url);
			float startTime = Time.time;
			while (!www.isDone)
			{
				if(www.error != null || Time.time - startTime > 8f)
				{
					break;
				}
				yield return new WaitForSeconds(0.2f);
			}
			if(www.error != null){
				Debug.Log(www.error);
				gpsResult(false);
				yield break;
			}
			if (www.isDone && www.error == null && www.text!=null) {
				_ipOk = true;
				string countryCode = www.text.Substring(www.text.IndexOf("countryCode") + 11 + 3, 2);
				Debug.Log("CountryCode from IP: " + countryCode);
				
				//longitude
				int valueStart = www.text.IndexOf("longitude") + 9 + 3;
				int valueEnd = www.text.IndexOf(',', valueStart) - 1;    	//- 1 to eliminate last '"'
				
				if (!double.TryParse(www.text.Substring(valueStart, valueEnd - valueStart), NumberStyles.Any, CultureInfo.InvariantCulture, out _longitude)) {
					_longitude = 0.0d;
				}
				
				//latitude
				valueStart = www.text.IndexOf("latitude") + 8 + 3;
				valueEnd = www.text.IndexOf(',', valueStart) - 1; 	//- 1 to eliminate last '"'
				
				string latTxt = www.text.Substring(valueStart, valueEnd - valueStart);
				if (!double.TryParse(latTxt, NumberStyles.Any, CultureInfo.InvariantCulture, out _latitude)) {
					_latitude = 0.0d;
				}
				
				Debug.Log("#######" + _longitude + ", " + _latitude);
				
				gpsResult(true);
			} else {
				gpsResult(false);
			}
		}
		
		#endregion public methods
		
	}
}
