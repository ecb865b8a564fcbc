/*
 * Runs the dialog for a single sound course. It opens a panel for the course, fills in the
 * course's fields, and fills a scroll list with the course's geo sounds fetched through
 * CSoundCourse. The owner can also edit the title and description, replace the picture, link,
 * unlink, favourite and reorder geo sounds. DispatchEvent routes the GameEvents addressed to this
 * class to these handlers. Server requests pass a callback that first hands the action to
 * guiError, and local state changes only when no error is shown. A map-selection mode keys markers
 * by rank, links or unlinks them from the map and redraws the course path through CGuiGeoSound,
 * sharing currentSoundCourse, geoMarkers, nextGeoRank and selectedMarker between each request and
 * its callback.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnitySlippyMap;

namespace IXNOTOR
{
	public class CGuiSoundCourse: CGuiDialog
	{
		public FileBrowser fileBrowser;
		
		/// <summary>
		/// Title and description edit panel; Init hides it, OpenSoundCourseTDPanel shows it and
		/// OnGUI draws over it while it is active.
		/// </summary>
		public GameObject goSoundCourseTDPanel;

		private dfPanel mainPanel;
		/// <summary>
		/// Prefab that bindGeoSounds instantiates once per geo sound to make a list row.
		/// </summary>
		public dfControl SoundCourseGeoSoundsListElementPrefab;
	
		/// <summary>
		/// Rows in this panel carry their rank as ZOrder = rank - 1, which UpdateGeoSoundOrder and
		/// SelectGeoSoundFromMap read back.
		/// </summary>
		private dfScrollPanel geoSoundScrollPanel;
		public dfScrollPanel GeoSoundScrollPanel
		{
			get
			{
				return geoSoundScrollPanel;
			}
		}

		//
		// Current selected sound course
		//
		private CDataMonoSoundCourse currentMonoSoundCourse;
		/// <summary>
		/// Assigned only by the control-based OpenSoundCoursePanel overload; EndSelectFromMap and
		/// StopLinkGeoSoundFromMap reopen the panel from it.
		/// </summary>
		public CDataMonoSoundCourse CurrentMonoSoundCourse
		{
			get
			{
				return currentMonoSoundCourse;
			}
		}

		/// <summary>
		/// Working copy of the course on screen; every server call here is addressed by its doi.
		/// </summary>
		private CDataSoundCourse currentSoundCourse;

		/// <summary>
		/// Called with the current course when the panel closes; overloads that receive no callback
		/// set it to null.
		/// </summary>
		private SoundCoursePanelDelegate soundCoursePanelDelegate;

		/// <summary>
		/// Buffer for the OnGUI text area, seeded from the description each time the edit panel
		/// opens.
		/// </summary>
		private string tempEditedSoundCourseDescription;
		
		public dfButton EndSelectFromMapButton;
		
		/// <summary>
		/// Map markers keyed by course rank starting at 1; rebuilt from the list rows by
		/// SelectGeoSoundFromMap.
		/// </summary>
		private Dictionary<int,Marker> geoMarkers;
		public Dictionary<int,Marker> GeoMarkers
		{
			get
			{
				return geoMarkers;
			}
		}
		/// <summary>
		/// Rank that the next geo sound linked from the map receives; it is advanced only after a
		/// link succeeds.
		/// </summary>
		private int nextGeoRank;
		
		/// <summary>
		/// Marker whose link or unlink request is awaiting its callback; a second request sent
		/// before the first returns overwrites it.
		/// </summary>
		private Marker selectedMarker;

		/// <summary>
		/// Kept between CreateSoundCourse and its callback so that the new doi can be stored on it.
		/// </summary>
		private CDataSoundCourse tempSoundCourse;

		/// <summary>
		/// Entries are keyed by the panel GameObject name, so the two panels need distinct names or
		/// the second registration replaces the first.
		/// </summary>
		private void InitLocalization()
		{
			currentLanguage[this.goPanel.name] = Language.fr;
			ListDfButtons[this.goPanel.name] = new Dictionary<string, LabelID>();
			ListDfButtons[this.goPanel.name]["CloseButton"] = LabelID.CLOSE;
			ListDfButtons[this.goPanel.name]["NbViewButton"] = LabelID.VIEWS;

			ListDfButtons[this.goPanel.name]["GeoSoundTitle"] = LabelID.SOUNDSTITLE;
			ListDfButtons[this.goPanel.name]["OwnerTitle"] = LabelID.AUTHOR;
			ListDfButtons[this.goPanel.name]["DescriptionTitle"] = LabelID.DESCRIPTION;
			ListDfButtons[this.goPanel.name]["DateTitle"] = LabelID.PUBLISHEDDATE;

			currentLanguage[this.goSoundCourseTDPanel.name] = Language.fr;
			ListDfButtons[this.goSoundCourseTDPanel.name] = new Dictionary<string, LabelID>();
			ListDfButtons[this.goSoundCourseTDPanel.name]["CloseButton"] = LabelID.CLOSE;
			ListDfButtons[this.goSoundCourseTDPanel.name]["UpdateButton"] = LabelID.OK;
			ListDfButtons[this.goSoundCourseTDPanel.name]["TitleTitle"] = LabelID.TITLE;
			ListDfButtons[this.goSoundCourseTDPanel.name]["DescriptionTitle"] = LabelID.DESCRIPTION;

			ListDfLabels[this.goSoundCourseTDPanel.name] = new Dictionary<string, LabelID>();
			ListDfLabels[this.goSoundCourseTDPanel.name]["Title"] = LabelID.SOUNDCOURSEEDITTITLE;
		}

		public override void Init()
		{
			// Localization is registered before the panel lookups, and the edit panel starts
			// hidden.
			InitLocalization();

			this.mainPanel = this.goPanel.GetComponent<dfPanel>();
			this.geoSoundScrollPanel = this.mainPanel.Find<dfScrollPanel>("GeoSoundsScrollPanel");
			this.goSoundCourseTDPanel.SetActive(false);
			// Re-lays out the edit panel whenever the device orientation changes.
			CGuiCameraHelper.Instance.OnOrientationChanged += ()=>
			{
				computeSizeAndPosition(goSoundCourseTDPanel);
			};
			this.EndSelectFromMapButton.enabled = false;
			navigControl = new CNavigControl();
		}

		public override void DispatchEvent(EVENTS.GameEvent e)
		{
			// Only events whose target is this class name are handled; other targets and unlisted
			// event types fall through with no effect.
			if(e.target == typeof(CGuiSoundCourse).Name)
			{
				switch (e.gameEvent) 
				{
					case EVENTS.GameEventType.OpenSoundCoursePanel:
						// The event control is cast to bool and used as the owner flag, so this
						// event must carry a bool or the cast throws.
						this.OpenSoundCoursePanel((bool)e.control);
						break;
					case EVENTS.GameEventType.CloseSoundCoursePanel:
						this.CloseSoundCoursePanel();
						break;
					case EVENTS.GameEventType.EditSoundCoursePicture:
						this.EditSoundCoursePicture();
						break;

					case EVENTS.GameEventType.OpenSoundCourseTDPanel:
						this.OpenSoundCourseTDPanel();
						break;
					case EVENTS.GameEventType.CloseSoundCourseTDPanel:
						this.CloseSoundCourseTDPanel();
						break;
					case EVENTS.GameEventType.UpdateSoundCourseTD:
						this.UpdateSoundCourseTD();
						break;

					case EVENTS.GameEventType.DeleteSoundCourse:
						break;

					case EVENTS.GameEventType.OpenGeoSoundPanel:
						this.OpenGeoSoundPanel(e.control);
						break;
					case EVENTS.GameEventType.ToggleFavorites:
						this.ToggleFavorites(e.control);
						break;

					case EVENTS.GameEventType.UnlinkGeoSound:
						// Passing true routes the unlink through a confirmation panel first.
						this.UnlinkGeoSound(true,e.control);
						break;
					case EVENTS.GameEventType.LinkGeoSound:
						this.LinkGeoSound(e.control);
						break;

					case EVENTS.GameEventType.OpenGeoSoundSelector:
						this.OpenGeoSoundSelector();
						break;

					case EVENTS.GameEventType.RefreshNavigationPanel:
						break;
						
					case EVENTS.GameEventType.FindLocationOnTheMap:
						this.FindLocationOnTheMap(e.control);
						break;
						
					case EVENTS.GameEventType.UpdateGeoSoundOrder:
						this.UpdateGeoSoundOrder();
						break;	
					
					case EVENTS.GameEventType.SelectGeoSoundFromMap:
						this.SelectGeoSoundFromMap(e.control);
						break;
					case EVENTS.GameEventType.OpenGeoSoundSoundCloudResource:
						break;
					case EVENTS.GameEventType.CloseGeoSoundSoundCloudResource:
						break;
					case EVENTS.GameEventType.UpdateGeoSoundSoundCloudResource:
						break;
					case EVENTS.GameEventType.CheckGeoSoundSoundCloudResource:
						break;
				}
			}
		}
		
		/// <summary>
		/// Leaves map-selection mode, reopens the panel for the stored course, clears the drawn
		/// path and disables the end button.
		/// </summary>
		public void EndSelectFromMap()
		{
			IxnoTor.Instance.SelectGeoSoundFromMapMode = false;
			this.OpenSoundCoursePanel(this.CurrentMonoSoundCourse);
			IxnoTor.Instance.GetComponent<CGuiGeoSound>().ResetSoundCoursePath();
			this.EndSelectFromMapButton.enabled = false;
		}
		
		/// <summary>
		/// Enters map-selection mode from the current list. For example, rows with ZOrder 0, 1 and
		/// 2 become markers keyed 1, 2 and 3, and nextGeoRank ends at 4, the rank the next map link
		/// will use.
		/// </summary>
		public void SelectGeoSoundFromMap(dfControl control)
		{
			CGuiGeoSound gui = IxnoTor.Instance.GetComponent<CGuiGeoSound>();
			gui.ResetSoundCoursePath();
			// Marker updates stay paused while markers are created and ranked, and resume just
			// before the path is drawn.
			gui.StopMarkerUpdate = true;

			if(this.geoMarkers != null)
			{
				this.geoMarkers.Clear();
			}
			else
			{	
				this.geoMarkers = new Dictionary<int, Marker>();
			}
			this.nextGeoRank = 1;

			for(int i=0;i<this.geoSoundScrollPanel.Controls.Count;i++)
			{
				CDataMonoGeoSound geoSound = this.geoSoundScrollPanel.Controls[i].GetComponent<CDataMonoGeoSound>();
				Marker m = CGeoSoundMarker.SearchGeoSoundMarker(geoSound.doi);
				// A geo sound with no marker on the map gets a temporary one built from its row
				// data.
				if(m == null)
				{
					// Create temporary GeoSound marker
					CDataGeoSound tmpGeoSound = new CDataGeoSound();
					tmpGeoSound = tmpGeoSound.Init<CDataMonoGeoSound,CDataGeoSound>(geoSound);
					m = CGeoSoundMarker.Instance.CreateGeoSoundMarker(tmpGeoSound);
					UnityEngine.Debug.Log("Marker loaded");
				}

				// Add throws on a duplicate key, so two rows sharing a ZOrder stop the loop here.
				geoMarkers.Add(this.geoSoundScrollPanel.Controls[i].ZOrder + 1, m);

				// Update local rank
				nextGeoRank = this.geoSoundScrollPanel.Controls[i].ZOrder + 1;
				m.MarkerRank = this.geoSoundScrollPanel.Controls[i].ZOrder + 1;
				m.MarkerLinkedToSoundCourse = true;
			}

			if(geoMarkers.Count > 0)
			{
				geoMarkers.OrderBy(key => key.Key);
				nextGeoRank++;
			}
		
			IxnoTor.Instance.SelectGeoSoundFromMapMode = true;
			// Closing through CloseSoundCoursePanel also saves the row order for an owner and
			// fires any stored close callback.
			this.CloseSoundCoursePanel();
			this.EndSelectFromMapButton.enabled = true;
			EVENTS.CEvents.instance.Raise( new EVENTS.GameEvent(EVENTS.GameEventType.Close, "CGuiSoundCourseList", control));
			gui.StopMarkerUpdate = false;
			gui.DisplaySoundCoursePath(geoMarkers);

			if(geoMarkers.Count > 0)
			{
				// Jump to first GeoSound of list
				Marker m = geoMarkers[geoMarkers.Keys.First()];
				CDataMonoGeoSound firstGeoSoundMarked = m.GetComponent<CDataMonoGeoSound>();
				IxnoTor.Instance.GetComponent<CLocation>().JumpToPosition(firstGeoSoundMarked.longitude,firstGeoSoundMarked.latitude);
			}
		}
		
		/// <summary>
		/// Linear scan of geoMarkers by doi; returns null when nothing matches and throws if
		/// geoMarkers has not been built yet.
		/// </summary>
		public Marker SearchGeoSoundMarker(string doi)
		{
			foreach(Marker m in geoMarkers.Values)
			{
				CDataMonoGeoSound geoSound = m.GetComponent<CDataMonoGeoSound>();
				if(geoSound.doi == doi)
				{
					return m;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Sends the link at nextGeoRank and remembers the marker; the rank is only used locally
		/// once the callback confirms success.
		/// </summary>
		public void LinkGeoSoundFromMap(CDataMonoGeoSound dataMonoGeoSound,Marker m)
		{
			if(dataMonoGeoSound != null)
			{
				CSoundCourse.Instance.linkGeoSound(
					this.currentSoundCourse.doi,
					dataMonoGeoSound.doi,
					this.nextGeoRank,
					LinkGeoSoundFromMapDelegate);
				selectedMarker = m;
			}
		}
		
		/// <summary>
		/// On success the marker is stored under nextGeoRank, nextGeoRank is advanced and the path
		/// is redrawn. On error nothing changes and selectedMarker is kept.
		/// </summary>
		private void LinkGeoSoundFromMapDelegate(string action, Dictionary<string,object> j)
		{
			if(!this.guiError.CheckAndDisplayError(action))
			{
				if(selectedMarker != null)
				{
					UnityEngine.Debug.Log("Add: " + nextGeoRank);
					selectedMarker.MarkerRank = nextGeoRank;
					this.geoMarkers.Add(nextGeoRank,selectedMarker);
					selectedMarker.MarkerLinkedToSoundCourse = true;
					nextGeoRank++;
					CGuiGeoSound gui = IxnoTor.Instance.GetComponent<CGuiGeoSound>();
					gui.DisplaySoundCoursePath(geoMarkers);
				}
				selectedMarker = null;
			}
		}

		public void UnLinkGeoSoundFromMap(CDataMonoGeoSound dataMonoGeoSound,Marker m)
		{
			if(dataMonoGeoSound != null)
			{
				CSoundCourse.Instance.unlinkGeoSound(
						this.currentSoundCourse.doi,
						dataMonoGeoSound.doi,
						UnLinkGeoSoundFromMapDelegate);
				selectedMarker = m;
			}
		}
		/// <summary>
		/// On success the marker is removed under its own rank, and the remaining keys are
		/// renumbered for the server. For example, keys 1, 2 and 4 are sent as ranks 1, 2 and 3 in
		/// that order, while geoMarkers keeps its old keys.
		/// </summary>
		private void UnLinkGeoSoundFromMapDelegate(string action, Dictionary<string,object> j)
		{
			if(!this.guiError.CheckAndDisplayError(action))
			{
				if(selectedMarker != null)
				{
					UnityEngine.Debug.Log("Remove: " + selectedMarker.MarkerRank);
					this.geoMarkers.Remove(selectedMarker.MarkerRank);
					selectedMarker.MarkerLinkedToSoundCourse = false;
					
					Dictionary<int,string> tempSortListGeoSounds = new Dictionary<int, string>();
					List<int> keys = this.geoMarkers.Keys.ToList();
					keys.Sort();
					int rank = 1;
					foreach(int key in keys)
					{
						tempSortListGeoSounds.Add(rank, this.geoMarkers[key].MarkerDoi);
						rank++;
					}
					CSoundCourse.Instance.updateGeoSoundOrder(this.currentSoundCourse.doi,tempSortListGeoSounds.Values.ToArray(),UpdateGeoSoundOrderDelegate);
					
					CGuiGeoSound gui = IxnoTor.Instance.GetComponent<CGuiGeoSound>();
					gui.ResetSoundCoursePath();
					gui.DisplaySoundCoursePath(geoMarkers);
				}
				selectedMarker = null;
			}
		}

		/// <summary>
		/// Reopens the panel through the CGuiSoundCourse component on IxnoTor. Unlike
		/// EndSelectFromMap, it leaves EndSelectFromMapButton as it is.
		/// </summary>
		public void StopLinkGeoSoundFromMap()
		{
			IxnoTor.Instance.SelectGeoSoundFromMapMode = false;
			CGuiSoundCourse guiSoundCourse = IxnoTor.Instance.GetComponent<CGuiSoundCourse>();
			guiSoundCourse.OpenSoundCoursePanel(guiSoundCourse.CurrentMonoSoundCourse);
			IxnoTor.Instance.GetComponent<CGuiGeoSound>().ResetSoundCoursePath();
		}

		/// <summary>
		/// Edit mode binds into the edit fields only. View mode also sets the thumbnail URL and
		/// enables the picture-change sprite just for the owner.
		/// </summary>
		private void bindSoundCourse(ref CDataSoundCourse soundCourseData,ref dfPanel soundCoursePanel,bool editmode,bool ownermode)
		{
			if(editmode)
			{
				CData.BindEditData<CDataSoundCourse>(soundCourseData,ref soundCoursePanel);
			}
			else
			{
				CData.BindData<CDataSoundCourse>(soundCourseData,ref soundCoursePanel);

				soundCoursePanel.Find<dfWebSprite>("Bind_picture").URL = soundCourseData.thumbpicture;
				soundCoursePanel.Find<dfSprite>("UpdatePicture").enabled = ownermode;
			}
		}
		
		/// <summary>
		/// Does nothing when scrollPanel is null. Each row gets its own CDataMonoGeoSound copy of
		/// the data and a width that fills the panel minus its horizontal padding.
		/// </summary>
		private void bindGeoSounds(ref List<CDataGeoSound> geoSounds,ref dfScrollPanel scrollPanel,dfControl prefab,bool editmode,bool ownermode)
		{
			if(scrollPanel != null)
			{
				foreach(CDataGeoSound GeoSoundData in geoSounds)
				{
					dfPanel GeoSoundPanel = UnityEngine.Object.Instantiate(prefab) as dfPanel;
					GeoSoundPanel.gameObject.AddComponent<CDataMonoGeoSound>().Init<CDataGeoSound,CDataMonoGeoSound>(GeoSoundData);
					scrollPanel.AddControl(GeoSoundPanel);
					// Rank 1 maps to ZOrder 0, so rows are stacked in course order.
					GeoSoundPanel.ZOrder = GeoSoundData.geosoundrank-1;
					GeoSoundPanel.Width = scrollPanel.Width-scrollPanel.ScrollPadding.horizontal;

					GeoSoundPanel.Find<dfLabel>("GeoLabel").Text = GeoSoundData.title;
					GeoSoundPanel.Find<dfLabel>("GeoAuthor").Text = GeoSoundData.owner;
						
					dfCheckbox favoritesCheckbox = GeoSoundPanel.Find<dfCheckbox>("FavoritesCheckbox");
					
					if(favoritesCheckbox != null)
					{
						// Events are muted while the checkbox state is set, so binding does not
						// trigger ToggleFavorites; a non-empty favoriteDoi means the geo sound is
						// already a favourite.
						favoritesCheckbox.GetComponent<CButton>().ignoreEvents = true;
						favoritesCheckbox.IsChecked = (String.IsNullOrEmpty(GeoSoundData.favoriteDoi) == false);
						favoritesCheckbox.GetComponent<CButton>().ignoreEvents = false;
					}

				}
				// Reset runs once, after every row has been added.
				scrollPanel.Reset();
			}
		}
		
		/// <summary>
		/// Copies the paging counts from the response before binding; on error the list stays as it
		/// was cleared.
		/// </summary>
		private void bindSoundCourseGeoSound(string action,List<CDataGeoSound> geoSounds,CNavigControlInfo controlInfo)
		{
			if(!this.guiError.CheckAndDisplayError(action))
			{
				navigControl.nbitem = controlInfo.nbitem;
				navigControl.nbpage = controlInfo.nbpage;
				navigControl.currentpage = controlInfo.currentpage;
				this.bindGeoSounds(ref geoSounds,ref this.geoSoundScrollPanel,this.SoundCourseGeoSoundsListElementPrefab,true,true);
			}
		}
		
		public void CreateSoundCourse()
		{
			tempSoundCourse = CSoundCourse.Instance.CreateDefaultSoundCourseData();
			CSoundCourse.Instance.createSoundCourse(tempSoundCourse,CreateSoundCourseDelegate);
		}
		
		/// <summary>
		/// The response must hold "soundcourse_doi"; the new course opens only after it has been
		/// stored on tempSoundCourse.
		/// </summary>
		public void CreateSoundCourseDelegate(string action , Dictionary<string,object> j)
		{
			if(!this.guiError.CheckAndDisplayError(action))
			{
				tempSoundCourse.doi = (string)j["soundcourse_doi"];
				this.OpenSoundCoursePanel(tempSoundCourse);
			}
		}

		public void OpenGeoSoundSelector()
		{
			IxnoTor.Instance.GetComponent<CGuiGeoSoundSelector>().OpenGeoSoundSelectorPanel(this.geoSoundScrollPanel,GeoSoundSelectorSelectDelegate,GeoSoundSelectorCloseDelegate);
		}
		
		public void GeoSoundSelectorSelectDelegate(CDataMonoGeoSound geoSound)
		{
			this.LinkGeoSound(geoSound);
		}
		
		/// <summary>
		/// Reloads the list from the server with the same paging as OpenSoundCoursePanel, so links
		/// made in the selector show up.
		/// </summary>
		public void GeoSoundSelectorCloseDelegate()
		{
			CSoundCourse SoundCourse = CSoundCourse.Instance;
			CGuiDialog.clearScrollPanel(this.geoSoundScrollPanel);
			this.navigControl.itemperpage = 0;
			this.navigControl.page = 1;
			this.navigControl.orderby = String.Empty;
			SoundCourse.listGeoSound(this.currentSoundCourse.doi,this.bindSoundCourseGeoSound,this.navigControl);
		}
		
		/// <summary>
		/// The description buffer is seeded before opening; binding happens only if OpenPanel
		/// reports that the panel opened.
		/// </summary>
		public void OpenSoundCourseTDPanel()
		{
			tempEditedSoundCourseDescription = this.currentSoundCourse.description;
			if(OpenPanel(this.goSoundCourseTDPanel))
			{
				dfPanel GeoSoundCoursePanel = this.goSoundCourseTDPanel.GetComponent<dfPanel>();
				this.bindSoundCourse(ref this.currentSoundCourse,ref GeoSoundCoursePanel,true,true);
			}
		}
		
		public void CloseSoundCourseTDPanel()
		{
			ClosePanel(this.goSoundCourseTDPanel);
		}	
		
		/// <summary>
		/// Edited fields are copied into currentSoundCourse before the request is sent, so the
		/// local copy holds them even if the update fails.
		/// </summary>
		public void UpdateSoundCourseTD()
		{
			dfPanel GeoSoundCoursePanel = this.goSoundCourseTDPanel.GetComponent<dfPanel>();
			CData.BindEditData<CDataSoundCourse>(ref GeoSoundCoursePanel,this.currentSoundCourse);
			CSoundCourse.Instance.updateSoundCourse(this.currentSoundCourse.doi,this.currentSoundCourse,this.UpdateSoundCourseTDDelegate);
		}
		
		/// <summary>
		/// On success the main panel is rebound in view mode with the current owner flag, and the
		/// edit panel closes.
		/// </summary>
		private void UpdateSoundCourseTDDelegate(string action , Dictionary<string,object> j)
		{
			if(!this.guiError.CheckAndDisplayError(action))
			{
				dfPanel GeoSoundCoursePanel = this.goPanel.GetComponent<dfPanel>();
				this.bindSoundCourse(ref this.currentSoundCourse,ref GeoSoundCoursePanel,false,CUserRights.IsOwner(ref this.currentSoundCourse));
				this.CloseSoundCourseTDPanel();
			}
		}
		
		/// <summary>
		/// While the edit panel is active, an immediate-mode text area is drawn over the
		/// description textbox each frame and its text is copied back, so UpdateSoundCourseTD reads
		/// it. GameObject.Find needs an object named BindEdit_description to exist then.
		/// </summary>
		private void OnGUI()
		{
			if (this.goSoundCourseTDPanel.activeInHierarchy)
			{
				Transform field = GameObject.Find ("BindEdit_description").transform;

				tempEditedSoundCourseDescription = GUI.TextArea (field.GetComponent<dfTextbox>().GetScreenRect(), tempEditedSoundCourseDescription);
				field.GetComponent<dfTextbox>().Text = tempEditedSoundCourseDescription;
			}
		}
		
		//
		// Methods to handle sound course picture upload
		//
		public void EditSoundCoursePicture()
		{
			// Reset runs before the handlers are attached. A picked image starts
			// LoadPictureTexture, and a cancel does nothing.
			AndroidMediaBrowser.MediaBrowser<AndroidMediaBrowser.Image>.Reset ();

			AndroidMediaBrowser.MediaBrowser<AndroidMediaBrowser.Image>.OnPicked += (AndroidMediaBrowser.Image image) => {
				StartCoroutine(LoadPictureTexture(image));
			};
			AndroidMediaBrowser.MediaBrowser<AndroidMediaBrowser.Image>.OnPickCanceled += () => {
			};
			AndroidMediaBrowser.ImageBrowser.Pick();
		}

		/// <summary>
		/// Uploads from a file path; null or empty paths are ignored.
		/// </summary>
		private void UploadPicture(string pathToFile)
		{
			if((pathToFile != null) && (pathToFile != String.Empty))
			{
				CSoundCourse.Instance.updateSoundCoursePicture(this.currentSoundCourse.doi,pathToFile,UploadPictureDelegate);
			}
		}
		/// <summary>
		/// The waiting panel is closed before the error check, so it closes on failure too. Escaped
		/// "\/" sequences in the returned URLs are turned back into "/".
		/// </summary>
		private void UploadPictureDelegate(string action , Dictionary<string,object> j)
		{
			Globals.waiting.ClosePanel(null);
			if(!this.guiError.CheckAndDisplayError(action))
			{
				this.currentSoundCourse.picture = j["soundcourse_picture"].ToString().Replace("\\/","/");
				this.currentSoundCourse.thumbpicture = j["soundcourse_thumbpicture"].ToString().Replace("\\/","/");
				dfPanel GeoSoundCoursePanel = this.goPanel.GetComponent<dfPanel>();
				GeoSoundCoursePanel.Find<dfWebSprite>("Bind_picture").URL = this.currentSoundCourse.thumbpicture;
			}
		}

		/// <summary>
		/// The picked image is scaled to 300 by 300 and sent as PNG bytes. The waiting panel opens
		/// only on this path and is closed by UploadPictureDelegate; a missing texture shows an
		/// error instead.
		/// </summary>
		private IEnumerator LoadPictureTexture(AndroidMediaBrowser.Image image){
			yield return StartCoroutine (image.LoadTexture (null));
	
			if (image.Texture != null) {
				Globals.waiting.SetWaitingMessage("Chargement en cours").OpenPanel();
				CTextureScale.Bilinear (image.Texture, 300, 300);
				byte[] imageData = image.Texture.EncodeToPNG();
				CSoundCourse.Instance.updateSoundCoursePicture(this.currentSoundCourse.doi,imageData,UploadPictureDelegate);
			} else {
				this.guiError.DisplayError("ERROR_invalid_imageselected");
			}
		}
		
		private void OpenGeoSoundPanel(dfControl control)
		{
			IxnoTor.Instance.GetComponent<CGuiGeoSound>().OpenGeoSoundPanel(control, OpenGeoSoundPanelDelegate);
		}
		
		/// <summary>
		/// After the geo sound panel reports back, the matching row is found by doi and refreshed.
		/// </summary>
		private void OpenGeoSoundPanelDelegate(CDataGeoSound geoSound)
		{
			this.UpdateGeoSoundControl(CGuiDialog.SearchGeoSoundControl(this.geoSoundScrollPanel, geoSound.doi), geoSound);
		}
		
		/// <summary>
		/// The checkbox has already flipped when this runs: unchecked deletes the favourite by its
		/// favoriteDoi, checked creates one. Row data lives on the checkbox's parent.
		/// </summary>
		private void ToggleFavorites(dfControl control)
		{
			CDataMonoGeoSound dataMonoGeoSound = control.Parent.GetComponent<CDataMonoGeoSound>();
			
			if(dataMonoGeoSound != null)
			{
				dfCheckbox checkbox = (dfCheckbox)control;
				if(checkbox.IsChecked == false)
				{
					CUserFavorites.Instance.deleteUserFavorites(dataMonoGeoSound.favoriteDoi, dataMonoGeoSound.doi, ToggleFavoritesDelegate);
				}
				else
				{
					CUserFavorites.Instance.createUserFavorites(dataMonoGeoSound.doi, ToggleFavoritesDelegate);
				}
			}	
		}
		private void ToggleFavoritesDelegate(Dictionary<string,object> j)
		{
			// A failed favourite change shows its error, which also clears it.
			this.guiError.CheckAndDisplayError("createUserFavorites");
			this.guiError.CheckAndDisplayError("deleteUserFavorites");
		}

		private void LinkGeoSound(dfControl control)
		{
			CDataMonoGeoSound dataMonoGeoSound = control.Parent.GetComponent<CDataMonoGeoSound>();
			this.LinkGeoSound(dataMonoGeoSound);
		}

		/// <summary>
		/// Links with rank 0 and leaves the local list untouched; the selector close callback
		/// reloads the list.
		/// </summary>
		public void LinkGeoSound(CDataMonoGeoSound dataMonoGeoSound)
		{
			if(dataMonoGeoSound != null)
			{
				int rank = 0;
				CSoundCourse.Instance.linkGeoSound(this.currentSoundCourse.doi,dataMonoGeoSound.doi,rank,LinkGeoSoundDelegate);
			}
		}
		private void LinkGeoSoundDelegate(string action, Dictionary<string,object> j)
		{
			if(!this.guiError.CheckAndDisplayError(action))
			{
				
			}
		}

		/// <summary>
		/// With the flag set, only the confirmation opens, receiving this method as its callback.
		/// Otherwise the row is removed at once, without waiting for the server response.
		/// </summary>
		private void UnlinkGeoSound(bool flagDisplayConfPanel,dfControl control)
		{
			CDataMonoGeoSound dataMonoGeoSound = control.Parent.GetComponent<CDataMonoGeoSound>();
			
			if(flagDisplayConfPanel == true)
			{
				CGuiConfirmation guiConfirmation = IxnoTor.Instance.GetComponent<CGuiConfirmation>();
				guiConfirmation.OpenConfirmationPanel(MessageID.MESS_unlinkgeosound,control,UnlinkGeoSound);
			}
			else if(dataMonoGeoSound != null)
			{
				CSoundCourse.Instance.unlinkGeoSound(this.currentSoundCourse.doi,dataMonoGeoSound.doi,UnlinkGeoSoundDelegate);
				this.geoSoundScrollPanel.RemoveControl(control.Parent);
			}
		}
		private void UnlinkGeoSoundDelegate(string action, Dictionary<string,object> j)
		{
			if(!this.guiError.CheckAndDisplayError(action))
			{
			}
		}
		
		/// <summary>
		/// Uses the base ClosePanel rather than CloseSoundCoursePanel, so no order is saved and no
		/// close callback fires, then closes the course list.
		/// </summary>
		private void FindLocationOnTheMap(dfControl control)
		{
			CDataMonoGeoSound dataMonoGeoSound = control.Parent.GetComponent<CDataMonoGeoSound>();
					
			GameObject.Find("IxnoTor").GetComponent<CLocation>().JumpToPosition(dataMonoGeoSound.longitude, dataMonoGeoSound.latitude);
			IxnoTor.Instance.GetComponent<CGuiGeoSound>().MarkerDirty = true;
			this.ClosePanel();
			EVENTS.CEvents.instance.Raise( new EVENTS.GameEvent(EVENTS.GameEventType.Close, "CGuiSoundCourseList", control));
		}
		
		/// <summary>
		/// Collects each row's doi keyed by ZOrder and sends them when at least one row exists; a
		/// duplicate ZOrder makes Add throw.
		/// </summary>
		public void UpdateGeoSoundOrder()
		{
			Dictionary<int,string> tempSortListGeoSounds = new Dictionary<int, string>();
			for(int i=0;i<this.geoSoundScrollPanel.Controls.Count;i++)
			{
				CDataMonoGeoSound dataMonoGeoSound = this.geoSoundScrollPanel.Controls[i].GetComponent<CDataMonoGeoSound>();
				tempSortListGeoSounds.Add(this.geoSoundScrollPanel.Controls[i].ZOrder, dataMonoGeoSound.doi);
			}
			if(tempSortListGeoSounds.Count > 0)
			{
				tempSortListGeoSounds.OrderBy(key => key.Key);
				CSoundCourse.Instance.updateGeoSoundOrder(this.currentSoundCourse.doi,tempSortListGeoSounds.Values.ToArray(),UpdateGeoSoundOrderDelegate);
			}
		}
		private void UpdateGeoSoundOrderDelegate(string action, Dictionary<string,object> j)
		{
			if(!this.guiError.CheckAndDisplayError(action))
			{
				
			}
		}
		
		/// <summary>
		/// Shows the given course as is and drops any close callback.
		/// </summary>
		public void OpenSoundCoursePanel(CDataSoundCourse soundCourse)
		{
			this.currentSoundCourse = soundCourse;
			
			soundCoursePanelDelegate = null;

			OpenSoundCoursePanel(CUserRights.IsOwner(ref this.currentSoundCourse));
		}

		/// <summary>
		/// Rebuilds the working copy from currentMonoSoundCourse and drops any close callback.
		/// </summary>
		public void OpenSoundCoursePanel()
		{
			this.currentSoundCourse = new CDataSoundCourse().Init<CDataMonoSoundCourse,CDataSoundCourse>(currentMonoSoundCourse);
			
			soundCoursePanelDelegate = null;

			OpenSoundCoursePanel(CUserRights.IsOwner(ref this.currentSoundCourse));
		}
		
		/// <summary>
		/// The row's parent must carry CDataMonoSoundCourse; otherwise nothing opens and the
		/// callback is not stored.
		/// </summary>
		public void OpenSoundCoursePanel(dfControl control,SoundCoursePanelDelegate callback)
		{
			this.currentMonoSoundCourse = control.Parent.GetComponent<CDataMonoSoundCourse>();
		
			if(this.currentMonoSoundCourse != null)
			{
					this.currentSoundCourse = new CDataSoundCourse().Init<CDataMonoSoundCourse,CDataSoundCourse>(this.currentMonoSoundCourse);
					this.soundCoursePanelDelegate = callback;

					OpenSoundCoursePanel(CUserRights.IsOwner(ref this.currentSoundCourse));
			}
		}
		
		/// <summary>
		/// Every overload ends here. It clears map modes, the drawn path and the old rows, then
		/// binds the course and requests the list from page 1 with no ordering. Add, add-from-map
		/// and edit controls are enabled only for the owner.
		/// </summary>
		public void OpenSoundCoursePanel(bool ownermode)
		{
			CSoundCourse SoundCourse = CSoundCourse.Instance;
			CGuiGeoSound GuiGeoSound = IxnoTor.Instance.GetComponent<CGuiGeoSound>();
			GuiGeoSound.ResetSoundCoursePath();
			IxnoTor.Instance.DisplaySoundCoursePathMode = false;
			IxnoTor.Instance.SelectGeoSoundFromMapMode = false;

			CGuiDialog.clearScrollPanel(this.geoSoundScrollPanel);

			if(OpenPanel())
			{
				this.bindSoundCourse(ref this.currentSoundCourse,ref this.mainPanel,false,ownermode);
				this.mainPanel.Find<dfButton>("AddButton").enabled = CUserRights.IsOwner(this.currentSoundCourse);
				this.mainPanel.Find<dfButton>("AddFromMapButton").enabled = CUserRights.IsOwner(this.currentSoundCourse);

				this.mainPanel.Find<dfSprite>("EditNPSE").enabled = CUserRights.IsOwner(this.currentSoundCourse);

				this.navigControl.itemperpage = 0;
				this.navigControl.page = 1;
				this.navigControl.orderby = String.Empty;
				
				SoundCourse.listGeoSound(this.currentSoundCourse.doi,this.bindSoundCourseGeoSound,this.navigControl);
			}
		}
		
		/// <summary>
		/// The owner's row order is saved before the panel closes; the stored callback then
		/// receives the course.
		/// </summary>
		public void CloseSoundCoursePanel()
		{
			if(CUserRights.IsOwner(ref this.currentSoundCourse)){
				this.UpdateGeoSoundOrder();
			}
			ClosePanel();

			if(this.soundCoursePanelDelegate != null)
			{
				this.soundCoursePanelDelegate(this.currentSoundCourse);
			}
		}
		
		/// <summary>
		/// A null control, meaning no matching row, is ignored; otherwise the row data and its
		/// title label are replaced.
		/// </summary>
		private void UpdateGeoSoundControl(dfControl control,CDataGeoSound geoSound)
		{
			if(control != null)
			{
				control.GetComponent<CDataMonoGeoSound>().Init<CDataGeoSound,CDataMonoGeoSound>(geoSound);
				control.Find<dfLabel>("GeoLabel").Text = geoSound.title;
			}
		}
	}	
}
