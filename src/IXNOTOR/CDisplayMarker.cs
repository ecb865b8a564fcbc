/*
 * Drives how one geosound marker looks on the map: a circle whose scale follows the marker's
 * audible radius in metres at the current tile zoom, with a fill that changes while its sound
 * plays. Child transforms under the marker's "GEOSOUND(Clone)" object are found by name on first
 * use and cached in fields. ShowMarker starts a coroutine that grows the sphere from zero to its
 * target scale. Only after that finishes does UpdateDisplayedMarker rescale it, and Invalidate
 * forces that rescale to run again. Tile widths per zoom are measured from the scene's OSM tiles
 * and kept in a static cache shared by every instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnitySlippyMap;

namespace IXNOTOR
{
	public class CDisplayMarker
	{
		private static GameObject locationMarker = null;

		/// <summary>
		/// Found by name on first read and shared by all instances; while no object has that name,
		/// each read searches again.
		/// </summary>
		public static GameObject LocationMarker
		{
			get
			{
				if (locationMarker == null)
				{
					locationMarker = GameObject.Find("[location marker]");
				}
				return locationMarker;
			}
		}

		/// <summary>
		/// Set only at the end of the grow-in coroutine; until then UpdateDisplayedMarker returns
		/// without rescaling.
		/// </summary>
		private bool markerDisplayed;

		public bool MarkerDisplayed
		{
			get
			{
				return this.markerDisplayed;
			}
		}

		private GameObject mainObj;

		private Marker marker;

		private UnitySlippyMap.Map map;

		private Transform geoSoundTransform;

		/// <summary>
		/// Any exception from the lookup is swallowed and leaves null, which is not cached, so the
		/// next read looks again; every child property below starts from this transform.
		/// </summary>
		public Transform GeoSoundTransform
		{
			get
			{
				if (this.geoSoundTransform == null)
				{
					try
					{
						this.geoSoundTransform = this.mainObj.transform.FindChild("GEOSOUND(Clone)");
					}
					catch
					{
					}
				}
				return this.geoSoundTransform;
			}
		}

		private Transform sphereTransform;

		/// <summary>
		/// Root of the scaled visual; Cloner, VoidSprite, Disc and BorneSprite are all looked up
		/// beneath it.
		/// </summary>
		public Transform SphereTransform
		{
			get
			{
				if (this.sphereTransform == null)
				{
					this.sphereTransform = this.GeoSoundTransform.FindChild("Sphere");
				}
				return this.sphereTransform;
			}
		}

		private Transform clonerTransform;

		public Transform ClonerTransform
		{
			get
			{
				if (this.clonerTransform == null)
				{
					this.clonerTransform = this.SphereTransform.FindChild("Cloner");
				}
				return this.clonerTransform;
			}
		}

		private Transform voidTransform;

		public Transform VoidTransform
		{
			get
			{
				if (this.voidTransform == null)
				{
					this.voidTransform = this.SphereTransform.FindChild("VoidSprite");
				}
				return this.voidTransform;
			}
		}

		private Transform circleTransform;

		/// <summary>
		/// Its RageSpline and MeshRenderer are the components the colour and outline methods edit.
		/// </summary>
		public Transform CircleTransform
		{
			get
			{
				if (this.circleTransform == null)
				{
					this.circleTransform = this.VoidTransform.FindChild("Group").FindChild("Layer").FindChild("Circle");
				}
				return this.circleTransform;
			}
		}

		private RageSpline splineCircle;

		public RageSpline SplineCircle
		{
			get
			{
				// Checks CircleTransform first, so a missing circle yields null instead of calling
				// GetComponent on null.
				if (this.splineCircle == null && this.CircleTransform != null)
				{
					this.splineCircle = this.CircleTransform.GetComponent<RageSpline>();
				}
				return this.splineCircle;
			}
		}

		private MeshRenderer splineCircleMeshRenderer;

		public MeshRenderer SplineCircleMeshRenderer
		{
			get
			{
				if (this.splineCircleMeshRenderer == null && this.CircleTransform != null)
				{
					this.splineCircleMeshRenderer = this.CircleTransform.GetComponent<MeshRenderer>();
				}
				return this.splineCircleMeshRenderer;
			}
		}

		private Transform discTransform;

		public Transform DiscTransform
		{
			get
			{
				if (this.discTransform == null)
				{
					this.discTransform = this.SphereTransform.FindChild("Disc");
				}
				return this.discTransform;
			}
		}

		private Transform borneTransform;

		public Transform BorneTransform
		{
			get
			{
				if (this.borneTransform == null)
				{
					this.borneTransform = this.SphereTransform.FindChild("BorneSprite");
				}
				return this.borneTransform;
			}
		}

		private Transform radiusTransform;

		public Transform RadiusTransform
		{
			get
			{
				if (this.radiusTransform == null)
				{
					this.radiusTransform = this.ClonerTransform.FindChild("Radius");
				}
				return this.radiusTransform;
			}
		}

		/// <summary>
		/// Outline width from the last rescale, 100 × camera height ÷ radius in metres; together
		/// with lastRadius it lets UpdateDisplayedMarker skip calls where neither has changed.
		/// </summary>
		private float lastRender;

		private bool invalidate;

		/// <summary>
		/// This class never clears it, so only the first UpdateLoadingScale call can change the
		/// alpha.
		/// </summary>
		private bool LoadingScaleUpdated;

		/// <summary>
		/// Guards against a nested call while the fill colour is being swapped.
		/// </summary>
		private bool updatingPlayingColor;

		/// <summary>
		/// Starts false, so a marker that is not playing keeps the fill set by InitPlayingColor.
		/// </summary>
		private bool lastPlayingStatus;

		private bool previousBorneStatus;

		private bool previousLinkedToSoundCourseStatus;

		private bool lastSelectFromMapMode;

		private double lastRadius;

		/// <summary>
		/// Smoothed alpha of the radius object, moved a tenth of the way toward its target on each
		/// update.
		/// </summary>
		private float loadingAlpha = 0.1f;

		/// <summary>
		/// Defaults until InitPlayingColor replaces all three from the geosound or channel colour.
		/// </summary>
		private Color colorPlayingMarker = new Color(0f, 0f, 1f, 0.2f);

		private Color colorNotPlayingMarker = new Color(0f, 1f, 1f, 0.2f);

		private Color outlineColor = new Color(0f, 0f, 1f, 1f);

		private static Transform _osm = null;

		protected static Transform OSM
		{
			get
			{
				if (_osm == null)
				{
					_osm = GameObject.Find("OSM").transform;
				}
				return _osm;
			}
		}

		/// <summary>
		/// Keyed by rounded zoom; holds only widths actually measured from a tile.
		/// </summary>
		private static Dictionary<int, float> widthForZoom = new Dictionary<int, float>();

		private float apparitionStartTime;

		private float apparitionDuration = 0.5f;

		/// <summary>
		/// True while the grow-in coroutine runs; it blocks a second ShowMarker and keeps
		/// UpdateDisplayedMarker off the scale meanwhile.
		/// </summary>
		private bool showing;

		public CDisplayMarker(GameObject obj, Marker m)
		{
			this.mainObj = obj;
			this.marker = m;
			this.map = UnitySlippyMap.Map.Instance;
		}

		/// <summary>
		/// Returns the world width of a tile at the given zoom, measured from the first child of
		/// OSM whose name starts with "tile_" + zoom + "_". A width is cached only once a matching
		/// tile exists; otherwise this returns 0 and a later call measures again.
		/// </summary>
		public static float WidthForZoom(int zoom)
		{
			if (widthForZoom.ContainsKey(zoom))
			{
				return widthForZoom[zoom];
			}
			float width = 0f;
			IEnumerator enumerator = OSM.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					Transform tile = (Transform)enumerator.Current;
					if (tile.name.StartsWith("tile_" + zoom + "_"))
					{
						// Bounds extents are half-sizes, so doubling gives the tile's full width
						// along x.
						width = 2f * tile.GetComponent<Renderer>().bounds.extents.x;
						widthForZoom.Add(zoom, width);
						return width;
					}
				}
			}
			finally
			{
				// Disposes the enumerator when it is disposable, as a foreach would, also after
				// the early return above.
				IDisposable disposable;
				if ((disposable = (enumerator as IDisposable)) != null)
				{
					disposable.Dispose();
				}
			}
			return 0f;
		}

		/// <summary>
		/// Only ever hides the Disc child; nothing here shows it again.
		/// </summary>
		public void UpdateOwnerMark()
		{
			if (this.DiscTransform.gameObject.activeInHierarchy)
			{
				this.DiscTransform.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// The flag is consumed even when the marker is not yet displayed, but lastRadius stays
		/// NaN, so the next call that passes the guards still rescales.
		/// </summary>
		public void Invalidate()
		{
			this.invalidate = true;
			this.UpdateDisplayedMarker();
		}

		public void UpdateLoadingScale()
		{
			// Runs on every call, so the radius object is hidden first and re-shown below only
			// during the single fade update.
			if (this.RadiusTransform.gameObject.activeInHierarchy)
			{
				this.RadiusTransform.gameObject.SetActive(false);
			}
			// The flag is set before the progress check, so a finished download on the first call
			// also ends all later fading.
			if (this.LoadingScaleUpdated)
			{
				return;
			}
			this.LoadingScaleUpdated = true;
			// Example: a download at 0.04 gives progress 0.5, the radius object is shown again,
			// and the alpha becomes 0.3 × 0.1 + 0.1 × 0.9 = 0.12.
			float progress = 1f;
			if (this.marker.DownloadProgress < 1f)
			{
				progress = this.marker.DownloadProgress / 0.08f;
			}
			else
			{
				return;
			}
			if (this.RadiusTransform.gameObject.activeInHierarchy && progress <= 0.01f)
			{
				this.RadiusTransform.gameObject.SetActive(false);
			}
			else if (!this.RadiusTransform.gameObject.activeInHierarchy && progress >= 0.01f)
			{
				this.RadiusTransform.gameObject.SetActive(true);
			}
			// Example: progress 1 gives a target of 0.5, and the alpha moves 10% of the way toward it
			// from its previous value.
			progress = progress * 0.4f + 0.1f;
			this.loadingAlpha = progress * 0.1f + this.loadingAlpha * 0.9f;
			if (this.RadiusTransform.gameObject.activeInHierarchy)
			{
				this.RadiusTransform.GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, this.loadingAlpha);
			}
		}

		/// <summary>
		/// Derives three shades of one colour, differing only in the second argument to
		/// CGraphic.CreateRGBAColor (64, 128, 255), and paints the circle in the not-playing shade.
		/// </summary>
		public void InitPlayingColor()
		{
			string color;
			if (this.marker.DataMonoGeoSound.color == null || this.marker.DataMonoGeoSound.color == string.Empty)
			{
				// A geosound without a colour of its own takes the channel's colour
				color = CChannel.Instance.CurrentChannel.color;
			}
			else
			{
				color = this.marker.DataMonoGeoSound.color;
			}
			this.colorNotPlayingMarker = CGraphic.CreateRGBAColor(color, 64);
			this.colorPlayingMarker = CGraphic.CreateRGBAColor(color, 128);
			this.outlineColor = CGraphic.CreateRGBAColor(color, 255);
			this.SplineCircle.fillColor1 = this.colorNotPlayingMarker;
			this.SplineCircle.outlineColor1 = this.outlineColor;
			this.SplineCircle.RefreshMesh();
			// disable unnecessary rendering features to increase performance
			this.SplineCircleMeshRenderer.receiveShadows = false;
			this.SplineCircleMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			this.SplineCircleMeshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
		}

		public void UpdatePlayingColor()
		{
			if (this.mainObj == null || this.SplineCircle == null || this.updatingPlayingColor)
			{
				return;
			}
			this.updatingPlayingColor = true;
			// Any volume above zero counts as playing; the mesh is refreshed only when that state
			// flips.
			bool playing = this.marker.PlayingSoundVolume > 0f;
			if (this.lastPlayingStatus != playing)
			{
				this.SplineCircle.fillColor1 = (playing ? this.colorPlayingMarker : this.colorNotPlayingMarker);
				this.SplineCircle.RefreshMesh();
				this.lastPlayingStatus = playing;
			}
			this.updatingPlayingColor = false;
		}

		/// <summary>
		/// Borne and void sprites are never shown together; forceUpdate reapplies them even when
		/// the borne flag is unchanged, which UpdateSelectFromMapMode needs after hiding both.
		/// </summary>
		public void UpdateBorneDisplayed(bool forceUpdate = false)
		{
			if (this.previousBorneStatus != this.marker.DataMonoGeoSound.borne || forceUpdate)
			{
				this.previousBorneStatus = this.marker.DataMonoGeoSound.borne;
				if (this.marker.DataMonoGeoSound.borne)
				{
					this.BorneTransform.gameObject.SetActive(true);
					this.VoidTransform.gameObject.SetActive(false);
				}
				else
				{
					this.BorneTransform.gameObject.SetActive(false);
					this.VoidTransform.gameObject.SetActive(true);
				}
			}
		}

		public void UpdateLinkedToSoundCourseStatus()
		{
			// Acts only when the status changes; turning unlinked just records it and leaves the
			// rank cube as it was.
			if (this.marker.MarkerLinkedToSoundCourse != this.previousLinkedToSoundCourseStatus)
			{
				this.previousLinkedToSoundCourseStatus = this.marker.MarkerLinkedToSoundCourse;
				if (this.marker.MarkerLinkedToSoundCourse)
				{
					float radius = this.marker.GetComponent<SphereCollider>().radius;
					Transform cubeRank = this.GeoSoundTransform.FindChild("CubeRank");
					if (cubeRank != null)
					{
						Transform info = cubeRank.FindChild("Info");
						info.GetComponent<TextMesh>().text = this.marker.MarkerRank.ToString();
						// The cube is raised to 1.6 × the marker's collider radius, so it sits
						// higher on larger circles.
						cubeRank.transform.localPosition = new Vector3(0f, radius * 1.6f, 0f);
						if (this.marker.DataMonoGeoSound.borne)
						{
							cubeRank.transform.GetComponent<Renderer>().material.color = new Color(1f, 0f, 0f, 0.5f);
						}
					}
				}
			}
		}

		public void UpdateSelectFromMapMode()
		{
			if (this.lastSelectFromMapMode != IxnoTor.Instance.SelectGeoSoundFromMapMode)
			{
				this.lastSelectFromMapMode = IxnoTor.Instance.SelectGeoSoundFromMapMode;
				// In select mode a linked marker keeps only its rank cube, lowered to 0.02;
				// leaving the mode shows the radius again and restores borne or void.
				if (this.marker.MarkerLinkedToSoundCourse && IxnoTor.Instance.SelectGeoSoundFromMapMode)
				{
					this.BorneTransform.gameObject.SetActive(false);
					this.VoidTransform.gameObject.SetActive(false);
					this.RadiusTransform.gameObject.SetActive(false);
					Transform cubeRank = this.GeoSoundTransform.FindChild("CubeRank");
					if (cubeRank != null)
					{
						cubeRank.transform.localPosition = new Vector3(0f, 0.02f, 0f);
					}
				}
				else
				{
					this.RadiusTransform.gameObject.SetActive(true);
					this.UpdateBorneDisplayed(true);
				}
			}
		}

		/// <summary>
		/// Rescales the circle to its audible radius at the current zoom. Skipped until the grow-in
		/// has finished, while the map is dirty, and when neither camera height nor radius has
		/// changed since the last render, unless Invalidate was called.
		/// </summary>
		public void UpdateDisplayedMarker()
		{
			if (this.invalidate)
			{
				this.invalidate = false;
				// Forgets the last render so the rescale below is not skipped.
				this.lastRadius = double.NaN;
			}
			if (!this.markerDisplayed || this.showing)
			{
				return;
			}
			// Example: a camera at y 300 and a 30 m radius give 1000; if the next call sees the
			// same width and radius, it stops at the check below.
			float outlineWidth = 100f * (UnityEngine.Camera.main.transform.position.y / (float)this.marker.RadiusInMeters);
			if (UnitySlippyMap.Map.Instance.IsDirty)
			{
				return;
			}
			if (this.lastRender == outlineWidth && this.lastRadius == this.marker.RadiusInMeters)
			{
				return;
			}
			this.lastRender = outlineWidth;
			this.lastRadius = this.marker.RadiusInMeters;
			// The scale grows with the tile's world width and the radius, and shrinks with the
			// tile-scale setting and the tile's size in metres (resolution × metres per pixel); a
			// zero width makes it zero.
			float width = WidthForZoom(UnitySlippyMap.Map.Instance.RoundedZoom);
			float tileSize = (float)UnitySlippyMap.Map.Instance.TileResolution * (float)UnitySlippyMap.Map.Instance.RoundedMetersPerPixel;
			float radiusScale = 200f * width * (float)this.marker.RadiusInMeters / (SettingsManager.GetValueFloat(Settings.MAP_TILE_SCALE) * tileSize) * 0.002139069f;
			if (radiusScale > 0f)
			{
				this.SphereTransform.localScale = new Vector3(radiusScale, radiusScale, radiusScale);
				SphereCollider collider = this.mainObj.GetComponent<SphereCollider>();
				// Uses the same 2.3 factor as playShowMarker, so the collider matches after a
				// grow-in or a rescale.
				collider.radius = radiusScale * 2.3f;
				this.updateSpline();
			}
			else
			{
				// lastRender and lastRadius are already stored, so this case is not tried again
				// until camera height or radius changes or Invalidate runs.
				Debug.Log("width: " + width + " / Map.Instance.RoundedZoom: " + UnitySlippyMap.Map.Instance.RoundedZoom);
			}
		}

		private void updateSpline()
		{
			// Reads lastRender, so the caller must set it first, as ShowMarker and
			// UpdateDisplayedMarker do.
			this.SplineCircle.OutlineWidth = this.lastRender;
			this.SplineCircle.antiAliasingWidth = 1f + this.lastRender;
			this.SplineCircle.RefreshMesh();
		}

		public void ShowMarker(Marker marker)
		{
			if (UnitySlippyMap.Map.Instance.IsDirty)
			{
				return;
			}
			if (this.mainObj == null)
			{
				return;
			}
			if (this.markerDisplayed || this.showing)
			{
				return;
			}
			// The marker passed in, not the stored one, supplies the radius and hosts the
			// coroutine.
			this.apparitionStartTime = Time.time;
			this.showing = true;
			this.lastRender = 100f * (UnityEngine.Camera.main.transform.position.y / (float)marker.RadiusInMeters);
			this.updateSpline();
			marker.StartCoroutine(this.playShowMarker(marker));
		}

		private IEnumerator playShowMarker(Marker marker)
		{
			// Computed once at the start, so a zoom change during the grow-in is not followed;
			// each frame scales linearly, e.g. 0.25 s into 0.5 s gives half the target.
			float delta = Time.time - this.apparitionStartTime;
			float width = WidthForZoom(UnitySlippyMap.Map.Instance.RoundedZoom);
			float tileSize = (float)UnitySlippyMap.Map.Instance.TileResolution * (float)UnitySlippyMap.Map.Instance.RoundedMetersPerPixel;
			float radiusScale = 200f * width * (float)marker.RadiusInMeters / (SettingsManager.GetValueFloat(Settings.MAP_TILE_SCALE) * tileSize) * 0.002139069f;
			// With a zero scale (no tile of the zoom yet), showing is cleared so that a later
			// ShowMarker tries again.
			if (radiusScale != 0f)
			{
				while (delta < this.apparitionDuration)
				{
					float localScale = radiusScale * (delta / this.apparitionDuration);
					this.SphereTransform.localScale = new Vector3(localScale, localScale, localScale);
					this.SplineCircle.RefreshMesh();
					delta = Time.time - this.apparitionStartTime;
					yield return null;
				}
				this.SphereTransform.localScale = new Vector3(radiusScale, radiusScale, radiusScale);
				this.SplineCircle.RefreshMesh();
				SphereCollider collider = this.mainObj.GetComponent<SphereCollider>();
				collider.radius = radiusScale * 2.3f;
				this.markerDisplayed = true;
				this.showing = false;
			} else {
				this.showing = false;
				yield return null;
			}
		}

		public void PlayBlinkEffect(float waitTime, float delay)
		{
			// Runs on the IxnoTor instance, so the blink does not depend on the marker's own
			// coroutines.
			IxnoTor.Instance.StartCoroutine(this.doBlinkEffect(waitTime, delay));
		}

		public void PlayBlinkEffect()
		{
			IxnoTor.Instance.StartCoroutine(this.doBlinkEffect(2.0f, 0.2f));
		}

		private IEnumerator doBlinkEffect(float waitTime, float delay)
		{
			float endTime = Time.time + waitTime;
			// Each pass hides and then shows for delay seconds each, so the defaults give about
			// five blinks; the end time is checked only after a full pair, and the sphere is left
			// visible.
			while (Time.time < endTime)
			{
				this.SphereTransform.gameObject.SetActive(false);
				yield return new WaitForSeconds(delay);
				this.SphereTransform.gameObject.SetActive(true);
				yield return new WaitForSeconds(delay);
			}
			this.SphereTransform.gameObject.SetActive(true);
		}
	}
}
