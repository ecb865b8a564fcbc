using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnitySlippyMap;
using VRAudioKit;


namespace IXNOTOR {
/// <summary>
/// Scene-wide singleton component. Instance reuses one already in the scene, else builds a
/// "[GeoSoundMarker]" GameObject to host it.
/// </summary>
public class CGeoSoundMarker : MonoBehaviour {

	//
	// Singleton
	// 
	static volatile CGeoSoundMarker _instance;
	private CGeoSoundMarker () {}
	
	// equiv lock object
	private static System.Object _lock = new System.Object ();

	// access to the unique instance
	public static CGeoSoundMarker Instance {
		get {
			// Cheap unlocked check first; the lock is only taken while no instance is cached.
			if (_instance == null) {
				lock (_lock) {
					
					// find it in the scene graph
					_instance = FindObjectOfType (typeof(CGeoSoundMarker)) as CGeoSoundMarker;
					if (_instance == null) {
						// if it doesn't exist, create it
						GameObject go = new GameObject ("[GeoSoundMarker]");
						_instance = go.AddComponent<CGeoSoundMarker>();
					}
				}
			}	
			return _instance;
		}
	}


	
	void OnDestroy() {
		// Clearing the cache lets the next Instance call find or create a fresh component instead
		// of returning a destroyed one.
		_instance = null;	// we will create a new instance on demand if necessary (Instance)
	}
	
	void OnApplicationQuit() {
		// release reference on exit
		DestroyImmediate(gameObject);	
	}

	private string channelPoolDoi = string.Empty;
	protected string ChannelPoolDoi {
		get {
			// Lazily takes the current channel's doi on first read; an empty string means "not yet
			// bound".
			if (channelPoolDoi == string.Empty)
				channelPoolDoi = CChannel.Instance.CurrentChannel.doi;
			return channelPoolDoi;
		}
		set {
			channelPoolDoi = value;
		}
	}

	
	//
	// Script 
	// 
	public static AnimationCurve attenuationCurve;				// Attenuation of marker according zoom


	// List of geosound items
	private Dictionary<string, CDataGeoSound>	geoPool;
	protected Dictionary<string, CDataGeoSound> GeoPool {
		get {
			if (geoPool == null)
				geoPool = new Dictionary<string, CDataGeoSound>();
			return geoPool;
		}
	}
	private void EnsurePool() {
		// The pool belongs to one channel. When the current channel changes, the cached geosounds
		// are dropped and the pool is rebound to the new doi.
		if (ChannelPoolDoi != CChannel.Instance.CurrentChannel.doi) {
			GeoPool.Clear();
			ChannelPoolDoi = CChannel.Instance.CurrentChannel.doi;
		}
	}


	// Adding item to geosound lists
	public void	Add(CDataGeoSound geo) {
		// Keyed by doi and first add wins. A second geosound with the same doi is ignored, not
		// merged.
		if ( ! GeoPool.ContainsKey(geo.doi))
			GeoPool.Add(geo.doi, geo);
	}



	
	/// <summary>
	/// Searchs the marker from its geosound doi
	/// </summary>
	/// <returns>The marker</returns>
	/// <param name="doi">Doi.</param>
	public static UnitySlippyMap.Marker SearchGeoSoundMarker( string doi ) {
		// Returns null when no map marker is registered under this doi; callers must handle null.
		return ( ! Map.Instance.GeoMarkers.ContainsKey(doi))	? null : Map.Instance.GeoMarkers[doi];
	}


	/// <summary>
	/// Gets the status of the geosound
	/// </summary>
	/// <returns>The geo sound status.</returns>
	/// <param name="geoSound">Geo sound.</param>
	public void InitMarkerStatus(ref UnitySlippyMap.Marker marker, ref CDataGeoSound geoSound) {
		// Flags are rebuilt from scratch on each call, so a property turned off in the data also
		// clears its flag. Each true property adds one flag.
		marker.ResetMarkerStatus();

		// Private
		if (CUserRights.IsOwner(ref geoSound))
			marker.AddMarkerStatus(MarkerStatusFlag.Private);

		// Published
		if (geoSound.published)
			marker.AddMarkerStatus(MarkerStatusFlag.Published);

		// Borne
		if (geoSound.borne)
			marker.AddMarkerStatus(MarkerStatusFlag.Borne);

		// Usertype
		if (geoSound.usertype == UserType.all )
			marker.AddMarkerStatus(MarkerStatusFlag.Public);

		// Mute
		if (geoSound.geosound_mute) 
			marker.AddMarkerStatus(MarkerStatusFlag.Mute);

		// Shared
		if (geoSound.sharedwithme)
			marker.AddMarkerStatus(MarkerStatusFlag.Shared);

		// In Situ
		if (geoSound.insitu)
			marker.AddMarkerStatus(MarkerStatusFlag.InSitu);

		// Ambient
		if (geoSound.ambient)
			marker.AddMarkerStatus(MarkerStatusFlag.Ambient);

		// Once
		if (geoSound.once) 
			marker.AddMarkerStatus(MarkerStatusFlag.Once);
		
		// Information
		if (geoSound.information)
			marker.AddMarkerStatus(MarkerStatusFlag.Information);

		// Synchro
		if (geoSound.synchro)
			marker.AddMarkerStatus(MarkerStatusFlag.Synchro);

		// Streamlive
		if (geoSound.streamlive)
			marker.AddMarkerStatus(MarkerStatusFlag.StreamLive);
		
		// Rank
		marker.MarkerRank = geoSound.rank;
	}


	/// <summary>
	/// Updates the marker data.
	/// </summary>
	/// <returns>The marker data.</returns>
	/// <param name="geoSoundData">CDataGeoSound.</param>
	public void UpdateMarkerData(CDataGeoSound geoSound) {
		// The lookup may return null; the overload below then does nothing.
		UpdateMarkerData(SearchGeoSoundMarker(geoSound.doi), geoSound);
	}


	/// <summary>
	/// Updates the marker data.
	/// </summary>
	/// <returns>The marker data.</returns>
	/// <param name="marker">UniSlyppyMap.Marker.</param>
	/// <param name="geoSoundData">CDataGeoSound.</param>
	public void UpdateMarkerData(UnitySlippyMap.Marker marker, CDataGeoSound geoSound) {
		// A doi with no marker on the map is skipped silently.
		if (marker != null) {

			// Ensure GUI is disabled, we're updating content, and close all things linked
			marker.MarkerSoundReady = 
				marker.MarkerReady = 
					false;

			// Get the monobehavior component of Marker
			CDataMonoGeoSound monoGeoSound = marker.GetComponent<CDataMonoGeoSound>();
			
			// Call init, it will rewrite CDataGeoSound to update content
			monoGeoSound.Init(geoSound);
			
			// Preserve wgs84 coordinates directly from MarkerSoundSimpleInfos for working with sub class
			marker.CoordinatesWGS84 = new double[] { geoSound.longitude, geoSound.latitude };
		
			// Get the status from updated GeoSound and affect it to Marker
			InitMarkerStatus(ref marker, ref geoSound);

			// Init/Update Sound of Marker
			CMarkerSoundLoader markerSound = marker.GetComponent<CMarkerSoundLoader>();
			// The sound loader is re-initialised last, after data, coordinates and status are
			// updated, so it sees the new state. MarkerReady is set back to true only after all of
			// that.
			markerSound.Init();

			// Renable Marker GUI content
			marker.MarkerReady = true;
		}
	}
	

	/// <summary>
	/// Creates a geosound marker.
	/// </summary>
	/// <returns>The geo sound marker.</returns>
	/// <param name="template">Template.</param>
	/// <param name="geoSound">Geo sound.</param>
	public UnitySlippyMap.Marker CreateGeoSoundMarker(GameObject template, CDataGeoSound geoSound) {

		// instantiate template
		GameObject geoSoundObject = Instantiate(template) as GameObject;
		
		// create marker from geoSoundObject instantiated template
		UnitySlippyMap.Marker marker = UnitySlippyMap.Map.Instance.CreateMarker<UnitySlippyMap.Marker>(geoSound.doi, new double[] { geoSound.longitude, geoSound.latitude }, geoSoundObject);
		
		// Ensure GUI is disabled
		marker.MarkerReady = false;
		
		// Add component CDataMonoGeoSound, and init component with geoSoud data. component will stay alive until map destory
		marker.gameObject.AddComponent<CDataMonoGeoSound>().Init(geoSound);
		
		// Add component Marker Sound Loader, it will handle the sound of the marker
		marker.gameObject.AddComponent<CMarkerSoundLoader>().Init(geoSoundObject.GetComponent<AudioSource>());

		// Add Course Marker Displayer
		marker.gameObject.AddComponent<CDisplaySoundCourseMarker>();

		// Get the status from updated GeoSound and affect it to Marker
		InitMarkerStatus(ref marker, ref geoSound);  


		// Find sphere
		Transform collider = geoSoundObject.transform.FindChild("Sphere");
		// The trigger collider and rigidbody are added only when the template has a "Sphere"
		// child. Without one the marker gets no RadiusInMeters and no trigger.
		if (collider) 
		{
			marker.RadiusInMeters = geoSound.radius ;
			
			// Hide Sphere
			collider.localScale = UnityEngine.Vector3.zero;
			
			// Add Collider Sphere
			SphereCollider sphereCollider = geoSoundObject.transform.parent.gameObject.AddComponent<SphereCollider>();
			// The collider and rigidbody go on the parent of the instantiated template, which is
			// the marker object built by CreateMarker. The sphere itself stays at scale zero and
			// is never visible.
			sphereCollider.center = UnityEngine.Vector3.zero;
			sphereCollider.isTrigger = true;
			
			// Add Rigidbody
			Rigidbody rigidbody = geoSoundObject.transform.parent.gameObject.AddComponent<Rigidbody>();
			rigidbody.useGravity = false;
			// A kinematic body with no gravity lets trigger events fire without physics moving the
			// marker.
			rigidbody.isKinematic = true;
		}
		
		
		// Find attenuationCurve from settings and linked it to the Marker
		if ( attenuationCurve == null) {
			// One curve is shared by every marker. It is read once from the GUI settings and
			// cached in the static field.
			CGuiGeoSound gui = IxnoTor.Instance.GetComponent<CGuiGeoSound>();
			attenuationCurve = gui.attenuationCurve;
		}

		// Preserve geoSoundType from data typeID (otherwise, need to search it every time we update sound spatialisaton)
		marker.GeoSoundType = geoSound.geoSoundType;
		// Save doi in Marker
		marker.MarkerDoi = geoSound.doi;

		// let set its attenuation curve for distance
		marker.attenuationCurve = attenuationCurve;		
		
		
		
		// Get AudioSource from Marker
		AudioSource audioSource;
		// Once, balise, message and zone sounds play a single time; every other marker loops.
		audioSource = marker.GetComponentInChildren<AudioSource>();


		// Get Audio Source custom as to be looping in according to geosound conf
		if (marker.CheckMarkerStatus(MarkerStatusFlag.Once) 
		    || marker.GeoSoundType == GeoSoundType.balise
		    || marker.GeoSoundType == GeoSoundType.message
		    || marker.GeoSoundType == GeoSoundType.zone)
		    // First test works for once & all media
		    // others works for all media but once
			audioSource.loop = false; 
		else 
			audioSource.loop = true;



		// Audio Source Spatial / Binaural  / Natural
		geoSoundObject.AddComponent<HoaAudioSource>();
		HoaAudioSource hoaAudioSource = marker.GetComponentInChildren<HoaAudioSource>();;
		// Binaural uses the spatializer with full 3D blend. Natural uses plain Unity 3D panning
		// (blend 1) without the spatializer. Any other type plays as 2D (blend 0).
		if (geoSound.geoSoundType == GeoSoundType.binaural) {
			audioSource.spatialize = true;
			audioSource.spatialBlend = 1.0f;
		}
		else if (geoSound.geoSoundType == GeoSoundType.natural) {
			audioSource.spatialize = false;
			audioSource.spatialBlend = 1.0f;		// 3D spatialisation
		}
		else {
			audioSource.spatialize = false;
			audioSource.spatialBlend = 0.0f;
		}
				


		// Create Cube for rank
		GameObject myCube = Instantiate(IxnoTor.Instance.goCubeRenderer) as GameObject;
		// Rank cube is parented to the marker at its origin and starts inactive; something else
		// has to enable it.
		myCube.transform.parent = geoSoundObject.transform;
		myCube.transform.localPosition = new Vector3(0,0,0);
		myCube.transform.localScale = new Vector3(0.02f, 0.02f, 0.01f);
		myCube.name = "CubeRank";
		myCube.SetActive(false);


		// Create Cylinder for direction
		GameObject myCylinder = Instantiate(IxnoTor.Instance.goCylinderRenderer) as GameObject;
		myCylinder.transform.parent = geoSoundObject.transform;
		// The cylinder starts with zero Y scale and lies along X after the -90° Z rotation. It
		// stays hidden until length and activity are set elsewhere.
		myCylinder.transform.localScale = new Vector3(0.01f, 0.0f, 0.01f);
		myCylinder.transform.localPosition = new Vector3(0,0,0);
		myCylinder.transform.rotation = UnityEngine.Quaternion.Euler(0, 0, -90f);
		myCylinder.SetActive(false);
		
		// Renable Marker GUI
		marker.MarkerReady = true;


		return (marker);
	}
	
	
	
	
	/// <summary>
	/// The template is only a prototype for Instantiate. It is destroyed right after the marker is
	/// built, so only the copy stays in the scene.
	/// </summary>
	public UnitySlippyMap.Marker CreateGeoSoundMarker(CDataGeoSound geoSound) {
		
		// Get layered and prepared template
		GameObject template = CreateMarkerTemplate();
		
		// Create finale GeoSoundMarker
		UnitySlippyMap.Marker geoMarker = CreateGeoSoundMarker(template, geoSound);
		
		// destroy additionnal template
		deleteMarkerTemplate(template);
		
		// return Marker
		return ( geoMarker );
	}
	
	
	
	public static GameObject CreateMarkerTemplate() {
		// create layered container
		GameObject go = new GameObject ();
		go.name = "GEOSOUND";
		
		// Prepare as Sphere for collider
		Transform sphere = Instantiate(IxnoTor.Instance.spherePrefab) as Transform;
		sphere.name = "Sphere";
		sphere.parent = go.transform;
		// Zero scale keeps the sphere hidden; it only serves as a marker for the collider setup.
		sphere.localScale = UnityEngine.Vector3.zero;
		
		
		// Add Audio Source
		AudioSource audioSource = go.AddComponent<AudioSource>();
		audioSource.loop = true;
		// Playback is started later by the sound loader, never on awake.
		audioSource.playOnAwake = false;
		
		return ( go );
	}
	
	public static void deleteMarkerTemplate(GameObject template) {
		// Immediate destruction removes the template within the same frame, so no stray "GEOSOUND"
		// object is left behind.
		DestroyImmediate(template);
	}
}
}
