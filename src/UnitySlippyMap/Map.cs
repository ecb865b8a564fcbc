// Replacement of the UnitySlippyMap library's Map: centre in WGS84 and EPSG:900913 (ProjNET), zoom, layers, markers, input and GUI delegates.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace UnitySlippyMap
{
	/// <summary>
	/// The slippy map: scene singleton "[Map]", its centre, zoom, layers and markers.
	/// World units: a tile of the current zoom is one unit wide; y is up, z is north.
	/// </summary>
	public class Map : MonoBehaviour
	{
		static Map instance;
		public static Map Instance {
			get {
				// A Map already in the scene claims instance in its Awake; only when none exists
				// is a new "[Map]" object created here.
				if (instance == null) instance = new GameObject("[Map]").AddComponent<Map>();
				return instance;
			}
		}
		public static Camera CurrentCamera { get; set; }

		/// <summary>
		/// Built once and shared by all maps, this converts { longitude, latitude } in WGS84 to Web
		/// Mercator metres; fromEPSG is its inverse.
		/// </summary>
		static readonly ICoordinateTransformation toEPSG = new CoordinateTransformationFactory().CreateFromCoordinateSystems(GeographicCoordinateSystem.WGS84, ProjectedCoordinateSystem.WebMercator);
		static readonly MathTransform fromEPSG = toEPSG.MathTransform.Inverse();
		public MathTransform WGS84ToEPSG900913Transform { get { return toEPSG.MathTransform; } }
		public MathTransform EPSG900913ToWGS84Transform { get { return fromEPSG; } }

		/// <summary>
		/// The two centres are kept in step: each setter derives the other from the new value and
		/// calls Moved. The setter keeps the caller's array as given.
		/// </summary>
		double[] centerWGS84 = { 0, 0 }, centerEPSG900913 = { 0, 0 };
		public double[] CenterWGS84 {
			get { return centerWGS84; }
			set { centerWGS84 = value; centerEPSG900913 = toEPSG.MathTransform.Transform(value); Moved(); }
		}
		public double[] CenterEPSG900913 {
			get { return centerEPSG900913; }
			set { centerEPSG900913 = value; centerWGS84 = fromEPSG.Transform(value); Moved(); }
		}

		float currentZoom = 16f;
		public float MinZoom { get; set; } = 3f;
		public float MaxZoom { get; set; } = 19f;
		public float CurrentZoom {
			get { return currentZoom; }
			// Clamped to [MinZoom, MaxZoom]; with the defaults, 25 gives 19 and 1 gives 3.
			// Changing MinZoom or MaxZoom later does not re-clamp the current zoom.
			set { currentZoom = Math.Max(MinZoom, Math.Min(MaxZoom, value)); Moved(); }
		}
		public void Zoom(float delta) { CurrentZoom += delta; }
		public void ZoomTo(double zoom) { CurrentZoom = (float)zoom; }

		public int TileResolution { get { return 256; } }
		/// <summary>
		/// Rounds half up: 15.5 gives 16, and 15.4 gives 15.
		/// </summary>
		public int RoundedZoom { get { return (int)Math.Floor(currentZoom + 0.5f); } }
		/// <summary>
		/// Metres per pixel halve with each zoom level: circumference / 256 / 2^zoom.
		/// </summary>
		double MetersPerPixel { get { return GeoHelpers.EarthCircumference / TileResolution / Math.Pow(2, currentZoom); } }
		public double RoundedMetersPerPixel { get { return GeoHelpers.EarthCircumference / TileResolution / Math.Pow(2, RoundedZoom); } }
		/// <summary>Half the world width of a tile of the rounded zoom.</summary>
		public float HalfMapScale { get { return 0.5f * (float)Math.Pow(2, currentZoom - RoundedZoom); } }
		/// <summary>World units per EPSG:900913 metre, at the current and at the rounded zoom.</summary>
		public float ScaleMultiplier { get { return (float)(1 / (TileResolution * MetersPerPixel)); } }
		public float RoundedScaleMultiplier { get { return (float)(1 / (TileResolution * RoundedMetersPerPixel)); } }

		/// <summary>
		/// Starts true so the first Update fills the layers.
		/// </summary>
		public bool IsDirty { get; set; } = true;
		public bool HasMoved { get; set; }
		public bool UseLocation { get; set; }
		public bool InputsEnabled { get; set; }
		public bool UpdateCenterWithLocation { get; set; }
		public bool ShowGUIControls { get; set; }
		public Input.InputDelegate InputDelegate { get; set; }
		public GUI.GUIDelegate GUIDelegate { get; set; }
		public GameObject MapLight;

		List<Layer> Layers = new List<Layer>();
		public List<Marker> Markers = new List<Marker>();
		public Dictionary<string, Marker> GeoMarkers = new Dictionary<string, Marker>();
		LocationMarker locationMarker;

		void Awake()
		{
			instance = this;
			MapLight = new GameObject("[Map light]");
			MapLight.AddComponent<Light>();
			MapLight.transform.parent = transform;
		}

		void OnDestroy() { if (instance == this) instance = null; }

		void Moved()
		{
			IsDirty = true;
			// Reassigning the location marker's own coordinates reruns its property setter
			// whenever the centre or zoom changes.
			if (locationMarker != null) locationMarker.CoordinatesWGS84 = locationMarker.CoordinatesWGS84;
		}

		void Update()
		{
			// The GUI delegate runs every frame, even with inputs disabled, and its result is
			// passed to InputDelegate as the second argument; with no GUI delegate that argument
			// is false.
			bool gui = GUIDelegate != null && GUIDelegate(this);
			if (InputsEnabled && InputDelegate != null) InputDelegate(this, gui);
			if (IsDirty) {
				foreach (Layer l in Layers)
					if (l.gameObject.activeInHierarchy) l.UpdateContent();
				// A frame that set HasMoved keeps IsDirty for the next frame as well; HasMoved is
				// cleared at the end of every Update.
				if (!HasMoved) IsDirty = false;
			}
			HasMoved = false;
		}

		public T CreateLayer<T>(string name) where T : Layer
		{
			// New layers are parented to the map, linked to it and mark it dirty, so the next
			// Update fills them.
			T l = new GameObject(name).AddComponent<T>();
			l.transform.parent = transform;
			l.Map = this;
			Layers.Add(l);
			IsDirty = true;
			return l;
		}

		/// <summary>
		/// Creates the marker object under the map and puts go at its origin, so go moves with the
		/// marker.
		/// </summary>
		T Attach<T>(string name, GameObject go) where T : Marker
		{
			T m = new GameObject(name).AddComponent<T>();
			m.Map = this;
			m.transform.parent = transform;
			go.transform.parent = m.transform;
			go.transform.localPosition = Vector3.zero;
			return m;
		}

		public T CreateMarker<T>(string name, double[] coordinatesWGS84, GameObject go) where T : Marker
		{
			T m = Attach<T>(name, go);
			m.CoordinatesWGS84 = coordinatesWGS84;
			Markers.Add(m);
			// GeoMarkers is keyed by name: a second marker with the same name replaces the first
			// there, while both stay in Markers.
			GeoMarkers[name] = m;
			return m;
		}

		public void RemoveMarker(Marker m)
		{
			Markers.Remove(m);
			// Drops every name mapped to this marker; the keys are copied first because the
			// dictionary cannot change while it is enumerated.
			foreach (string doi in GeoMarkers.Where(p => p.Value == m).Select(p => p.Key).ToList()) GeoMarkers.Remove(doi);
			Destroy(m.gameObject);
		}

		public void RemoveAllMarker()
		{
			// Iterates a copy, since RemoveMarker edits Markers.
			foreach (Marker m in Markers.ToList()) RemoveMarker(m);
		}

		/// <summary>
		/// Only flags the markers; RemoveAllMarkerDeleted later destroys those still flagged.
		/// </summary>
		public void LogicalRemoveAllMarker() { foreach (Marker m in Markers) m.ToBeDeleted = true; }

		public void RemoveAllMarkerDeleted() { foreach (Marker m in Markers.Where(x => x.ToBeDeleted).ToList()) RemoveMarker(m); }

		public T SetLocationMarker<T>(GameObject go) where T : LocationMarker
		{
			T m = Attach<T>("[location marker]", go);
			m.gameObject.AddComponent<SphereCollider>().radius = 0f;
			// Set as locationMarker before its coordinates, starting at the map centre. It is not
			// added to Markers, so RemoveAllMarker leaves it in place.
			locationMarker = m;
			m.CoordinatesWGS84 = new double[] { centerWGS84[0], centerWGS84[1] };
			return m;
		}

		/// <summary>
		/// Without a location marker these fall back to the map centre.
		/// </summary>
		public double GetLocationMarkerLongitude() { return locationMarker != null ? locationMarker.CoordinatesWGS84[0] : centerWGS84[0]; }
		public double GetLocationMarkerLatitude() { return locationMarker != null ? locationMarker.CoordinatesWGS84[1] : centerWGS84[1]; }

		public void SetLocationMarkerCoordinate(double longitude, double latitude)
		{
			if (locationMarker != null) locationMarker.CoordinatesWGS84 = new double[] { longitude, latitude };
		}

		public void CenterOnLocation()
		{
			if (locationMarker != null) CenterWGS84 = new double[] { GetLocationMarkerLongitude(), GetLocationMarkerLatitude() };
		}
	}
}
