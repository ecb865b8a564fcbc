/*
 * Runs the geosound dialog and the geosound markers on the map. DispatchEvent routes UI events to
 * handlers that bind the held geosound into the main panel or one of three edit panels, load and
 * play its audio, and send checkbox, text, picture and sound changes to server managers. Their
 * callbacks update currentGeoSound and rebind the main panel, so a geosound must be opened before
 * any edit or toggle is used. Update starts a periodic channel listing, and LoadMarkersDelegate
 * creates or refreshes markers, measures each one's distance from the user and loads nearby sounds
 * nearest first. EndInit must set map before any marker or creation code runs.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;
using UnitySlippyMap;

namespace IXNOTOR
{
	/// <summary>
	/// One dialog component that owns the main geosound panel, its text/type, file and stream edit
	/// panels, and the timed refresh of map markers for the current channel.
	/// </summary>
	public class CGuiGeoSound : CGuiDialog
	{
		public GameObject goGeoSoundTDPanel;
        public GameObject goGeoSoundSoundCloudPanel;
        public GameObject goGeoSoundSoundPanel;
        public GameObject soundRecorderPanelPrefab;
        private GameObject soundRecorderPanel;
	    /// <summary>
	    /// Path of a picked or recorded sound file, read by UpdateGeoSoundSoundResource only when
	    /// libraryMode is false.
	    /// </summary>
	    private string _filePath;

		/// <summary>
		/// Null until EndInit runs; the marker, creation and course-path methods dereference it.
		/// </summary>
		private Map map = null;
		/// <summary>
		/// The marker's data component as found by a click or a control; currentGeoSound below is a
		/// separate CDataGeoSound built from it with Init, or taken from a server reply.
		/// </summary>
		private CDataMonoGeoSound		currentMonoGeoSound = null;
		private CDataGeoSound			currentGeoSound = null;
		private Marker					currentMarker = null;
		private CDataChannel			currentChannel = null;
		/// <summary>
		/// Called with currentGeoSound when the main panel closes; only the control-based
		/// OpenGeoSoundPanel overload sets it, and the other entry points clear it or leave it as
		/// it is.
		/// </summary>
		private GeoSoundPanelDelegate	geoSoundPanelDelegate = null;
		/// <summary>
		/// Seconds between marker refreshes; Init replaces this default with the configured
		/// setting.
		/// </summary>
		private float 					markerRefreshPeriod = 10;
		private float 					markerNextActionTime;
		/// <summary>
		/// Forces a refresh on the next Update whatever the timer says; server callbacks set it
		/// after changes that affect markers.
		/// </summary>
		private bool 					markerDirty = false;
		private bool 					displaySoundCourse = false;
		private string 					soundCourseToBeDisplayedDoi;
		/// <summary>
		/// While true, the marker loops in LoadMarkersDelegate and ProtectMarkers stop early;
		/// UpdateGeoSoundCoordinates and FreeMarkers hold it during their work.
		/// </summary>
		private bool 					stopMarkerUpdate = false;
		/// <summary>
		/// Raised by bindGeoSound while it sets checkbox states in code, so the Toggle handlers
		/// fired by those changes return without calling the server.
		/// </summary>
		private bool                    bindMode = false;
		/// <summary>
		/// Working copy of the description edited through the IMGUI text area in OnGUI;
		/// OpenGeoSoundTDPanel seeds it.
		/// </summary>
		private string tempEditedGeoSoundDescription;
		public AnimationCurve attenuationCurve;

		// Geosound properties
		public CDataMonoGeoSound CurrentMonoGeoSound { get { return currentMonoGeoSound; } }
		public CDataGeoSound CurrentGeoSound { get { return currentGeoSound; } }
		public Marker CurrentMarker { get { return currentMarker; } }
		public CDataChannel CurrentChannel { get { return currentChannel; } set { currentChannel = value; } }
		public bool MarkerDirty { get { return markerDirty; } set { markerDirty = value; } }
		public bool DisplaySoundCourse { get { return displaySoundCourse; } set { displaySoundCourse = value; } }
		public string SoundCourseToBeDisplayedDoi { get { return soundCourseToBeDisplayedDoi; } set { soundCourseToBeDisplayedDoi = value; } }
		public bool StopMarkerUpdate { get { return stopMarkerUpdate; } set { stopMarkerUpdate = value; } }
		/// <summary>
		/// Set by WaitForSound once a clip is attached; ToggleSound does nothing and
		/// CloseGeoSoundPanel skips Stop while it is false.
		/// </summary>
		private bool soundready = false;
		private bool soundLoading = false;
		/// <summary>
		/// Set by CloseGeoSoundPanel so a WaitForSound still downloading disposes its request
		/// instead of attaching a clip; cleared before each new load.
		/// </summary>
		private bool stopSoundLoading = false;
        private bool isCached = false;
		/// <summary>
		/// Remember a marker whose own playback ToggleSound paused, so CloseGeoSoundPanel can
		/// resume it.
		/// </summary>
		private bool flagMarkerPaused = false;
		private Marker markerPaused = null;
        /// <summary>
        /// True after a sound library pick; it makes UpdateGeoSoundSoundResource send
        /// selectedSoundDoi instead of uploading _filePath.
        /// </summary>
        private bool libraryMode = false;
        private string selectedSoundDoi;
        /// <summary>
        /// The geosound being created, kept until the create reply supplies its doi.
        /// </summary>
        private CDataGeoSound tempGeoSound;
	    /// <summary>
	    /// Number of due refresh ticks that found a listing still in progress; see Update.
	    /// </summary>
	    private int countDelayed;
		// Initialize GUI elements
		private void InitLocalization() {

			// Init
			currentLanguage [goPanel.name] = Language.fr;
			// Each panel gets its own dictionaries keyed by its GameObject name, mapping child
			// control names to label IDs, so two panels with the same name would share one entry.
			ListDfButtons [goPanel.name] = new Dictionary<string, LabelID> ();

			ListDfButtons [goPanel.name] ["CloseButton"] = LabelID.CLOSE;
			ListDfButtons [goPanel.name] ["DescriptionTitle"] = LabelID.DESCRIPTION;
		    ListDfButtons[goPanel.name]["SoundTypeTitle"] = LabelID.SOUNDTYPE;
            ListDfButtons[goPanel.name]["SoundTitle"] = LabelID.SOURCE;
            ListDfButtons[goPanel.name]["FileNameTitle"] = LabelID.FILE;
            ListDfButtons [goPanel.name] ["RadiusTitle"] = LabelID.RADIUS;
			ListDfButtons [goPanel.name] ["NbViewTitle"] = LabelID.VIEWS;
			ListDfButtons [goPanel.name] ["DateTitle"] = LabelID.CREATIONDATE;
			ListDfButtons [goPanel.name] ["OwnerTitle"] = LabelID.AUTHOR; 
			ListDfButtons [goPanel.name] ["BorneLabel"] = LabelID.BOUNDARY; 
			ListDfButtons[goPanel.name]["InSituLabel"] = LabelID.INSITU;
            ListDfButtons[goPanel.name]["GeoLocTitle"] = LabelID.COORDINATES;

			ListDfLabels [goPanel.name] = new Dictionary<string, LabelID> ();

			ListDfLabels [goPanel.name] ["PublishedLabel"] = LabelID.PUBLISHED; 

			// GeoSoundTD
			currentLanguage [goGeoSoundTDPanel.name] = Language.fr;
			ListDfButtons [goGeoSoundTDPanel.name] = new Dictionary<string, LabelID> ();

			ListDfButtons [goGeoSoundTDPanel.name] ["CloseButton"] = LabelID.CLOSE;
			ListDfButtons [goGeoSoundTDPanel.name] ["UpdateButton"] = LabelID.OK;
            ListDfButtons[goGeoSoundTDPanel.name]["TypeTitle"] = LabelID.TYPE;
			ListDfButtons [goGeoSoundTDPanel.name] ["DescriptionTitle"] = LabelID.DESCRIPTION;
            ListDfButtons[goGeoSoundTDPanel.name]["TitleTitle"] = LabelID.TITLE;
            ListDfButtons [goGeoSoundTDPanel.name] ["AuthorTitle"] = LabelID.AUTHOR; 
			ListDfButtons [goGeoSoundTDPanel.name] ["CuratorTitle"] = LabelID.CURATOR; 
			ListDfButtons [goGeoSoundTDPanel.name] ["LatitudeTitle"] = LabelID.LATITUDETITLE; 
			ListDfButtons [goGeoSoundTDPanel.name] ["LongitudeTitle"] = LabelID.LONGITUDETITLE;

			ListDfLabels [goGeoSoundTDPanel.name] = new Dictionary<string, LabelID> ();

			ListDfLabels [goGeoSoundTDPanel.name] ["Title"] = LabelID.SOUNDTITLE; 
            
            // GeoSoundSoundCloud
            currentLanguage[goGeoSoundSoundCloudPanel.name] = Language.fr;
            ListDfButtons[goGeoSoundSoundCloudPanel.name] = new Dictionary<string, LabelID>();

            ListDfButtons[goGeoSoundSoundCloudPanel.name]["CloseButton"] = LabelID.CLOSE;
            ListDfButtons[goGeoSoundSoundCloudPanel.name]["UpdateButton"] = LabelID.OK;
            ListDfButtons[goGeoSoundSoundCloudPanel.name]["URLTitle"] = LabelID.URL;
            ListDfButtons[goGeoSoundSoundCloudPanel.name]["ResultTitle"] = LabelID.TITLE;
            ListDfButtons[goGeoSoundSoundCloudPanel.name]["TypeTitle"] = LabelID.TYPE;

            ListDfLabels[goGeoSoundSoundCloudPanel.name] = new Dictionary<string, LabelID>();

            ListDfLabels[goGeoSoundSoundCloudPanel.name]["Title"] = LabelID.SOUNDTITLE;

            // GeoSoundSound
            currentLanguage[goGeoSoundSoundPanel.name] = Language.fr;
            ListDfButtons[goGeoSoundSoundPanel.name] = new Dictionary<string, LabelID>();

            ListDfButtons[goGeoSoundSoundPanel.name]["CloseButton"] = LabelID.CLOSE;
            ListDfButtons[goGeoSoundSoundPanel.name]["UpdateButton"] = LabelID.OK;
            ListDfButtons[goGeoSoundSoundPanel.name]["URLTitle"] = LabelID.URL;
            ListDfButtons[goGeoSoundSoundPanel.name]["TypeTitle"] = LabelID.TYPE;
            ListDfButtons[goGeoSoundSoundPanel.name]["ResultTitle"] = LabelID.TITLE;

            ListDfLabels[goGeoSoundSoundPanel.name] = new Dictionary<string, LabelID>();

            ListDfLabels[goGeoSoundSoundPanel.name]["Title"] = LabelID.SOUNDTITLE;
        }
        
		/// <summary>
		/// InitLocalization runs first because it reads the panel names. The three edit panels then
		/// start hidden, and each subscribes its own handler so it is laid out again when the
		/// screen orientation changes.
		/// </summary>
		public override void Init() {
			InitLocalization ();
        
			// GeoSoundTD
			goGeoSoundTDPanel.SetActive(false);
			CGuiCameraHelper.Instance.OnOrientationChanged += delegate() {
				computeSizeAndPosition(goGeoSoundTDPanel);
            };

            // GeoSoundSoundCloud
            goGeoSoundSoundCloudPanel.SetActive(false);
            CGuiCameraHelper.Instance.OnOrientationChanged += delegate ()
            {
                computeSizeAndPosition(goGeoSoundSoundCloudPanel);
            };

            // GeoSoundSound
            goGeoSoundSoundPanel.SetActive(false);
            CGuiCameraHelper.Instance.OnOrientationChanged += delegate ()
            {
                computeSizeAndPosition(goGeoSoundSoundPanel);
            };
            // With the next action time set to now, the first Update after launch is already due
            // and starts a refresh.
            markerRefreshPeriod = SettingsManager.GetValueFloat(Settings.MAP_MARKER_REFRESHPERIOD);
            markerNextActionTime = Time.time;
		}

		public void EndInit() {
			// The map singleton is only read here; marker, creation and course-path code all need
			// it afterwards.
			map = UnitySlippyMap.Map.Instance;
		}
        
        /// <summary>
        /// Only events whose target is this class's name are handled; other targets and unlisted
        /// event types are ignored.
        /// </summary>
        public override void DispatchEvent(EVENTS.GameEvent e) 
		{
			if (e.target == typeof(CGuiGeoSound).Name) 
			{
                switch (e.gameEvent)
                {
                    case EVENTS.GameEventType.OpenGeoSoundPanel:
						// For this event the control field carries the owner flag, so it is
						// unboxed as a bool.
						OpenGeoSoundPanel((bool)e.control);
                        break;
                    case EVENTS.GameEventType.CloseGeoSoundPanel:
                        CloseGeoSoundPanel();
                        break;
					case EVENTS.GameEventType.TogglePublished:
						// The event's control is the published checkbox; the checkbox state, not
						// the true passed here, decides the new value.
						TogglePublished(e.control, true);
						break;
					case EVENTS.GameEventType.OpenGeoSoundTDPanel:
						OpenGeoSoundTDPanel();
						break;
					case EVENTS.GameEventType.EditGeoPicture:
						EditPicture();
						break;
					case EVENTS.GameEventType.CloseGeoSoundTDPanel:
						CloseGeoSoundTDPanel();
						break;
					case EVENTS.GameEventType.UpdateGeoSoundTD:
						UpdateGeoSoundTD();
						break;
                    case EVENTS.GameEventType.OpenGeoSoundSoundCloudResource:
                        OpenGeoSoundSoundCloudResource();
                        break;
                    case EVENTS.GameEventType.CloseGeoSoundSoundCloudResource:
                        CloseGeoSoundSoundCloudResource();
                        break;
                    case EVENTS.GameEventType.CheckGeoSoundSoundCloudResource:
                        CheckGeoSoundSoundCloudResource();
                        break;
                    case EVENTS.GameEventType.UpdateGeoSoundSoundCloudResource:
                        UpdateGeoSoundSoundCloudResource();
                        break;
                    case EVENTS.GameEventType.OpenGeoSoundSoundResource:
                        OpenGeoSoundSoundResource();
                        break;
                    case EVENTS.GameEventType.CloseGeoSoundSoundResource:
                        CloseGeoSoundSoundResource();
                        break;
                    case EVENTS.GameEventType.UpdateGeoSoundSoundResource:
                        UpdateGeoSoundSoundResource();
                        break;
                    case EVENTS.GameEventType.ToggleSound:
					    ToggleSound();
                        break;
                    case EVENTS.GameEventType.BrowseSound:
					    BrowseSound();
					    break;
                    case EVENTS.GameEventType.BrowseMicrophone:
                        BrowseMicrophone();
					    break;
                    case EVENTS.GameEventType.BrowseLibrary:
                        BrowseLibrary();
					    break;

				}
            }
        }

        /// <summary>
        /// The main panel shows the share sprite only for published, non-boundary items of the
        /// geosound class (see bindGeoSound).
        /// </summary>
        public void ShareGeoSoundOnFacebook() 
		{
			CSocialSharer.ShareGeoSoundOnFacebook(currentGeoSound);
		}

        #region GEOSOUND SOUND -------------------------------------------------------------------------

		/// <summary>
		/// Coroutine that starts a download and stops waiting as soon as the request is done, has
		/// passed 8% progress, or is cancelled. For example, at progress 0.05 it yields another
		/// frame, and at 0.08 it goes on. The clip is then taken as streamed MPEG audio that is not
		/// 3D and attached to the panel's AudioSource, so playback can begin before the download
		/// ends.
		/// </summary>
		private IEnumerator WaitForSound(string soundFile)
		{
            soundready = false;
            soundLoading = true;

            WWW www = new WWW (soundFile);
            while(www != null && !www.isDone && www.progress < 0.08f && !stopSoundLoading) {
                yield return null;
            }

            // A cancelled load disposes the request and leaves soundready false, so the play
            // sprite stays hidden.
            if(stopSoundLoading) {
                www.Dispose();
            } else { 

                AudioClip clip = www.GetAudioClip(false, true, AudioType.MPEG);
                dfPanel geoSoundPanel = goPanel.GetComponent<dfPanel>();
                // The AudioSource is looked up by its hierarchy path each time, so the panel
                // object must keep the name GeoSoundPanel with a Container child.
                GameObject go = GameObject.Find("GeoSoundPanel/Container/AudioSource");
                AudioSource audio = go.GetComponent<AudioSource> ();
                audio.clip = clip;

                soundready = true;
                geoSoundPanel.Find<dfSprite>("AudioSource").IsVisible = true;
            }
        }

		/// <summary>
		/// Play/pause for the panel's clip, active only once soundready is set. Pausing also stops
		/// and resets the tween on the audio object.
		/// </summary>
		private void ToggleSound()
		{
			GameObject go = GameObject.Find("GeoSoundPanel/Container/AudioSource");
			AudioSource audio = go.GetComponent<AudioSource> ();
			if(soundready) {
				if(audio.isPlaying) {
                    go.GetComponent<dfTweenFloat>().Stop();
                    go.GetComponent<dfTweenFloat>().Reset();
                    audio.Pause();
				} else {
					// Before the panel plays, a marker already playing the same doi is paused and
					// remembered, so the two don't sound together and CloseGeoSoundPanel can
					// restart it.
					Marker marker = CGeoSoundMarker.SearchGeoSoundMarker(currentGeoSound.doi);
					if(marker != null && marker.IsPlaying())
					{ 
						flagMarkerPaused = true;
						markerPaused = marker;
						marker.Pause();
					}
                    go.GetComponent<dfTweenFloat>().Play();
                    audio.Play();
				}
			}
		}
        #endregion

		#region GEOSOUND STATUS ---------------------------------------------------------------------


		/// <summary>
		/// Sends the checkbox state as 1 or 0 for the current geosound's doi. The bindMode guard
		/// keeps bindGeoSound's own checkbox updates from sending a request.
		/// </summary>
		public void TogglePublished(dfControl control, bool value)
		{
			if (bindMode)
				return;

			if (currentGeoSound != null) 
			{
				dfCheckbox checkbox = (dfCheckbox)control;
			    CGeoSound.Instance.setGeoSoundPublished(currentGeoSound.doi, checkbox.IsChecked ? 1 : 0, TogglePublishedDelegate);
			}
		}

		private void TogglePublishedDelegate(string action, Dictionary<string, object> j) {
            if (!guiError.CheckAndDisplayError(action))
			{
				// On success the markers are flagged dirty, so the next Update refreshes them
				// without waiting for the timer.
				IxnoTor.Instance.GetComponent<CGuiGeoSound>().MarkerDirty = true;
            }
		}

		/// <summary>
		/// Same pattern as TogglePublished for the boundary flag; bindGeoSound enables this
		/// checkbox only for pro users who own the geosound.
		/// </summary>
		public void ToggleBorne(dfControl control, bool value)
		{
			if (bindMode)
				return;

			if (currentGeoSound != null) 
			{
				dfCheckbox checkbox = (dfCheckbox)control;
				CGeoSound.Instance.setGeoSoundBorne(currentGeoSound.doi, checkbox.IsChecked ? 1 : 0, ToggleBorneDelegate);
			}
		}

		private void ToggleBorneDelegate(string action, Dictionary<string, object> j) {
            if (!guiError.CheckAndDisplayError(action))
            {
                MarkerDirty = true;
            }
        }

		/// <summary>
		/// Same pattern for the in-situ flag; a successful reply flags the markers for an early
		/// refresh.
		/// </summary>
		public void ToggleInSitu(dfControl control, bool value)
		{
			if (bindMode)
				return;

			if (currentGeoSound != null) 
			{
				dfCheckbox checkbox = (dfCheckbox)control;
				CGeoSound.Instance.setGeoSoundInSitu(currentGeoSound.doi, checkbox.IsChecked ? 1 : 0, ToggleInSituDelegate);
			}
		}
		
		private void ToggleInSituDelegate(string action, Dictionary<string, object> j) {
            if (!guiError.CheckAndDisplayError(action))
            {
                MarkerDirty = true;
            }
		}

		/// <summary>
		/// An unchecked box deletes the favorite with the stored favoriteDoi; a checked box creates
		/// one, and its reply supplies the new favoriteDoi.
		/// </summary>
		public void ToggleFavorites(dfControl control, bool value)
		{
			if (bindMode)
				return;

			if (currentGeoSound != null) 
			{
				dfCheckbox checkbox = (dfCheckbox)control;
				// Remove favorite
				if (!checkbox.IsChecked) 
				{
                    CUserFavorites.Instance.deleteUserFavorites(currentGeoSound.favoriteDoi, currentGeoSound.doi, DeleteFavoritesDelegate);
				} 
				// Add favorite
				else 
				{
					CUserFavorites.Instance.createUserFavorites(currentGeoSound.doi, CreateFavoritesDelegate);
				}
			}
		}
		
		/// <summary>
		/// This callback gets no action name, so the error is looked up by the fixed name of the
		/// create request.
		/// </summary>
		private void CreateFavoritesDelegate(Dictionary<string, object> j) {
            if (!guiError.CheckAndDisplayError("createUserFavorites")) 
			{
                // Storing the returned favorite doi lets a later uncheck delete it and lets
                // bindGeoSound show the box as checked.
                currentGeoSound.favoriteDoi = (string)j["favorites_doi"];
			}
		}
		
		private void DeleteFavoritesDelegate(Dictionary<string, object> j) {
            if (!guiError.CheckAndDisplayError("deleteUserFavorites")) 
			{
                currentGeoSound.favoriteDoi = string.Empty;
			}
		}

		#endregion

		#region BIND ---------------------------------------------

		/// <summary>
		/// Fills a panel from the geosound in one of two modes. Edit mode binds the fields to edit
		/// controls and fills the type dropdown. View mode binds the display fields and the
		/// picture, writes the type label and author, starts the sound load, and sets sharing,
		/// edit-rights and status checkbox states from ownership.
		/// </summary>
		private void bindGeoSound(ref CDataGeoSound geoSoundData, ref dfPanel geoSoundPanel, bool editmode, bool ownermode)
    	{
			if (editmode) {
			    // Writes the data into edit controls; UpdateGeoSoundTD reads them back with the
			    // overload that takes the panel first.
			    CData.BindEditData<CDataGeoSound>(geoSoundData, ref geoSoundPanel);
                dfDropdown geoSoundType = geoSoundPanel.Find<dfDropdown>("BindEdit_geoSoundType");
                geoSoundType.Items = new string [5] { CLabel.getLabel(LabelID.SOUNDTYPE_STEREO), CLabel.getLabel(LabelID.SOUNDTYPE_BALISE), CLabel.getLabel(LabelID.SOUNDTYPE_DIRECTIONNEL), CLabel.getLabel(LabelID.SOUNDTYPE_AMBIENT), CLabel.getLabel(LabelID.SOUNDTYPE_ZONE)};
                // The dropdown index is the enum value, so the item order must match GeoSoundType;
                // a type past the list (message, binaural) selects nothing.
                geoSoundType.SelectedIndex = ((int)geoSoundData.geoSoundType < geoSoundType.Items.Length) ? (int)geoSoundData.geoSoundType : -1;
            } else {
			    CData.BindData<CDataGeoSound>(geoSoundData, ref geoSoundPanel);

                // Thumb picture
                geoSoundPanel.Find<dfWebSprite>("Bind_picture").URL = geoSoundData.thumbpicture;

                // AudioSource
                geoSoundPanel.Find<dfSprite>("AudioSource").IsVisible = false;
                
                // The type checks run in order and the first match wins; a type with no branch
                // shows the generic other label.
                dfButton geoSoundType = geoSoundPanel.Find<dfButton>("SoundTitle");
                if(geoSoundType != null) {
                    if(geoSoundData.geoSoundType == GeoSoundType.balise) {
                        geoSoundType.Text = CLabel.getLabel(LabelID.SOUNDTYPE_BALISE);
                    } else if(geoSoundData.geoSoundType == GeoSoundType.stereo) {
                        geoSoundType.Text = CLabel.getLabel(LabelID.SOUNDTYPE_DIRECTIONNEL);
                    } else if(geoSoundData.geoSoundType == default(GeoSoundType)) {
                        geoSoundType.Text = CLabel.getLabel(LabelID.SOUNDTYPE_STEREO);
                    } else if (geoSoundData.geoSoundType == GeoSoundType.ambient) {
                        geoSoundType.Text = CLabel.getLabel(LabelID.SOUNDTYPE_AMBIENT);
                    } else if (geoSoundData.geoSoundType == GeoSoundType.zone) {
                        geoSoundType.Text = CLabel.getLabel(LabelID.SOUNDTYPE_ZONE);
                    } else if (geoSoundData.geoSoundType == GeoSoundType.message) {
		                geoSoundType.Text = CLabel.getLabel(LabelID.SOUNDTYPE_MESSAGE);
	                } else if (geoSoundData.geoSoundType == GeoSoundType.binaural) {
                        geoSoundType.Text = CLabel.getLabel(LabelID.SOUNDTYPE_BINAURAL);
	                } else {
                        geoSoundType.Text = CLabel.getLabel(LabelID.SOUNDTYPE_OTHER);
				    }
                }

				// Owner
                if(!string.IsNullOrEmpty(geoSoundData.author)) { geoSoundPanel.Find<dfLabel>("Bind_owner").Text = geoSoundData.author; } 

				// Sound
				GameObject go = GameObject.Find("GeoSoundPanel/Container/AudioSource");
		
				// A new load first clears the cancel flag, since a previous close leaves it set
				// and would stop this download at once.
				if(geoSoundData.hasSound) {
					stopSoundLoading = false;
                    // Apply cache management
                    CFileCacheManager fileCacheManager = CFileCacheManager.Instance;
                    isCached = fileCacheManager.IsFileCached(geoSoundData.soundFile) ;

                    // A cached sound loads from the cache's WWW path; otherwise the remote
                    // soundFile is used.
                    String soundFile = (!isCached) ? geoSoundData.soundFile : fileCacheManager.GetWWWFileCachePath(geoSoundData.soundFile);

                    StartCoroutine (WaitForSound (soundFile));
				} else {
				    // Without a sound the clip is cleared and soundready reset, so ToggleSound
				    // does nothing and the play sprite stays hidden.
				    AudioSource audio = go.GetComponent<AudioSource> ();
                    audio.clip = null;
                    soundready = false;
				}

                // Sharing is offered only for published geosounds that are not boundaries and
                // whose class is geosound.
                if(geoSoundData.published && !geoSoundData.borne && geoSoundData.geoSoundClass == GeoSoundClass.geosound) {
                    geoSoundPanel.Find<dfSprite>("ShareGeoSoundOnFacebook").IsVisible = true;
                } else {
                    geoSoundPanel.Find<dfSprite>("ShareGeoSoundOnFacebook").IsVisible = false;
                }

				// Rights
				if (!ownermode) {
					geoSoundPanel.Find<dfSprite> ("UpdatePicture").enabled = false;
					geoSoundPanel.Find<dfSprite> ("EditNPSE").enabled = false;
					geoSoundPanel.Find<dfSprite> ("EditSoundCloudSound").enabled = false;
                    geoSoundPanel.Find<dfSprite> ("EditMp3Sound").enabled = false;

				} else {
					geoSoundPanel.Find<dfSprite> ("EditNPSE").enabled = true;
					geoSoundPanel.Find<dfSprite> ("EditSoundCloudSound").enabled = true;
					geoSoundPanel.Find<dfSprite> ("UpdatePicture").enabled = true;
					geoSoundPanel.Find<dfSprite> ("EditMp3Sound").enabled = true;
				}

				// Status
				dfCheckbox geoSoundPublished = geoSoundPanel.Find<dfCheckbox> ("PublishedCheckbox");
				dfCheckbox geoSoundFavorites = geoSoundPanel.Find<dfCheckbox> ("FavoriteCheckbox");
				dfCheckbox geoSoundBorne = geoSoundPanel.Find<dfCheckbox> ("BorneCheckbox");
				dfCheckbox geoSoundInSitu = geoSoundPanel.Find<dfCheckbox> ("InSituCheckbox");
				
				// While this flag is up, setting IsChecked below can fire the Toggle handlers, and
				// they return without calling the server; it is lowered once all states are set.
				bindMode = true;
				if (ownermode) {
					geoSoundPanel.Find<dfSprite>("ShareGeoSoundButton").enabled = true;
					geoSoundPublished.enabled = true;
					geoSoundPanel.Find<dfLabel> ("PublishedLabel").enabled = true;
					geoSoundPublished.IsChecked = geoSoundData.published;
					geoSoundInSitu.enabled = true;
					geoSoundPanel.Find<dfLabel> ("InSituLabel").enabled = true;
					geoSoundInSitu.IsChecked = geoSoundData.insitu;
					// Only pro users can see or change the boundary flag; for others the box is
					// disabled and its checked state is not updated.
					if (CUser.Instance.isUserPro) {
						geoSoundBorne.enabled = true;
						geoSoundPanel.Find<dfLabel>("BorneLabel").enabled = true;
						geoSoundBorne.IsChecked = geoSoundData.borne;
					} else {
						geoSoundBorne.enabled = false;
						geoSoundPanel.Find<dfLabel>("BorneLabel").enabled = false;
					}
					geoSoundFavorites.enabled = true;
					// The favorite box is checked whenever a favorite doi is stored, that is, when
					// favoriteDoi is not an empty string.
					geoSoundFavorites.IsChecked = (geoSoundData.favoriteDoi == string.Empty) ? false : true;
				} else {
					geoSoundPanel.Find<dfSprite>("ShareGeoSoundButton").enabled = false;
					geoSoundPublished.enabled = false;
					geoSoundPanel.Find<dfLabel> ("PublishedLabel").enabled = false;
					geoSoundFavorites.enabled = false;
					geoSoundBorne.enabled = false;
					geoSoundPanel.Find<dfLabel>("BorneLabel").enabled = false;
					geoSoundInSitu.enabled = false;
					geoSoundPanel.Find<dfLabel> ("InSituLabel").enabled = false;
				}
				bindMode = false;

			}
		}
		
		#endregion

        #region GEOSOUND SOUND RESOURCE -------------------------------------------------------------------------
        /// <summary>
        /// Resets the file panel: the source box is emptied, the title is prefilled, and Update
        /// stays disabled until SelectedSound, RecordedSound or SelectSoundLibrary supplies a
        /// source. This dropdown has six entries, one more than the other type lists, and its index
        /// is the enum value.
        /// </summary>
        public void OpenGeoSoundSoundResource()
        {
            dfPanel panel = goGeoSoundSoundPanel.GetComponent<dfPanel>();
            panel.Find<dfButton>("UpdateButton").Disable();
            panel.Find<dfTextbox>("BindEdit_soundfile").Text = string.Empty;
            panel.Find<dfTextbox>("BindEdit_soundfilename").Text = currentGeoSound.soundFileName;
            dfDropdown geoSoundType = panel.Find<dfDropdown>("BindEdit_geoSoundType");
            geoSoundType.Items = new string[6] { CLabel.getLabel(LabelID.SOUNDTYPE_STEREO), CLabel.getLabel(LabelID.SOUNDTYPE_BALISE), CLabel.getLabel(LabelID.SOUNDTYPE_DIRECTIONNEL), CLabel.getLabel(LabelID.SOUNDTYPE_AMBIENT), CLabel.getLabel(LabelID.SOUNDTYPE_ZONE), CLabel.getLabel(LabelID.SOUNDTYPE_MESSAGE)};
            geoSoundType.SelectedIndex = (int)currentGeoSound.geoSoundType;
            if (OpenPanel(goGeoSoundSoundPanel))
            {
            }
        }

        public void CloseGeoSoundSoundResource()
        {
            ClosePanel(goGeoSoundSoundPanel);
        }
        /// <summary>
        /// Makes the title editable and adds the recorder prefab under the UI root; RecordedSound
        /// is the method that accepts a recorded path and enables Update.
        /// </summary>
        public void BrowseMicrophone()
        {
            dfPanel panel = goGeoSoundSoundPanel.GetComponent<dfPanel>();
 	        panel.Find<dfTextbox>("BindEdit_soundfilename").IsInteractive = true;
            GameObject uiRoot = GameObject.Find("UI Root");
            dfGUIManager guiManager = uiRoot.GetComponent<dfGUIManager>();
            guiManager.AddPrefab(soundRecorderPanelPrefab);
        }

        /// <summary>
        /// Opens the Android audio picker after a reset; a picked file's path goes to
        /// SelectedSound, and a cancel does nothing.
        /// </summary>
        public void BrowseSound()
        {
            dfPanel panel = goGeoSoundSoundPanel.GetComponent<dfPanel>();
            panel.Find<dfTextbox>("BindEdit_soundfilename").IsInteractive = true;
            // Open file browser
            AndroidMediaBrowser.AudioBrowser.Reset();
            AndroidMediaBrowser.MediaBrowser<AndroidMediaBrowser.Audio>.OnPicked += (AndroidMediaBrowser.Audio audio) =>
            {
                SelectedSound(audio.Path);
            };
            AndroidMediaBrowser.MediaBrowser<AndroidMediaBrowser.Audio>.OnPickCanceled += () => { };
            AndroidMediaBrowser.AudioBrowser.Pick();
        }

	    /// <summary>
	    /// Null or empty paths are ignored. A real path leaves library mode, so the upload uses
	    /// _filePath, and enables Update.
	    /// </summary>
	    public void SelectedSound(string pathToFile)
	    {
            dfPanel panel = goGeoSoundSoundPanel.GetComponent<dfPanel>();
            if (pathToFile != null && pathToFile != string.Empty) {
                libraryMode = false;
                panel.Find<dfTextbox>("BindEdit_soundfile").Text = pathToFile;
                _filePath = pathToFile;
                panel.Find<dfButton>("UpdateButton").Enable();
            }
	    }

        /// <summary>
        /// Callback handed to the sound library panel. It shows the library file and title, keeps
        /// the library doi for the update request, enters library mode, and closes the library
        /// panel.
        /// </summary>
        public void SelectSoundLibrary(CDataMonoSoundLibrary sound)
        {
            dfPanel panel = goGeoSoundSoundPanel.GetComponent<dfPanel>();
            panel.Find<dfTextbox>("BindEdit_soundfile").Text = sound.soundFile;
            panel.Find<dfTextbox>("BindEdit_soundfilename").Text = sound.soundFileName;
            selectedSoundDoi = sound.doi;
            libraryMode = true;
            panel.Find<dfButton>("UpdateButton").Enable();
            IxnoTor.Instance.GetComponent<CGuiSoundLibrary>().CloseSoundLibraryPanel();
        }

	    /// <summary>
	    /// In library mode the title comes from the library entry, so the title box is made
	    /// read-only before the library panel opens.
	    /// </summary>
	    public void BrowseLibrary()
	    {

            dfPanel panel = goGeoSoundSoundPanel.GetComponent<dfPanel>();
            panel.Find<dfTextbox>("BindEdit_soundfilename").IsInteractive = false;
            IxnoTor.Instance.GetComponent<CGuiSoundLibrary>().OpenSoundLibraryPanel(SelectSoundLibrary);
	    }

        /// <summary>
        /// The box shows a recorded-file label rather than the path; the real path is kept in
        /// _filePath for the upload.
        /// </summary>
        public void RecordedSound(string pathToFile)
        {
            dfPanel panel = goGeoSoundSoundPanel.GetComponent<dfPanel>();
            if (pathToFile != null && pathToFile != string.Empty)
            {
                libraryMode = false;
                panel.Find<dfTextbox>("BindEdit_soundfile").Text = CLabel.getLabel(LabelID.NEWFILERECORDED);
                _filePath = pathToFile;
                panel.Find<dfButton>("UpdateButton").Enable();
            }
        }

	    /// <summary>
	    /// Chooses the source by mode: _filePath for picked or recorded files, or the box text in
	    /// library mode. A dropdown index that is not a defined GeoSoundType value falls back to
	    /// balise; for example, nothing selected gives -1, which becomes balise. An empty path
	    /// sends nothing; otherwise a waiting panel opens and the library or upload request goes
	    /// out.
	    /// </summary>
	    public void UpdateGeoSoundSoundResource() 
	    {
		    dfPanel panel = goGeoSoundSoundPanel.GetComponent<dfPanel>();
            string pathToFile = (!libraryMode) ? _filePath : panel.Find<dfTextbox>("BindEdit_soundfile").Text;
            string title = panel.Find<dfTextbox>("BindEdit_soundfilename").Text;
            int i = panel.Find<dfDropdown>("BindEdit_geoSoundType").SelectedIndex;
            GeoSoundType geoSoundType = (Enum.IsDefined(typeof (GeoSoundType), i)) ? (GeoSoundType) i : GeoSoundType.balise;

		    if (pathToFile == string.Empty) {
				return;
			}
		    Globals.waiting.SetWaitingMessage(CMessage.getMessage(MessageID.MESS_loadinginprogress)).OpenWaitingPanel();
            if (libraryMode)
            {
                Debug.Log("Lib mode: "+pathToFile);
                CGeoSound.Instance.updateGeoSoundSoundFileFromLibrary(currentGeoSound.doi, geoSoundType, selectedSoundDoi, UpdateGeoSoundSoundFileFromLibraryDelegate);
            }
            else
            {
                CGeoSound.Instance.updateGeoSoundSoundFile(currentGeoSound.doi, geoSoundType, title, pathToFile, UpdateGeoSoundSoundResourceDelegate);
            }
	    }

	    /// <summary>
	    /// Library variant of the reply; it closes the waiting panel first, even on error. On
	    /// success it merges the sound fields from the reply, clears the external source, parses
	    /// the type name without regard to case, rebinds the main panel in view mode (which reloads
	    /// the sound), closes the file panel and refreshes the marker's data.
	    /// </summary>
	    public void UpdateGeoSoundSoundFileFromLibraryDelegate(string action, Dictionary<string, object> j)
	    {
            Globals.waiting.ClosePanel();
            if (!guiError.CheckAndDisplayError(action))
            {
                CGeoSound.Instance.updateSoundFile(ref currentGeoSound, j);
                currentGeoSound.soundFileName = (string)j["geosound_soundfilename"];
                currentGeoSound.soundfilesource = string.Empty;
                currentGeoSound.externalsound = false;
                currentGeoSound.geoSoundType = (GeoSoundType)Enum.Parse(typeof(GeoSoundType), j["geosound_type"].ToString(), true);
                dfPanel panel = goPanel.GetComponent<dfPanel>();
                bindGeoSound(ref currentGeoSound, ref panel, false, CUserRights.IsOwner(ref currentGeoSound));
                CloseGeoSoundSoundResource();
                CGeoSoundMarker.Instance.UpdateMarkerData(currentGeoSound);
            }
        }

		/// <summary>
		/// Upload variant of the reply; it performs the same steps as the library variant above.
		/// </summary>
		public void UpdateGeoSoundSoundResourceDelegate(string action, Dictionary<string, object> j)
		{
            Globals.waiting.ClosePanel();
            if (!guiError.CheckAndDisplayError(action))
			{
				CGeoSound.Instance.updateSoundFile(ref currentGeoSound, j);
                currentGeoSound.soundFileName = (string)j["geosound_soundfilename"];
				currentGeoSound.soundfilesource = string.Empty;
		        currentGeoSound.externalsound = false;
				currentGeoSound.geoSoundType = (GeoSoundType)Enum.Parse(typeof(GeoSoundType), j["geosound_type"].ToString(), true);
                dfPanel panel = goPanel.GetComponent<dfPanel>();
                bindGeoSound(ref currentGeoSound, ref panel, false, CUserRights.IsOwner(ref currentGeoSound));
                CloseGeoSoundSoundResource();
                CGeoSoundMarker.Instance.UpdateMarkerData(currentGeoSound);
            }
		}
        #endregion

        #region GEOSOUND CLOUD SOUND -------------------------------------------------------------------------
        /// <summary>
        /// Resets the stream panel. Update stays disabled until
        /// CheckGeoSoundSoundCloudResourceDelegate has validated a URL, and the type index is the
        /// enum value.
        /// </summary>
        public void OpenGeoSoundSoundCloudResource()
        {
            dfPanel panel = goGeoSoundSoundCloudPanel.GetComponent<dfPanel>();
            panel.Find<dfButton>("UpdateButton").Disable();
            panel.Find<dfTextbox>("BindEdit_soundfilename").Text = currentGeoSound.soundFileName;
            panel.Find<dfTextbox>("BindEdit_soundcloudfile").Text = string.Empty;
            dfDropdown geoSoundType = panel.Find<dfDropdown>("BindEdit_geoSoundType");
            geoSoundType.Items = new string[5] { CLabel.getLabel(LabelID.SOUNDTYPE_STEREO), CLabel.getLabel(LabelID.SOUNDTYPE_BALISE), CLabel.getLabel(LabelID.SOUNDTYPE_DIRECTIONNEL), CLabel.getLabel(LabelID.SOUNDTYPE_AMBIENT), CLabel.getLabel(LabelID.SOUNDTYPE_ZONE)};
            geoSoundType.SelectedIndex = (int)currentGeoSound.geoSoundType;
            if (OpenPanel(goGeoSoundSoundCloudPanel))
            {
            }
        }

        public void CloseGeoSoundSoundCloudResource() 
		{
			ClosePanel(goGeoSoundSoundCloudPanel);
		}

        /// <summary>
        /// Sends the typed URL for validation; the reply handler fills in the stream title.
        /// </summary>
        public void CheckGeoSoundSoundCloudResource()
        {
            dfPanel panel = goGeoSoundSoundCloudPanel.GetComponent<dfPanel>();
            string url = panel.Find<dfTextbox>("BindEdit_soundcloudfile").Text;

            CGeoSound.Instance.checkSoundCloudFile(url, CheckGeoSoundSoundCloudResourceDelegate);
        }

        private void CheckGeoSoundSoundCloudResourceDelegate(string action, Dictionary<string, object> j)
        {
            if (!guiError.CheckAndDisplayError(action))
            {
                dfPanel panel = goGeoSoundSoundCloudPanel.GetComponent<dfPanel>();
                // A valid URL puts the returned stream title into the title box and enables
                // Update.
                panel.Find<dfTextbox>("BindEdit_soundfilename").Text = (string)j["stream_title"];
                panel.Find<dfButton>("UpdateButton").Enable();
            }
        }
        
        /// <summary>
        /// Uses the same balise fallback for undefined type indexes as the file panel; an empty URL
        /// sends nothing. No waiting panel is shown for this request.
        /// </summary>
        public void UpdateGeoSoundSoundCloudResource() 
        {
            dfPanel panel = goGeoSoundSoundCloudPanel.GetComponent<dfPanel>();
            string url = panel.Find<dfTextbox>("BindEdit_soundcloudfile").Text;
            string title = panel.Find<dfTextbox>("BindEdit_soundfilename").Text;
            int i = panel.Find<dfDropdown>("BindEdit_geoSoundType").SelectedIndex;
            GeoSoundType geoSoundType = (Enum.IsDefined(typeof (GeoSoundType), i)) ? (GeoSoundType) i : GeoSoundType.balise;
            if (url == string.Empty) {
                    return;
            }
            CGeoSound.Instance.updateSoundCloudFile(currentGeoSound.doi, geoSoundType, title, url, UpdateGeoSoundSoundCloudResourceDelegate);
        }

        /// <summary>
        /// On success the geosound becomes an external sound with the source returned by the
        /// server. The main panel is rebound, and the markers are flagged dirty instead of being
        /// updated directly.
        /// </summary>
        private void UpdateGeoSoundSoundCloudResourceDelegate(string action, Dictionary<string, object> j)
        {
            if (!guiError.CheckAndDisplayError(action))
            {
                CGeoSound.Instance.updateSoundFile(ref currentGeoSound, j);
                currentGeoSound.soundFileName = (string)j["geosound_soundfilename"];
                currentGeoSound.soundfilesource = (string)j["soundfilesource"];
                currentGeoSound.externalsound = true;
                currentGeoSound.geoSoundType = (GeoSoundType)Enum.Parse(typeof(GeoSoundType), j["geosound_type"].ToString(), true);
                dfPanel panel = goPanel.GetComponent<dfPanel>();
                bindGeoSound(ref currentGeoSound, ref panel, false, CUserRights.IsOwner(ref currentGeoSound));
                CloseGeoSoundSoundCloudResource();
                MarkerDirty = true;
            }
        }
        #endregion

        #region TD  -------------------------------------------------------------------------------------

		/// <summary>
		/// Copies the description into the IMGUI buffer before the panel opens, so OnGUI starts
		/// from the stored text. The panel is bound in edit mode, where the owner flag plays no
		/// part.
		/// </summary>
		public void OpenGeoSoundTDPanel()
		{
			tempEditedGeoSoundDescription = currentGeoSound.description;
			if (OpenPanel(goGeoSoundTDPanel))
            {
				dfPanel panel = goGeoSoundTDPanel.GetComponent<dfPanel>();
				bindGeoSound(ref currentGeoSound, ref panel, true, true);
            }
		}
		
		public void CloseGeoSoundTDPanel() 
		{
			ClosePanel(goGeoSoundTDPanel);
		}

	    /// <summary>
	    /// Reads the edited controls into currentGeoSound, whose description OnGUI keeps in sync
	    /// each frame, and sends the whole record to the server.
	    /// </summary>
	    public void UpdateGeoSoundTD() 
	    {
		    dfPanel panel = goGeoSoundTDPanel.GetComponent<dfPanel>();
            CData.BindEditData<CDataGeoSound>(ref panel, currentGeoSound);
			// The dropdown index is cast straight to the type, so the list order must follow the
			// enum; with nothing selected the type is kept.
			int i = panel.Find<dfDropdown>("BindEdit_geoSoundType").SelectedIndex;
			if (i >= 0) currentGeoSound.geoSoundType = (GeoSoundType)i;
			CGeoSound.Instance.updateGeoSound(currentGeoSound.doi, currentGeoSound, UpdateGeoSoundTDDelegate);
	    }

		/// <summary>
		/// On success the main panel is rebound in view mode with the edited values and the text
		/// panel closes; on error the text panel stays open.
		/// </summary>
		private void UpdateGeoSoundTDDelegate(string action, Dictionary<string, object> j)
		{
            if (!guiError.CheckAndDisplayError(action))
			{
				dfPanel panel = goPanel.GetComponent<dfPanel>();
                bindGeoSound(ref currentGeoSound, ref panel, false, CUserRights.IsOwner(ref currentGeoSound));
                CloseGeoSoundTDPanel();
			}
		}

	    /// <summary>
	    /// While the text panel is active and no object named ErrorPanel exists, an IMGUI text area
	    /// is drawn over the description box's screen rectangle, and its text is copied into the
	    /// box every frame. When that area has focus, the title and author boxes are unfocused, so
	    /// typed keys reach only one control.
	    /// </summary>
	    void OnGUI()
	    {
			if (goGeoSoundTDPanel.activeInHierarchy && GameObject.Find("ErrorPanel") == null)
			{
				dfPanel panel = goGeoSoundTDPanel.GetComponent<dfPanel>();
				dfTextbox textbox = panel.Find<dfTextbox>("BindEdit_description");
				GUI.SetNextControlName("DescriptionTextArea");
				tempEditedGeoSoundDescription = GUI.TextArea(textbox.GetScreenRect(), tempEditedGeoSoundDescription);
				textbox.Text = tempEditedGeoSoundDescription;
				if (GUI.GetNameOfFocusedControl() == "DescriptionTextArea")
				{
					panel.Find<dfTextbox>("BindEdit_title").Unfocus();
					panel.Find<dfTextbox>("BindEdit_author").Unfocus();
				}
			}
		}

		#endregion

		#region UPLOAD PICTURE ---------------------------------------------------------

		/// <summary>
		/// Opens the Android image picker after a reset; a picked image goes to LoadPictureTexture,
		/// and a cancel does nothing.
		/// </summary>
		public void EditPicture() {
			AndroidMediaBrowser.ImageBrowser.Reset();
			AndroidMediaBrowser.MediaBrowser<AndroidMediaBrowser.Image>.OnPicked += (AndroidMediaBrowser.Image image) =>
			{
				StartCoroutine(LoadPictureTexture(image));
			};
			AndroidMediaBrowser.MediaBrowser<AndroidMediaBrowser.Image>.OnPickCanceled += () => { };
			AndroidMediaBrowser.ImageBrowser.Pick();
		}

	    /// <summary>
	    /// Uploads a picture by file path; null or empty paths are ignored, and the waiting panel
	    /// opens only when a request is sent.
	    /// </summary>
	    private void UploadPicture(string pathToFile) 
	    {
		    if (pathToFile != null && pathToFile != string.Empty) {

				Globals.waiting.SetWaitingMessage (CMessage.getMessage (MessageID.MESS_loadinginprogress)).OpenWaitingPanel ();
				
				CGeoSound.Instance.updateGeoSoundPicture (currentGeoSound.doi, pathToFile, UploadPictureDelegate);
			}

	    }

		private void UploadPictureDelegate(string action, Dictionary<string, object> j) 
		{
            Globals.waiting.ClosePanel();

            if (!guiError.CheckAndDisplayError(action)) 
			{
                // The returned URLs have JSON-escaped slashes turned back to plain ones; for
                // example, a\/b.png becomes a/b.png.
                currentGeoSound.picture = j["geosound_picture"].ToString().Replace("\\/", "/");
                currentGeoSound.thumbpicture = j["geosound_thumbpicture"].ToString().Replace("\\/", "/");
                dfPanel panel = goPanel.GetComponent<dfPanel>();
                panel.Find<dfWebSprite>("Bind_picture").URL = currentGeoSound.thumbpicture;
			}
		}

		/// <summary>
		/// Waits for the picked image's texture to load, scales it to 300x300 with bilinear
		/// filtering, encodes it as PNG and uploads the bytes. A null texture shows an
		/// invalid-image error instead.
		/// </summary>
		private IEnumerator LoadPictureTexture (AndroidMediaBrowser.Image image)
		{
			yield return StartCoroutine(image.LoadTexture(null));
			
			if (image.Texture != null) {
				
				Globals.waiting.SetWaitingMessage ("Chargement en cours").OpenWaitingPanel ();
				
				CTextureScale.Bilinear (image.Texture, 300, 300);
				
				byte[] imageData = image.Texture.EncodeToPNG ();
				CGeoSound.Instance.updateGeoSoundPicture (currentGeoSound.doi, imageData, UploadPictureDelegate);
			} else {
				guiError.DisplayError ("ERROR_invalid_imageselected");
			}
		}
		#endregion

        #region CREATE GEOSOUND -------------------------------------------------------------------------

		/// <summary>
		/// Geosounds cannot be created on a public channel. On a private channel one is created
		/// directly; on any other channel the user's rights on the current channel are checked
		/// first.
		/// </summary>
		public void CreateGeoSound()
		{
			if (CChannel.Instance.isPublic) // Forbidden to store a GeoSound on a general channel
			{
                CGuiInformationMessage guiInformationMessage = IxnoTor.Instance.GetComponent<CGuiInformationMessage>();
                guiInformationMessage.OpenInformationMessagePanel(MessageID.MESS_notonyourchannel);
            } 
			else if (CChannel.Instance.isPrivate) 
			{

				createPrivateGeoSound();

			} 
			else // Add by default on last selected/created channel
			{
				Debug.Log("Has rights ?");
				CChannel.Instance.hasRights(CChannel.Instance.CurrentChannel.doi, CreateChannelGeoSound);
				
			}
		}

		private void createPrivateGeoSound() {
			// CenterWGS84 holds longitude at index 0 and latitude at index 1, the same order as
			// CoordinatesWGS84 in LoadMarkersDelegate, so the call passes index 1 and then index
			// 0.
			double[] latlon = map.CenterWGS84;
            
			tempGeoSound = CGeoSound.Instance.CreateDefaultGeoSoundData(latlon[1], latlon[0], 50);
			CGeoSound.Instance.createGeoSound(tempGeoSound, CreatePrivateGeoSoundDelegate);
		}
		
		/// <summary>
		/// The server's doi is stored into tempGeoSound before its marker is created.
		/// </summary>
		public void CreatePrivateGeoSoundDelegate(string action, Dictionary<string, object> j) 
		{
			if (!guiError.CheckAndDisplayError(action)) 
			{
				tempGeoSound.doi = (string)j["geosound_doi"];
	            CGeoSoundMarker.Instance.CreateGeoSoundMarker(tempGeoSound);
			}
		}

		/// <summary>
		/// Proceeds only when no error is recorded for hasRights and the reply's status converts to
		/// 1; any other status shows the no-rights message.
		/// </summary>
		private void CreateChannelGeoSound(Dictionary<string, object> j) {
		    if (!CError.Instance.IsError("hasRights")) {
		        if (Convert.ToInt32(j["status"]) == 1) {
		            double[] latlon = map.CenterWGS84;
                    
		            tempGeoSound = CGeoSound.Instance.CreateDefaultGeoSoundData(latlon[1], latlon[0], 50);
		            CGeoSound.Instance.createGeoSound(tempGeoSound, CreateChannelGeoSoundDelegate);

		        } else {

		            CGuiInformationMessage guiInformationMessage = IxnoTor.Instance.GetComponent<CGuiInformationMessage>();
		            guiInformationMessage.OpenInformationMessagePanel(MessageID.MESS_norightsonthischannel);   
		        }
		    }
		}
	    
	    /// <summary>
	    /// After the marker is created, the new geosound is linked to the current channel; the link
	    /// reply only reports errors.
	    /// </summary>
	    public void CreateChannelGeoSoundDelegate(string action, Dictionary<string, object> j) 
		{
			if (!guiError.CheckAndDisplayError(action)) 
			{
				tempGeoSound.doi = (string)j["geosound_doi"];
	            CGeoSoundMarker.Instance.CreateGeoSoundMarker(tempGeoSound);
			    CGuiChannelSelector guiChannelSelector = IxnoTor.Instance.GetComponent<CGuiChannelSelector>();

				CChannel.Instance.linkGeoSound(CChannel.Instance.CurrentChannel.doi, tempGeoSound.doi, linkGeoSoundDelegate);
			}
		}

	    private void linkGeoSoundDelegate(Dictionary<string, object> j)
	    {
			if (!guiError.CheckAndDisplayError("linkGeoSound")) 
			{
				
			}
	    }
        #endregion

        #region USER  ------------------------------------------------------------------------

        /// <summary>
        /// Viewing history is recorded in the background, so its error is cleared instead of shown.
        /// </summary>
        private void historyActionDelegate(Dictionary<string, object> j)
        {
			CError.Instance.ResetError("createUserHistory");
        }

		/// <summary>
		/// Same for the view counter: any error stored under the action is reset instead of shown.
		/// </summary>
		private void incGeoSoundViewDelegate(string action, Dictionary<string, object> j) {
		    CError.Instance.ResetError(action);
        }

        #endregion

        #region OPEN ------------------------------------------------------------------------

        /// <summary>
        /// Rebuilds currentGeoSound from the marker data last chosen by a click and clears any
        /// close callback before opening.
        /// </summary>
        public void OpenGeoSoundPanel() {
			currentGeoSound = new CDataGeoSound().Init<CDataMonoGeoSound, CDataGeoSound>(currentMonoGeoSound);
			geoSoundPanelDelegate = null;
			OpenGeoSoundPanel(CUserRights.IsOwner(ref currentGeoSound));
		}

        /// <summary>
        /// Fetches the geosound by doi; the reply opens the panel with the first result, and an
        /// empty result opens nothing.
        /// </summary>
        public void OpenGeoSoundPanel(string geosounddoi)
        {
            CGeoSound.Instance.getGeoSound(geosounddoi, OpenGeoSoundPanelDelegate);
        }

        private void OpenGeoSoundPanelDelegate(string action, List<CDataGeoSound> geoSounds, CNavigControlInfo controlInfo) {
            if (!guiError.CheckAndDisplayError(action)) {

                foreach (CDataGeoSound geoSound in geoSounds) {
                    // display only one geosound
                    currentGeoSound = geoSound;
					OpenGeoSoundPanel(CUserRights.IsOwner(ref currentGeoSound));
                    break;
                }
            }
        }

        /// <summary>
        /// The control's parent must carry a CDataMonoGeoSound; otherwise nothing opens and the
        /// callback is not kept.
        /// </summary>
        public void OpenGeoSoundPanel(dfControl control, GeoSoundPanelDelegate callback)
        {
            currentMonoGeoSound = control.Parent.GetComponent<CDataMonoGeoSound>();
			if (currentMonoGeoSound != null) {
				currentGeoSound = new CDataGeoSound().Init<CDataMonoGeoSound, CDataGeoSound>(currentMonoGeoSound);
				geoSoundPanelDelegate = callback;
				OpenGeoSoundPanel(CUserRights.IsOwner(ref currentGeoSound));

			}
		}

		/// <summary>
		/// Clears any paused-marker record from an earlier view. Once the panel opens, it records
		/// history for connected users, bumps the view count on the server and locally so the shown
		/// count includes this view, and binds the panel in view mode with ownership recomputed.
		/// </summary>
		public void OpenGeoSoundPanel(bool ownermode) {
			flagMarkerPaused = false;
			markerPaused = null;

			if (OpenPanel()) {
				dfPanel panel = goPanel.GetComponent<dfPanel>();

				if(CUser.Instance.IsConnected) {
					CUserHistory.Instance.createUserHistoryViewed(currentGeoSound.doi, historyActionDelegate);
				}

				CGeoSound.Instance.incGeoSoundView(currentGeoSound.doi, incGeoSoundViewDelegate);
				currentGeoSound.nbviews++;

				bindGeoSound(ref currentGeoSound, ref panel, false, CUserRights.IsOwner(ref currentGeoSound));
			}
		}
	
		/// <summary>
		/// Sets the cancel flag first, so a download still running drops its result instead of
		/// attaching a clip to the closed panel. Stop is called only on a ready clip, the clip and
		/// play sprite are cleared, a marker paused by ToggleSound resumes, and the close callback
		/// gets currentGeoSound.
		/// </summary>
		public void CloseGeoSoundPanel()
		{
			stopSoundLoading = true;
			GameObject go = GameObject.Find("GeoSoundPanel/Container/AudioSource");
			AudioSource audio = go.GetComponent<AudioSource> ();
			if (soundready) {
				audio.Stop();
			}
			audio.clip = null;
			soundready = false;

			dfPanel geoSoundPanel = goPanel.GetComponent<dfPanel>();
			geoSoundPanel.Find<dfSprite>("AudioSource").IsVisible = false;

			if(flagMarkerPaused) {
				markerPaused.Play(true, false);
			}

			ClosePanel();

            if (geoSoundPanelDelegate != null)
            {
                geoSoundPanelDelegate(currentGeoSound);
            }
		}
        #endregion
		
		#region GEOSOUND MARKERS

		/// <summary>
		/// A refresh starts when the app has launched, the timer is due or the markers are dirty,
		/// and edit mode is off. In edit mode the timer is not advanced, so a refresh follows as
		/// soon as edit mode ends.
		/// </summary>
		private void Update () 
		{
			if (CGui.ixnoTor.applicationLaunched) 
			{
				if (Time.time > markerNextActionTime || MarkerDirty) 
				{
					if (!CGui.ixnoTor.EditMode)
					{
						// Compute next refresh time
						markerNextActionTime = Time.time + markerRefreshPeriod;

						// Update markers
                        if (!updatingMarkers) {
                            // Starts a listing only if none is pending; updatingMarkers is cleared
                            // by LoadMarkersDelegate, or by the delay counter below.
                            countDelayed = 0;
                            updatingMarkers = true;
                            MarkerDirty = false;
                            StartCoroutine(UpdateMarkers());
                        }
                        else 
                        {
                            // Each due tick that finds a listing still pending adds one, and the
                            // 21st clears the flag so the next tick can start afresh. With a 10 s
                            // period that is about 210 s; while MarkerDirty stays set, every frame
                            // counts.
                            countDelayed++;
                            if (countDelayed > 20) {
                                updatingMarkers = false;
                            }
                        }
                    }
				}
			}
        }
		
		/// <summary>
		/// Makes the clicked marker current: its data component, a CDataGeoSound copy, the status
		/// text and the Marker itself.
		/// </summary>
		private void setCurrentGeoSoundAndMarker(GameObject parent) 
		{
			currentMonoGeoSound = parent.GetComponent<CDataMonoGeoSound> ();
			currentGeoSound = new CDataGeoSound().Init<CDataMonoGeoSound, CDataGeoSound> (currentMonoGeoSound);
			CGui.ixnoTor.status = "GEO: " + currentMonoGeoSound.title + " (" + currentMonoGeoSound.name + ")";
			currentMarker = parent.GetComponent<Marker> ();
		}

		/// <summary>
		/// Casts one ray through every collider and keeps the hit marker with the smallest radius,
		/// so a small marker inside a large one can be picked. A hit counts if it is a
		/// GEOSOUND(Clone) child, where the marker is its parent, or if the hit object itself
		/// carries CDataMonoGeoSound. The starting minimum of 5000 means markers with a radius of
		/// 5000 or more are never chosen, and ties keep the earlier hit.
		/// </summary>
		public bool SearchClickTouchMarker(Vector3 screenPosition, out RaycastHit hit)
		{
			// Search GeoSoundMarkers
			// Cast a ray (in future, use chained raycast to compare distance between marker and pickup the closest marker)
			Ray ray = UnitySlippyMap.Map.CurrentCamera.ScreenPointToRay(screenPosition);
			RaycastHit[] raycastHits = Physics.RaycastAll(ray);
			GameObject targetobject;
			double minimumMarkerSize = 5000;
			Marker minimumMarker = null;
			GameObject targetLinkedMarkerParent = null;
			int hitIndexTarget = 0;
			
			// Search the smaller markers clicked
			for (int k = 0; k < raycastHits.Length; k++) {
				// First, test if we click on a GeoSoundMarker or Mono
				if(raycastHits[k].transform.gameObject.name == "GEOSOUND(Clone)") {
					targetobject = raycastHits[k].transform.gameObject.transform.parent.gameObject;
					Marker marker = targetobject.GetComponent<Marker>();
					if(marker.RadiusInMeters < minimumMarkerSize) {
						minimumMarkerSize = marker.RadiusInMeters;
						minimumMarker = marker;
						targetLinkedMarkerParent = targetobject;
						hitIndexTarget = k;
					}
				} else if(raycastHits[k].transform.GetComponent<CDataMonoGeoSound>() != null) {
					targetobject = raycastHits[k].transform.gameObject;
					Marker marker = targetobject.GetComponent<Marker>();
					if(marker.RadiusInMeters < minimumMarkerSize) {
						minimumMarkerSize = marker.RadiusInMeters;
						minimumMarker = marker;
						targetLinkedMarkerParent = targetobject;
						hitIndexTarget = k;
					}
				}
			}
			// With no match the out hit stays a default RaycastHit and the current geosound is
			// left unchanged.
			hit = new RaycastHit ();
			if (minimumMarker != null) {
				hit = raycastHits[hitIndexTarget];
				setCurrentGeoSoundAndMarker(targetLinkedMarkerParent);
				
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Only markers whose data the user owns get the moving mode; others keep their state.
		/// </summary>
		public void SetMarkerMovingMode(bool status)
		{
			foreach (Marker marker in map.Markers) {
				CDataMonoGeoSound data = marker.GetComponent<CDataMonoGeoSound> ();
				if (CUserRights.IsOwner (ref data)) {
					marker.MovingMode = status;
				}
			}
		}

		/// <summary>
		/// Sends coordinates and volume for each marker whose coordinates are flagged dirty,
		/// clearing the flag first. One CDataGeoSound object is reused, and Init refills it for
		/// each marker.
		/// </summary>
		public void UpdateGeoSoundCoordinates() 
		{
            CDataGeoSound geoSound = new CDataGeoSound();
		    stopMarkerUpdate = true;

			foreach (Marker marker in map.Markers) {
				CDataMonoGeoSound data = marker.GetComponent<CDataMonoGeoSound> ();
				if (data.DirtyCoordinates) {
					data.DirtyCoordinates = false;

				    geoSound.Init<CDataMonoGeoSound, CDataGeoSound>(data);
                    CGeoSound.Instance.updateGeoSoundCoordinates(geoSound.doi, geoSound, UpdateGeoSoundDelegate);
                    CGeoSound.Instance.setGeoSoundVolume(geoSound.doi, (float)geoSound.volume, UpdateGeoSoundDelegate);
				}
			}

            stopMarkerUpdate = false;
		}

	    private void UpdateGeoSoundDelegate(string action, Dictionary<string, object> j)
	    {
            if (!guiError.CheckAndDisplayError(action))
            {
                
            }
        }

	    /// <summary>
	    /// For every marker, this clears the course link, hides the rank cube, and collapses the
	    /// connecting cylinder to zero height at the marker's origin. Each marker needs a
	    /// GEOSOUND(Clone) child with CubeRank and Cylinder(Clone) children, or FindChild returns
	    /// null and this throws.
	    /// </summary>
	    public void ResetSoundCoursePath() 
		{
			foreach (Marker marker in map.Markers) {
				marker.MarkerLinkedToSoundCourse = false;

				Transform geosound = marker.transform.FindChild("GEOSOUND(Clone)");
				Transform cylinder = geosound.FindChild("Cylinder(Clone)");
				geosound.FindChild("CubeRank").gameObject.SetActive(false);
				geosound.FindChild("Cylinder(Clone)").gameObject.SetActive(true);

                Vector3 localScale = cylinder.transform.localScale;
                localScale.y = 0f;
				cylinder.transform.localScale = localScale;
				cylinder.transform.localPosition = new Vector3(0f,0f,0f);
			}	
		}
 
		/// <summary>
		/// Acts only in map-selection or course-path mode. Markers are visited in ascending key
		/// order, and each one's cylinder is stretched to the next. For example, keys {3,1,2} give
		/// 1 to 2 and 2 to 3. The last marker's cylinder is left as it was.
		/// </summary>
		public void DisplaySoundCoursePath(Dictionary<int,Marker> geoMarkers) {
			// Test this function only in Mode Display Sound Course Path and DIsplay Sound Course Mode
            if (IxnoTor.Instance.SelectGeoSoundFromMapMode || IxnoTor.Instance.DisplaySoundCoursePathMode) {

				if(geoMarkers.Count > 0) { 
					Marker lastMarker = null;
					Marker currentMarker = null;

					foreach(int key in geoMarkers.Keys.ToList().OrderBy(i => i)) {
				        currentMarker = geoMarkers [key];

						// Display markers
						Transform geosound = currentMarker.transform.FindChild("GEOSOUND(Clone)");
						geosound.FindChild("CubeRank").gameObject.SetActive(true);
						geosound.FindChild("Cylinder(Clone)").gameObject.SetActive(true);

						if(lastMarker == null) {
							lastMarker = currentMarker;
						} else {
							Transform geosoundLast = lastMarker.transform.FindChild("GEOSOUND(Clone)");
							Transform cylinderLast = geosoundLast.FindChild("Cylinder(Clone)");

							// Scale and position cylinder
							Vector3 nextpos = currentMarker.transform.position;
							Vector3 prevpos = lastMarker.transform.position;
							Vector3 dir = nextpos - prevpos;

							// except y, to have always a zero-size minimum cylinder
							cylinderLast.position = prevpos + (dir/2) - new Vector3(0f,0.004f,0f);

							Vector3 cylscale = cylinderLast.transform.localScale;
							cylscale.y = (dir.magnitude / 2.0f);
							cylinderLast.transform.localScale = cylscale;
							cylinderLast.transform.up = currentMarker.transform.position - lastMarker.transform.position;

							lastMarker = currentMarker;
						}
					}
				}
	        }
        }

		/// <summary>
		/// Stops modes and marker updates, unloads every marker's sound, removes all markers,
		/// clears the course markers, resets the synchro count and frees the audio manager.
		/// </summary>
		public void FreeMarkers()
		{
			stopMarkerUpdate = true;
			IxnoTor.Instance.DisplaySoundCoursePathMode = false;
			IxnoTor.Instance.SelectGeoSoundFromMapMode = false;

			foreach (Marker marker in map.Markers) {
				CMarkerSoundLoader soundLoader = marker.GetComponent<CMarkerSoundLoader>();
				soundLoader.UnLoadSound(true);
			}
			map.RemoveAllMarker();

			CDisplaySoundCourseMarker.ClearGeoMarkers();
			nbSynchroGeoSound = 0;
			CAudioManager.FreeAudioManager();
			stopMarkerUpdate = false;
		}

		/// <summary>
		/// Stores each marker's distance from the user minus its radius, which is negative inside
		/// the circle; a user 120 from the center of a radius-50 marker gets 70. Playing or
		/// course-linked markers get ToBeDeleted cleared, and a raised stopMarkerUpdate ends the
		/// loop.
		/// </summary>
		public void ProtectMarkers() {

			// Compute user position
			double[] userPosition = new double[2];
			userPosition[0] = Map.Instance.GetLocationMarkerLongitude();
			userPosition[1] = Map.Instance.GetLocationMarkerLatitude();

            Dictionary<double, CMarkerSoundLoader> sounds = new Dictionary<double, CMarkerSoundLoader>();

			foreach (Marker marker in map.Markers) {

				if (stopMarkerUpdate) {
					return;
				}

				// Compute distance
				CDataMonoGeoSound geoSound = marker.GetComponent<CDataMonoGeoSound>();
				double distance = GeoHelpers.ComputeDistance(userPosition[1],userPosition[0], geoSound.latitude,geoSound.longitude)-geoSound.radius;
				marker.markerDistance = distance;

				if(marker.IsPlaying()) {
					marker.ToBeDeleted = false;
				} else if(marker.MarkerLinkedToSoundCourse) {
					marker.ToBeDeleted = false;
				}
			}
		}

		#endregion
		#region GeoSounds Loading

		/// <summary>
		/// Counts synchro markers the first time their sound is queued; FreeMarkers resets it to
		/// zero.
		/// </summary>
		public int nbSynchroGeoSound = 0;
		private void loadData() {

			CGeoSound geoSoundManager = CGeoSound.Instance;
			// The Private and Public channels are never listed. Other channels request page 1 with
			// 100 items per page, ordered by creation date, and LoadMarkersDelegate handles the
			// reply.
			if (CChannel.Instance.CurrentChannel.doi != "Private" && CChannel.Instance.CurrentChannel.doi != "Public") {
				
				CNavigControl navigControl = new CNavigControl();
				navigControl.channeldoi = CChannel.Instance.CurrentChannel.doi;
				navigControl.itemperpage = 100;
				navigControl.page = 1;
				navigControl.orderby = "geosound_creationdate";
				navigControl.searchfor = string.Empty;
				geoSoundManager.listChannelGeoSound (ref navigControl, null, LoadMarkersDelegate);
			}
		}

        /// <summary>
        /// Only calls loadData and yields once; all marker work happens in the listing callback,
        /// which also clears updatingMarkers.
        /// </summary>
        public IEnumerator UpdateMarkers() 
		{
			// First, load data
			loadData ();

            yield return true;
		}

        /// <summary>
        /// Rebuilds the map from a channel listing. Existing markers are logically removed first;
        /// each listed geosound then reuses or creates a marker, with ToBeDeleted cleared. Its
        /// distance decides whether its sound is queued or unloaded. Queued sounds load nearest
        /// first, the course path is redrawn, and RemoveAllMarkerDeleted runs at the end.
        /// </summary>
        public void LoadMarkersDelegate(string action, List<CDataGeoSound> geoSounds, CNavigControlInfo controlInfo)
        {
            // Create template
            GameObject geoSoundMarkerTemplate = CGeoSoundMarker.CreateMarkerTemplate();
            // Create Markers to display on map and compute distance from each geosound markers
            int loop = 0;
            if (!guiError.CheckAndDisplayError(action))
            {
                // Compute user position
				double[] userPosition = new double[2];
				userPosition[0] = Map.Instance.GetLocationMarkerLongitude();
				userPosition[1] = Map.Instance.GetLocationMarkerLatitude();

                map.LogicalRemoveAllMarker();
				Dictionary<double, CMarkerSoundLoader> sounds = new Dictionary<double, CMarkerSoundLoader>();

				loop = 0;
                for (; loop < geoSounds.Count; loop++)
                {
					if (stopMarkerUpdate) {
						updatingMarkers = false;
						return;
					}

                    // Markers are matched by doi so they are reused across refreshes rather than
                    // recreated.
                    Marker currentMarker = CGeoSoundMarker.SearchGeoSoundMarker(geoSounds[loop].doi);

                    if (currentMarker != null)
                    {
						currentMarker.ToBeDeleted = false;

                        // In edit mode an existing marker keeps its local data and position, so an
                        // edit in progress is not overwritten by the server copy.
                        if (!CGui.ixnoTor.EditMode)
                        {
							CDataMonoGeoSound monoGeoSound = currentMarker.GetComponent<CDataMonoGeoSound> ();

							monoGeoSound.Init<CDataGeoSound, CDataMonoGeoSound> (geoSounds[loop]);
                            currentMarker.CoordinatesWGS84 = new double[] { geoSounds[loop].longitude, geoSounds[loop].latitude };
							currentMarker.RadiusInMeters = monoGeoSound.radius;
                        }
                    }
                    else
                    {
                        // Create markers
                        currentMarker = CGeoSoundMarker.Instance.CreateGeoSoundMarker(geoSoundMarkerTemplate, geoSounds[loop]);
						currentMarker.ToBeDeleted = false;
					}

					// Compute distance
					double distance = GeoHelpers.ComputeDistance(userPosition[1],userPosition[0], geoSounds[loop].latitude,geoSounds[loop].longitude)-geoSounds[loop].radius;
					currentMarker.markerDistance = distance;

					if(currentMarker.IsPlaying()) {
						currentMarker.ToBeDeleted = false;
					} else {

						if(currentMarker.MarkerLinkedToSoundCourse) {
							currentMarker.ToBeDeleted = false;
						}

						CMarkerSoundLoader soundLoader = currentMarker.GetComponent<CMarkerSoundLoader>();

						// Load Sound
						if(distance < 80d || 
							(CChannel.Instance.isSynchro && currentMarker.CheckMarkerStatus(MarkerStatusFlag.Synchro))) {  

							currentMarker.ToBeDeleted = false;
							if(soundLoader != null) {
								// Distances are dictionary keys, so an equal one is nudged by 0.12
								// plus 0.001 to 0.099 until unique. Two sounds at 30.0 load in
								// turn, the second at about 30.15.
								while(sounds.ContainsKey(distance)) {
									distance +=  0.12f + UnityEngine.Random.Range(1,100) * 0.001f;
								}
								sounds.Add(distance, soundLoader);
									// Each synchro marker is counted only once, on its first load.
									if(currentMarker.isSynchro && !currentMarker.SynchroCountDone) {
									currentMarker.SynchroCountDone = true;
									nbSynchroGeoSound++;
									Debug.Log("FirstLoad: "+nbSynchroGeoSound);
								}
							}

						} else {
							if(soundLoader != null) {
								soundLoader.UnLoadSound(false);
							}
						}
					}
                }
				// Runs over every marker on the map, including ones not in this listing, so those
				// still playing or linked to a course survive the final removal.
				ProtectMarkers();
				if(sounds.Count > 0) {
					List<double> sorted = sounds.Keys.ToList();
					sorted.Sort();
					
					// Sorted ascending, so the nearest sounds start loading first.
					foreach(double distance in sorted) {
						sounds[distance].LoadSound();
					}
				}

                // Display sound cours or not
                if (IxnoTor.Instance.SelectGeoSoundFromMapMode)
                {
                    CGuiSoundCourse guiSoundCourse = IxnoTor.Instance.GetComponent<CGuiSoundCourse>();
                    DisplaySoundCoursePath(guiSoundCourse.GeoMarkers);
                }
                else if(IxnoTor.Instance.DisplaySoundCoursePathMode)
                {
                    CGuiSoundCourseList guiSoundCourseList = IxnoTor.Instance.GetComponent<CGuiSoundCourseList>();
                    DisplaySoundCoursePath(guiSoundCourseList.GeoMarkers);
                }

				map.RemoveAllMarkerDeleted();
				// Any course-display coroutine from an earlier refresh is stopped before a new one
				// starts with the current marker count.
				if(coDisplaySoundCoursePath != null) StopCoroutine(coDisplaySoundCoursePath);
				coDisplaySoundCoursePath = CDisplaySoundCourseMarker.DisplaySoundCoursePath(UnitySlippyMap.Map.Instance.Markers.Count);
				StartCoroutine (coDisplaySoundCoursePath);

            }
            else
            {
                // On a failed listing the error is cleared and the request is sent again a second
                // later, not from within this callback, which an offline reply reaches at once.
                Debug.Log("Netword Error");
                CError.Instance.ResetError(action);
                Invoke("loadData", 1f);
            }
            // Runs after both outcomes: the template is deleted and the pending flag is cleared so
            // Update may start the next listing.
            CGeoSoundMarker.deleteMarkerTemplate(geoSoundMarkerTemplate);
            updatingMarkers = false;
        }
		/// <summary>
		/// True from the moment Update starts a listing until its callback ends; Update forces it
		/// false after more than 20 waiting ticks.
		/// </summary>
		private bool updatingMarkers=false;
		/// <summary>
		/// Kept so each refresh can stop the previous course-display coroutine before starting its
		/// own.
		/// </summary>
		IEnumerator coDisplaySoundCoursePath;
        
		#endregion GeoSounds Loading

    }
}
