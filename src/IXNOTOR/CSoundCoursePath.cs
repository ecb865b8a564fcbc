/*
 * Draws a sound course path as a LineRenderer line through the course's geosound markers. Init
 * must be called before InitPath, because InitPath uses the navigation control that Init creates.
 * InitPath requests every geosound of the course, and the reply places one line vertex on each
 * marker in the order the list returns them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IXNOTOR
{
	public class CSoundCoursePath : MonoBehaviour
	{
		public LineRenderer lineRenderer;
		private bool pathDisplayed;
		private CSoundCourse soundCourse;
		private string soundCourseDoi;
		public UnitySlippyMap.Marker marker;
		private UnitySlippyMap.Map map;

		private CGuiError guiError;

		public CNavigControl geoControl;

		void Start()
		{
			pathDisplayed = false;
			lineRenderer = GetComponent<LineRenderer>();
			// The line starts with two vertices parked at (-100, -100, -100), so nothing shows
			// until a path is loaded.
			lineRenderer.SetWidth(0.35f, 0.35f);
			lineRenderer.SetPosition(0, new Vector3(-100, -100, -100));
			lineRenderer.SetPosition(1, new Vector3(-100, -100, -100));

			soundCourse = CSoundCourse.Instance;
			map = UnitySlippyMap.Map.Instance;

			guiError = IxnoTor.Instance.GetComponent<CGuiError>();
		}

		public void Init(UnitySlippyMap.Marker _marker)
		{
			marker = _marker;
			geoControl = new CNavigControl();
		}

		public void InitPath(string _soundCourseDoi)
		{
			soundCourseDoi = _soundCourseDoi;
			geoControl.itemperpage = 0;
			geoControl.page = 1;
			geoControl.orderby = String.Empty;
			// itemperpage 0 with page 1 requests the whole list in a single call.
			soundCourse.listGeoSound(soundCourseDoi, InitPathDelegate, geoControl);
		}

		private void InitPathDelegate(string action, List<CDataGeoSound> geoSounds, CNavigControlInfo controlInfo)
		{
			if (guiError.CheckAndDisplayError(action))
				return;

			// initialize the path
			int index = 0;
			// One vertex per geosound. The local marker declared below shadows the field, which
			// stays unchanged.
			lineRenderer.SetVertexCount(geoSounds.Count);
			UnitySlippyMap.Marker marker;
			foreach (CDataGeoSound d in geoSounds)
			{
				// search the marker of the geosoundù
				marker = CGeoSoundMarker.SearchGeoSoundMarker(d.doi);
				// set the path
				lineRenderer.SetPosition(index++, marker.transform.position);
			}
		}

		/// <summary>
		/// These only set pathDisplayed; nothing in this class reads that flag.
		/// </summary>
		public void ShowPath()
		{
			pathDisplayed = true;
		}

		public void HidePath()
		{
			pathDisplayed = false;
		}
	}
}
