/*
 * Numbers the stops of a sound course and draws the path between them. On Start, each instance on
 * a marker adds itself to a shared static count. If the channel is a sound course and the marker's
 * rank is not zero, it also registers the marker under that rank in the static GeoMarkers table,
 * with a clickable rank label unless the marker is borne. DisplaySoundCoursePath waits until
 * enough markers have started, then walks the table in rank order, renumbering the labels and
 * stretching each marker's cylinder toward the next one. Update keeps each label over its marker
 * on screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnitySlippyMap;

namespace IXNOTOR
{
	public class CDisplaySoundCourseMarker : MonoBehaviour
	{
		public static LineRenderer lineRenderer;

		private static GameObject goLineRenderer;

		private static bool soundCourseDisplayed;

		/// <summary>
		/// Counts every started instance, including ones disabled in Start that never enter the
		/// table.
		/// </summary>
		private static int nbDisplayedMarkers = 0;

		/// <summary>
		/// Keyed by MarkerRank; a later marker with the same rank replaces the earlier entry.
		/// </summary>
		private static Dictionary<int, MarkerInfo> geoMarkers;

		private Marker currentMarker;

		private Transform target;

		private static Camera _targetCamera;

		public static Camera _labelCamera;

		private static dfGUIManager _gui;

		public static bool SoundCourseDisplayed
		{
			get
			{
				return soundCourseDisplayed;
			}
		}

		public static Dictionary<int, MarkerInfo> GeoMarkers
		{
			get
			{
				if (geoMarkers == null)
				{
					geoMarkers = new Dictionary<int, MarkerInfo>();
				}
				return CDisplaySoundCourseMarker.geoMarkers;
			}
		}

		/// <summary>
		/// Resets shared state so another course can be drawn; rank panels belong to instances and
		/// are removed in their OnDestroy.
		/// </summary>
		public static void ClearGeoMarkers()
		{
			CDisplaySoundCourseMarker.GeoMarkers.Clear();
			soundCourseDisplayed = false;
			nbDisplayedMarkers = 0;
			lineRenderer = null;
		}

		private static dfPanel prefab;

		public static IEnumerator DisplaySoundCoursePath(int nbMarkers)
		{
			if (CChannel.Instance.isSoundCourse && !soundCourseDisplayed)
			{
				// If no marker has started yet, nothing waits and this call draws nothing; the
				// wait also needs at least two started markers.
				if (nbMarkers > 0 && nbDisplayedMarkers > 0)
				{
					// 等配置了所有标记，才启动路径显示
					while (nbDisplayedMarkers < 2 || nbMarkers > nbDisplayedMarkers)
					{
						Debug.Log("WAIT DisplaySoundCoursePath: " + nbMarkers + "/" + nbDisplayedMarkers);
						yield return new WaitForSeconds(0.2f);// wait all displayed markers
					}
					soundCourseDisplayed = true;
					Marker m1 = null;
					Marker m2 = null;
					List<int> ranks = GeoMarkers.Keys.ToList<int>();
					ranks.Sort();
					int rank = 1;// start rank for path with rank increasing
					List<Vector3> markerPoint = new List<Vector3>();
					Vector3 v1 = Vector3.zero;
					Vector3 v2 = Vector3.zero;
					foreach (int key in ranks)
					{
						MarkerInfo info = GeoMarkers[key];
						Marker m = info.marker;
						// Borne stops get no label and use no number, so labels run 1, 2… over the
						// other stops even with gaps: ranks 2, 5, 7 with 5 borne show 1 and 2.
						if (!m.CheckMarkerStatus(MarkerStatusFlag.Borne))
						{
							if (info.rankLabel != null)
							{
								GeoMarkers[key].rankLabel.Text = rank.ToString();
								rank++;
							}
						}
						// Each segment is drawn on the earlier marker's cylinder, so the cylinder
						// of the last marker is left untouched.
						if (m1 == null)
						{
							m1 = m;
						}
						else
						{
							m2 = m;
							Transform geoSoundTransform1 = m1.transform.FindChild("GEOSOUND(Clone)");
							Transform bendTransform1 = geoSoundTransform1.FindChild("Cylinder(Clone)");
							bendTransform1.gameObject.SetActive(true);
							MeshRenderer mr = bendTransform1.GetComponent<MeshRenderer>();
							Material mat = new Material(Shader.Find("Transparent/Diffuse"));
							// 如果当前 GeoSound 没有指定颜色，则使用声道默认颜色
							string markerColor;
							if (m1.DataMonoGeoSound.color == null || m1.DataMonoGeoSound.color == string.Empty)
							{
								markerColor = CChannel.Instance.CurrentChannel.color;
							}
							else
							{
								markerColor = m1.DataMonoGeoSound.color;
							}
							Color colorPlayingMarker = CGraphic.CreateRGBAColor(markerColor, 80);
							if (mat != null)
							{
								mat.color = colorPlayingMarker;
								mr.material = mat;
							}
							v1 = m1.transform.position;
							v2 = m2.transform.position;
							markerPoint.Add(v1);
							Vector3 v = v2 - v1;
							// Placed at the segment's midpoint and lowered by 0.004; y scale is
							// half the distance, and up points from m1 to m2.
							bendTransform1.position = (v1 + v / 2) - new Vector3(0, 0.004f, 0);
							Vector3 newScale = bendTransform1.transform.localScale;
							newScale.y = v.magnitude / 2;
							bendTransform1.transform.localScale = newScale;
							bendTransform1.transform.up = m2.transform.position - m1.transform.position;
							m1 = m2;
						}
					}

					if (v2 != Vector3.zero)
					{
						markerPoint.Add(v2);
					}
				}
			}
		}

		protected static Camera targetCamera
		{
			get
			{
				if (_targetCamera == null)
				{
					_targetCamera = Camera.main;
				}
				return _targetCamera;
			}
		}

		protected static Camera labelCamera
		{
			get
			{
				if (_labelCamera == null)
				{
					_labelCamera = GameObject.FindWithTag("UICamera").GetComponent<Camera>();
				}
				return _labelCamera;
			}
		}

		protected static dfGUIManager gui
		{
			get
			{
				if (_gui == null)
				{
					_gui = GameObject.Find("UI Root").GetComponent<dfGUIManager>();
				}
				return _gui;
			}
		}

		private dfPanel rankPanel;

		private dfLabel rankLabel;

		private bool displayInfo;

		private void Start()
		{
			this.target = base.transform;
			CDisplaySoundCourseMarker.prefab = IxnoTor.Instance.MarkerRank;
			this.currentMarker = this.target.GetComponent<Marker>();
			// Counted before the rank check, so DisplaySoundCoursePath waits on every started
			// marker, not only those in the table.
			CDisplaySoundCourseMarker.nbDisplayedMarkers++;
			if (CChannel.Instance.isSoundCourse && this.currentMarker.MarkerRank != 0)
			{
				MarkerInfo info;
				info.marker = this.currentMarker;
				if (this.currentMarker.CheckMarkerStatus(MarkerStatusFlag.Borne))
				{
					info.rankLabel = null;
					if (CDisplaySoundCourseMarker.GeoMarkers.ContainsKey(this.currentMarker.MarkerRank))
					{
						CDisplaySoundCourseMarker.GeoMarkers[this.currentMarker.MarkerRank] = info;
					}
					else
					{
						CDisplaySoundCourseMarker.GeoMarkers.Add(this.currentMarker.MarkerRank, info);
					}
				}
				else
				{
					// Each non-borne marker gets its own copy of IxnoTor's MarkerRank panel under
					// the UI Root manager.
					this.rankPanel = (CDisplaySoundCourseMarker.gui.AddPrefab(CDisplaySoundCourseMarker.prefab.gameObject) as dfPanel);
					this.rankLabel = this.rankPanel.Find<dfLabel>("Rank");
					this.rankPanel.ZOrder = 0;
					this.rankLabel.Text = this.currentMarker.MarkerRank.ToString();
					this.displayInfo = true;
					info.rankLabel = this.rankLabel;
					if (CDisplaySoundCourseMarker.GeoMarkers.ContainsKey(this.currentMarker.MarkerRank))
					{
						CDisplaySoundCourseMarker.GeoMarkers[this.currentMarker.MarkerRank] = info;
					}
					else
					{
						CDisplaySoundCourseMarker.GeoMarkers.Add(this.currentMarker.MarkerRank, info);
					}
					// event binding
					dfEventBinding binding = this.rankPanel.GetComponent<dfEventBinding>();
					if (binding != null)
					{
						binding.DataTarget.Component = this.target.GetComponent<CDisplaySoundCourseMarker>();
						binding.DataTarget.MemberName = "OpenGeoSoundPanel";
					}

					dfTextureSprite pin = this.rankPanel.Find<dfTextureSprite>("Pin");
					if (pin != null)
					{
						// 现在统一使用声道默认颜色
						pin.Color = CGraphic.CreateRGBAColor(CChannel.Instance.CurrentChannel.color, 255);
					}
				}
			}
			else
			{
				this.displayInfo = false;
				// Disabling stops Update, so no label is positioned for this marker.
				base.enabled = false;
			}
		}

		public void OpenGeoSoundPanel(dfControl control, dfMouseEventArgs mouseEvent)
		{
			CGuiFlatGeoSound.Instance.OpenGeoSoundPanel(this.currentMarker.DataMonoGeoSound);
		}

		private void OnDestroy()
		{
			if (this.rankPanel != null)
			{
				// The panel lives under the UI root, not under the marker, so it must be destroyed
				// here explicitly.
				DestroyImmediate(this.rankPanel.gameObject);
			}
		}

		private void Update()
		{
			if (this.target != null && this.rankPanel != null && this.displayInfo)
			{
				// Projects the marker to screen space with the main camera and back into world
				// space with the UI camera, so the label follows the marker each frame.
				Vector3 position = CDisplaySoundCourseMarker.targetCamera.WorldToScreenPoint(this.target.position);
				this.rankPanel.transform.position = CDisplaySoundCourseMarker.labelCamera.ScreenToWorldPoint(position);
			}
		}
	}
}
