/*
 * Dialog that lists sound courses as rows in a scroll panel and reacts to game events aimed at it.
 * Opening the panel clears the rows and requests the first page of courses. The reply callback
 * builds one row per course from a prefab and attaches the course data to it. Row buttons raise
 * events that delete a course, open it for editing, or show its path on the map. Map display sends
 * two requests: one for the first geosound, to move the view there, and one for the full geosound
 * list, to draw the path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IXNOTOR
{
	public class CGuiSoundCourseList : CGuiDialog 
	{
		public dfControl SoundCoursesListElementPrefab;

		private dfPanel mainPanel;
		private dfScrollPanel soundCourseScrollPanel;

		private CSoundCourse userSoundCourse;
		private CDataMonoSoundCourse dataMonoSoundCourse;

		/// <summary>
		/// Path markers keyed by geosound rank; rebuilt by InitSoundCoursePath on each map request
		/// and exposed through GeoMarkers.
		/// </summary>
		private Dictionary<int, UnitySlippyMap.Marker> geoMarkers;
		/// <summary>
		/// Ends up holding the rank of the last geosound in list order.
		/// </summary>
		private int nextGeoRank;

		private void InitLocalization()
		{
			// Maps the child control names of this panel to label ids, with French as the starting
			// language.
			currentLanguage[goPanel.name] = Language.fr;
			ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfButtons[goPanel.name]["CloseButton"] = LabelID.CLOSE;
			ListDfButtons[goPanel.name]["CreateButton"] = LabelID.NEW;
			
			ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfLabels[goPanel.name]["Title"] = LabelID.SOUNDCOURSES;
		}

		public override void Init()
		{
			InitLocalization();

			userSoundCourse = CSoundCourse.Instance;
			mainPanel = goPanel.GetComponent<dfPanel>();
			soundCourseScrollPanel = mainPanel.Find<dfScrollPanel>("SoundCoursesScrollPanel");
			navigControl = new CNavigControl();
		}

		public override void DispatchEvent(EVENTS.GameEvent e)
		{
			// Only events whose target string equals this class's name are handled; all others are
			// ignored.
			if (e.target == GetType().Name)
			{
				switch (e.gameEvent)
				{
					case EVENTS.GameEventType.Open: OpenSoundCourseListPanel(); break;
					case EVENTS.GameEventType.Close: CloseSoundCourseListPanel(); break;
					case EVENTS.GameEventType.DeleteSoundCourse: DeleteSoundCourse(true, e.control); break;
					case EVENTS.GameEventType.OpenSoundCoursePanel: OpenSoundCoursePanel(e.control); break;
					case EVENTS.GameEventType.CreateSoundCourse: CreateSoundCourse(); break;
					case EVENTS.GameEventType.FindLocationOnTheMap: FindLocationOnTheMap(e.control); break;
					default: break;
				}
			}
		}

		private void loadData()
		{
			CDataChannel channel = CChannel.Instance.CurrentChannel;
			// Cleared on every load so that a channel filter from an earlier load does not carry
			// over.
			navigControl.channeldoi = String.Empty;
			if (CUser.Instance.IsConnected)
			{
				// A connected user gets their own courses for "Private", public courses for
				// "Public", and public courses filtered by channel for any other doi. A user who
				// is not connected has no private branch, so "Private" is sent as a channel
				// filter.
				switch (channel.doi)
				{
					case "Public": userSoundCourse.listPublicSoundCourse(ref navigControl, bindUserSoundCourse); break;
					case "Private": userSoundCourse.listSoundCourse(ref navigControl, bindUserSoundCourse); break;
					default:
						{
							navigControl.channeldoi = channel.doi;
							userSoundCourse.listPublicSoundCourse(ref navigControl, bindUserSoundCourse);
							break;
						}
				}
			}
			else
			{
				switch (channel.doi)
				{
					case "Public": userSoundCourse.listPublicSoundCourse(ref navigControl, bindUserSoundCourse); break;
					default:
						{
							navigControl.channeldoi = channel.doi;
							userSoundCourse.listPublicSoundCourse(ref navigControl, bindUserSoundCourse);
							break;
						}
				}
			}
		}

		private void bindUserResources(ref List<CDataSoundCourse> soundCourses, ref dfScrollPanel scrollPanel, dfControl prefab, bool editmode, bool ownermode)
		{
			if (scrollPanel != null)
			{
				// Rows get ZOrder 0, 1, 2 and so on in the order the server returned them.
				int zOrder = 0;
				foreach (CDataSoundCourse d in soundCourses)
				{
					dfPanel control = UnityEngine.Object.Instantiate(prefab) as dfPanel;
					control.gameObject.AddComponent<CDataMonoSoundCourse>().Init(d);
					scrollPanel.AddControl(control);
					control.ZOrder = zOrder++;
					// Each row fills the panel width minus the horizontal scroll padding.
					control.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;
					control.Find<dfLabel>("SoundCourseLabel").Text = d.title;
					control.Find<dfLabel>("SoundCourseAuthor").Text = d.owner;
					dfButton button = control.Find<dfButton>("DeleteSoundCourse");
					if (button != null)
					{
						// The delete button is enabled only when a user is connected and owns the
						// course.
						if (!CUser.Instance.IsConnected || !CUserRights.IsOwner(d))
						{
							button.enabled = false;
						}
						else
						{
							button.enabled = true;
						}
					}
				}
				// Called once after all rows have been added.
				scrollPanel.Reset();
			}
		}

		private void bindUserSoundCourse(string action, List<CDataSoundCourse> soundCourse, CNavigControlInfo controlInfo)
		{
			// On error the list is left as it is.
			if (guiError.CheckAndDisplayError(action))
				return;
			navigControl.nbitem = controlInfo.nbitem;
			// The paging values go both to navigControl and to the inherited NbPage and
			// CurrentPage.
			navigControl.nbpage = NbPage = controlInfo.nbpage;
			navigControl.currentpage = CurrentPage = controlInfo.currentpage;
			bindUserResources(ref soundCourse, ref soundCourseScrollPanel, SoundCoursesListElementPrefab, true, true);
		}

		private void CreateSoundCourse()
		{
			// This list is closed before the course editor is opened.
			CloseSoundCourseListPanel();
			IxnoTor.Instance.GetComponent<CGuiSoundCourse>().CreateSoundCourse();
		}

		public Dictionary<int, UnitySlippyMap.Marker> GeoMarkers
		{
			get
			{
				return geoMarkers;
			}
		}

		private void FindLocationOnTheMap(dfControl control)
		{
			// The event comes from a child of the row, so the course data is read from the parent
			// control.
			dataMonoSoundCourse = control.Parent.GetComponent<CDataMonoSoundCourse>();
			CSoundCourse.Instance.getFirstGeoSound(dataMonoSoundCourse.doi, FindLocationOnTheMapDelegate);
			// An itemperpage of 0 is sent together with page 1 so that the whole path is requested
			// in a single call.
			navigControl.itemperpage = 0;
			navigControl.page = 1;
			navigControl.orderby = String.Empty;
			CSoundCourse.Instance.listGeoSound(dataMonoSoundCourse.doi, InitSoundCoursePath, navigControl);
		}

		private void InitSoundCoursePath(string action, List<CDataGeoSound> geoSounds, CNavigControlInfo controlInfo)
		{
			if (guiError.CheckAndDisplayError(action))
				return;

			// initialize the soundcourse path
			CGuiGeoSound guiGeoSound = IxnoTor.Instance.GetComponent<CGuiGeoSound>();
			guiGeoSound.ResetSoundCoursePath();
			// The dictionary is created on first use and cleared after that, so markers from an
			// earlier course do not stay in the path.
			if (geoMarkers != null)
			{
				geoMarkers.Clear();
			}
			else
			{ 
				this.geoMarkers = new Dictionary<int, UnitySlippyMap.Marker>(); 
			}
			nextGeoRank = 0;
			
			foreach (CDataGeoSound d in geoSounds)
			{
				// check if the geosound marker is already displayed
				UnitySlippyMap.Marker marker = CGeoSoundMarker.SearchGeoSoundMarker(d.doi);
				// A marker already on the map for this geosound is reused; otherwise a new one is
				// created.
				if (marker == null)
				{
					// create a marker for the the geosound
					marker = CGeoSoundMarker.Instance.CreateGeoSoundMarker(d);
				}
				// Dictionary.Add throws if two geosounds share a rank.
				geoMarkers.Add(d.geosoundrank, marker);
				nextGeoRank = d.geosoundrank;
				marker.MarkerRank = d.geosoundrank;
				marker.MarkerLinkedToSoundCourse = true;
			}
			IxnoTor.Instance.DisplaySoundCoursePathMode = true;
			guiGeoSound.DisplaySoundCoursePath(geoMarkers);
		}

		/// <summary>
		/// Moves the map to the first geosound's longitude and latitude, then closes the list. One
		/// second later it marks the markers dirty through Invoke by name, so renaming
		/// setMarkerDirty would silently break this. Nothing happens when the course has no
		/// geosounds.
		/// </summary>
		private void FindLocationOnTheMapDelegate(string action, List<CDataGeoSound> geoSounds, CNavigControlInfo controlInfo)
		{
			if (guiError.CheckAndDisplayError(action))
				return;

			// if there is a soundcourse
			if (geoSounds.Count > 0)
			{
				// go to the coordinates of the first geosound
				UnityEngine.GameObject.Find("IxnoTor").GetComponent<CLocation>().JumpToPosition(geoSounds[0].longitude, geoSounds[0].latitude);
				// close the soundcourse panel
				CloseSoundCourseListPanel();
				// notify the geosound manger that the markers must be displayed
				Invoke("setMarkerDirty", 1.0f);
			}
		}

		public void setMarkerDirty()
		{
			IxnoTor.Instance.GetComponent<CGuiGeoSound>().MarkerDirty = true;
		}

		private void DeleteSoundCourse(bool flagDisplayConfPanel, dfControl control)
		{
			CDataMonoSoundCourse dataMono = control.Parent.GetComponent<CDataMonoSoundCourse>();

			// With the flag set, nothing is deleted yet: the confirmation panel gets this method
			// and the control as its callback, and the deletion branch runs only when the method
			// is called with the flag cleared.
			if (flagDisplayConfPanel)
			{
				CGuiConfirmation guiConfirmation = IxnoTor.Instance.GetComponent<CGuiConfirmation>();
				guiConfirmation.OpenConfirmationPanel(MessageID.MESS_deletesoundcourse, control, DeleteSoundCourse);
			}
			else
			{
				if (dataMono != null)
				{
					CSoundCourse.Instance.deleteSoundCourse(dataMono.doi, DeleteSoundCourseDelegate);
					// The row is removed right after the request is sent, without waiting for the
					// server's reply.
					soundCourseScrollPanel.RemoveControl(control.Parent);
				}
			}
		}

		private void DeleteSoundCourseDelegate(string action, Dictionary<string, object> j)
		{
			if (guiError.CheckAndDisplayError(action))
				return;

			// force the reload of the sound markers
			IxnoTor.Instance.GetComponent<CGuiGeoSound>().MarkerDirty = true;
		}

		private void OpenSoundCoursePanel(dfControl control)
		{
			IxnoTor.Instance.GetComponent<CGuiSoundCourse>().OpenSoundCoursePanel(control, OpenSoundCoursePanelDelegate);
		}

		private void OpenSoundCoursePanelDelegate(CDataSoundCourse soundCourse)
		{
			// The editor hands back the updated course, and the matching row's data and title are
			// refreshed; the author label is left unchanged.
			UpdateSoundCourseControl(SearchSoundCourseControl(soundCourseScrollPanel, soundCourse.doi), soundCourse);
		}

		public void OpenSoundCourseListPanel()
		{
			clearScrollPanel(soundCourseScrollPanel);
			// Each open resets to page 1, 20 items per page, ordered by creation date.
			navigControl.itemperpage = 20;
			navigControl.page = 1;
			navigControl.orderby = "soundcourse_creationdate";
			loadData();

			// Only pro users can create a course.
			mainPanel.Find<dfButton>("CreateButton").enabled = CUser.Instance.isUserPro;

			// The panel opens before the asynchronous list reply arrives; the rows fill in when
			// bindUserSoundCourse runs.
			OpenPanel();
		}

		public void CloseSoundCourseListPanel()
		{
			ClosePanel();
		}

		// control operations

		private dfControl SearchSoundCourseControl(dfScrollPanel scrollPanel, string doi)
		{
			// Returns the first row whose attached course doi matches, or null if none does.
			for (int i = 0; i < scrollPanel.Controls.Count; i++)
			{
				CDataMonoSoundCourse dataMonoSoundCourse = soundCourseScrollPanel.Controls[i].GetComponent<CDataMonoSoundCourse>();
				if (dataMonoSoundCourse.doi == doi)
				{
					return soundCourseScrollPanel.Controls[i];
				}
			}
			return null;
		}

		private void UpdateSoundCourseControl(dfControl control, CDataSoundCourse soundCourse)
		{
			// A null control, when no row matched, is ignored.
			if (control != null)
			{
				control.GetComponent<CDataMonoSoundCourse>().Init(soundCourse);
				control.Find<dfLabel>("SoundCourseLabel").Text = soundCourse.title;
			}
		}
	}
}
