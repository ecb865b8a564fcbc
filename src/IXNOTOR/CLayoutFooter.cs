/*
 * Runs the map footer: a top tile that shows the geosound now playing (title, author, elapsed and
 * remaining time, mute checkbox, picture), a slide-in list of the current channel's geosounds, and
 * a channel playlist. Update runs three refreshes every frame: the tile, the order of the list
 * rows, and the follow-user and map-pad controls. The list is filled one page at a time by
 * CGeoSound list calls, and each call's delegate queues the next page. Rows are kept by doi in
 * displayedGeoSounds, which mute toggling and row reordering both read. Start must run first,
 * because it creates that dictionary, finds the panels and registers DispatchEvent, which handles
 * game events aimed at this class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnitySlippyMap;
using EVENTS;

namespace IXNOTOR
{
	public class CLayoutFooter : CGuiLayout 
	{
		/**
		* Top tile "panel", uses to display if a geoSound is playing : title, author, duration and remaining time
		*/
		public dfLabel geoSoundTitle;
		
		/**
		* Author of the playing sound
		*/
		public dfLabel geoSoundAuthor;
		
		/**
		* Duration of the playing sound
		*/
		public dfLabel geoSoundDuration;
		
		/**
		* Remainning time of the playing sound
		*/
		public dfLabel geoSoundRemainingTime;
		
		/**
		* Time of the playing sound
		*/
		public dfLabel geoSoundTime;
		
		/**
		* Counter for the playing sound
		*/
		public dfLabel countPlaying;
		
		/**
		* Picure of the playing sound / channel
		*/
		public dfTextureSprite geoSoundPicture;
		
		/**
		* Default picture, set if no picture for channel neither geosound
		*/
		public Texture2D defaultPicture;
		
		/**
		* Panel containing scroll panel, uses to display the list of playing geosound
		*/
		public dfPanel SoundListPanel;
		
		/**
		* Prefab of single GeoSound panel
		*/
		public dfPanel SoundListElementPrefab;
		
		/**
		* Top tile "panel", content change if list opened / closed
		*/
		public dfPanel GeoSoundBlock;
		
		/**
		* Boolean to check if the GeoSoundlist is already opened
		*/
		bool soundListPanelDisplayed = false;
		
		/**
		* Dictionnary footer show, used to update button on GeoSoundList
		*/
		Dictionary<string, dfPanel> displayedGeoSounds;
		
		
		/**
		* Scroll panel of the geosound list
		*/
		dfScrollPanel scrollPanel;
		
		/**
		* Map from USM
		*/
		UnitySlippyMap.Map _map; // Singleton instance of the map.

		/**
		* Bool to record if a tween is playing or not
		*/
		bool _tweening = false;
		
		/**
		* Navigation control for public channel; only full usefull value is itemperpage
		*/
		CNavigControl navigControl;
		
		/**
		* Playlist of geosounds
		*/
		List<CDataGeoSound> geoSoundPlayList;
		
		/**
		* Current geosound played in the playlist
		*/
		int currentPlayListItem;
		
		/**
		* Map mode navigation pad
		*/
		dfPanel mapModePad;
		
		/**
		* Panel of the footer
		*/
		dfPanel mainPanel;
		
		/**
		* Shortcut for USM
		*/
		protected UnitySlippyMap.Map map
		{
			// The first access caches Map.Instance; while that instance is null, each access asks
			// for it again.
			get
			{
				if (_map == null)
					_map = UnitySlippyMap.Map.Instance;
				
				return _map;
			}	
		}
		
		/**
		* Mute the playing geosound
		*/
		public void MutePlayingGeoSound()
		{
			// Does nothing when no marker is playing; UnMutePlayingGeoSound below has the same
			// guard.
			Marker marker = CGeoSound.Instance.CurrentPlayingMarker;
			if(marker != null)
			    marker.AddMarkerStatus(MarkerStatusFlag.Mute);
		}
		
		/**
		* Unmute the playing geosound
		*/
		public void UnMutePlayingGeoSound()
		{
			Marker marker = CGeoSound.Instance.CurrentPlayingMarker;
			if(marker != null)
			    marker.RemoveMarkerStatus(MarkerStatusFlag.Mute);
		}
		
		/**
		* Toggle mute on the current geosound playing
		*/
		public void ToggleMutePlayingGeoSound(dfControl control, dfMouseEventArgs mouseEvent)
		{
			dfCheckbox checkbox;
			// A null monoData means the click came from the footer tile, because only list rows
			// built by createListItem carry a CDataMonoGeoSound.
			CDataMonoGeoSound monoData = control.Parent.GetComponent<CDataMonoGeoSound>();
			Marker marker;
			
			// Toggle Mute on the playing geo sound
			if(monoData == null) 
			{
				// Returns without change when the playing geosound has no marker on the map.
				if(!map.GeoMarkers.ContainsKey(CGeoSound.Instance.CurrentPlayingGeosound.doi))
					return;
				
				marker = map.GeoMarkers[CGeoSound.Instance.CurrentPlayingGeosound.doi];
				
				// Toggling from the tile also updates the checkbox on the matching list row, if
				// that row is shown.
				if(displayedGeoSounds.ContainsKey(CGeoSound.Instance.CurrentPlayingGeosound.doi))
					checkbox = displayedGeoSounds[CGeoSound.Instance.CurrentPlayingGeosound.doi].Find<dfCheckbox>("SoundCheckBox");
				else
					checkbox = null;
			} // Toggle Mute on a geo sound displayed in the list
			else 
			{
				marker = map.GeoMarkers[monoData.doi];
				
				// Toggling from the row of the playing geosound updates the tile's checkbox
				// instead; other rows update no checkbox here.
				if(monoData.doi == CGeoSound.Instance.CurrentPlayingGeosound.doi)
					checkbox = GeoSoundBlock.Find<dfCheckbox>("SoundCheckBox");
				else
					checkbox = null;
			}
			
			// Flips the Mute flag on the chosen marker.
			if(marker.CheckMarkerStatus(MarkerStatusFlag.Mute))
				marker.RemoveMarkerStatus(MarkerStatusFlag.Mute);
			else
				marker.AddMarkerStatus(MarkerStatusFlag.Mute);
			
			// The checkbox shows the mute flag of CGeoSound's current playing marker.
			if(checkbox != null)
				checkbox.IsChecked = CGeoSound.Instance.CurrentPlayingMarker.CheckMarkerStatus(MarkerStatusFlag.Mute);
		}
		
		/**
		* Called by CLayouHeader on button pressed for display list geoSound
		* or on event : CClose, GameEventType.OpenGeoSoundPanel
		*/
		public void TogglePlayingGeoSound()
		{
			// Presses that arrive while a show or hide tween is still running are ignored.
			if(_tweening)
				return;
			
			// endTweening clears this flag later, after the tween has had time to finish.
			_tweening = true;
			
			dfTweenComponentBase tween;
			if(soundListPanelDisplayed)
			{
				tween = SoundListPanel.GetComponents<dfTweenComponentBase>().FirstOrDefault(i => i.TweenName == "Hide");
				
				// The clean is delayed by one second so the rows stay visible while the Hide tween
				// plays.
				Invoke("cleanScrollPanel", 1f);
			}
			else
			{
				// The header is asked to close before the list opens.
				CEvents.instance.Raise(new GameEvent(GameEventType.Close, "CLayoutHeader"));
				// The panel is activated before the Show tween plays, because endTweening
				// deactivates it after a hide.
				SoundListPanel.gameObject.SetActive(true);
				
				tween = SoundListPanel.GetComponents<dfTweenComponentBase>().FirstOrDefault(i => i.TweenName == "Show");
				
				if(navigControl == null)
					navigControl = new CNavigControl();
				
				navigControl.channeldoi = CChannel.Instance.CurrentChannel.doi;
				// Only ten items come per request, but the delegate keeps asking for the next
				// page. For example, 25 geosounds give nbpage 3, so pages 1, 2 and 3 are all
				// fetched.
				navigControl.itemperpage = 10;
				navigControl.page = 1;
				navigControl.orderby = "geosound_creationdate";
				navigControl.searchfor = string.Empty;
				
				// Cleaning first also cancels a cleanScrollPanel still queued from an earlier
				// hide. Without that, the queued call would wipe the new rows one second later.
				cleanScrollPanel();
				loadChannelGeoSound();
			}
			
			// The flag flips once the show or hide has started.
			soundListPanelDisplayed = !soundListPanelDisplayed;
			
			// Wait for tween finished before unset _tweening
			if(tween != null)
			{
				// _tweening is cleared half a second after the tween's length; with no matching
				// tween it is cleared at once.
				Invoke("endTweening", tween.Length + 0.5f);
				tween.Play();
			}
			else
			{
				_tweening = false;
			}
		}
		
		/// <summary>
		/// Hides the list in answer to a Close event. It acts only while the list is shown, and
		/// unlike the toggle it does not check _tweening.
		/// </summary>
		private void closePlayingGeoSound()
		{
			if(soundListPanelDisplayed)
			{
				dfTweenComponentBase tween = SoundListPanel.GetComponents<dfTweenComponentBase>().FirstOrDefault(i => i.TweenName == "Hide");
				
				Invoke("cleanScrollPanel", 1f);
			
				soundListPanelDisplayed = false;
				
				// Wait for tween finished before unset _tweening
				if(tween != null)
				{
					Invoke("endTweening", tween.Length + 0.5f);
					tween.Play();
				}
				else
				{
					_tweening = false;
				}
			}
		}
		
		/**
		* Called delayed to proper unset _tweening
		* see TogglePlayingGeoSound()
		*/
		private void endTweening()
		{
			// The panel is deactivated only if the last move hid it.
			_tweening = false;
			if(!soundListPanelDisplayed)
				SoundListPanel.gameObject.SetActive(false);
		}
		
		/**
		* Called when any other panel is closed
		* Needed to clean the panel while tweening menu
		*/
		private void cleanScrollPanel()
		{
			// A queued page load or delayed clean is cancelled; a queued endTweening is kept so the
			// list can still be toggled once its tween ends.
			CancelInvoke("loadChannelGeoSound");
			CancelInvoke("cleanScrollPanel");
			// Resets the scroll position and clears the row controls, then empties the dictionary
			// so no key points at a removed panel.
			scrollPanel.Reset();
			CGuiDialog.clearScrollPanel(scrollPanel);
			displayedGeoSounds.Clear();
		}
		
		/**
		* Load Geosounds
		* Called while geosound list is opened
		* see TogglePlayingGeoSound()
		*/
		private void loadChannelGeoSound()
		{
			// Connected users get the channel listing and others the public listing; both results
			// go to the same delegate.
			if(CUser.Instance.IsConnected)
				CGeoSound.Instance.listChannelGeoSound(ref navigControl, null, loadChannelGeoSoundDelegate); // loadGroup called in the delegate
			else
				CGeoSound.Instance.listPublicGeoSound(ref navigControl, null, loadChannelGeoSoundDelegate);
		}
		
		/**
		* Load Geosounds, delegate
		* Called while geosound list is opened
		* see TogglePlayingGeoSound()
		*/
		private void loadChannelGeoSoundDelegate(string action, List<CDataGeoSound> geoSounds, CNavigControlInfo controlInfo)
		{
			// When CheckAndDisplayError reports an error, no rows are added and no further page is
			// requested.
			if(!guiError.CheckAndDisplayError(action))
			{
				foreach(CDataGeoSound geo in geoSounds)
				{
					// Only geosounds flagged showInPlayerList get a row.
					if(geo.showInPlayerList)
					    displayedGeoSounds[geo.doi] = createListItem(geo, 0);
				}
				
				// Asks for the next page while pages remain. With nbpage 3 and currentpage 1, page
				// 2 is requested after 0.1 s; at currentpage 3 the loading stops. cleanScrollPanel
				// cancels the queued call, so closing the list ends the loading.
				if(controlInfo.nbpage != 1 && controlInfo.nbpage > controlInfo.currentpage)
				{
					navigControl.page ++;
					Invoke("loadChannelGeoSound", 0.1f);
				}
			}
		}
		
		/////////////////////////////////////////////////////////////////////
		////////////////// Playing geosound list functions //////////////////
		/////////////////////////////////////////////////////////////////////		
		/**
		* Starts a new playlist
		*/
		private void startChannelPlayList()
		{
			// navigControl is shared with the list loader, and its fields are overwritten here.
			if(navigControl == null) 
			{
				navigControl = new CNavigControl();
			}
			
			navigControl.channeldoi = CChannel.Instance.CurrentChannel.doi;
			// Only page 1 of 100 items is requested, and no further pages follow.
			navigControl.itemperpage = 100;
			navigControl.page = 1;
			
			// Sound courses play in ascending rank. Otherwise direction is not set here and keeps
			// whatever value navigControl already holds.
			if(CChannel.Instance.isSoundCourse)
			{
				navigControl.direction = "ASC";
				navigControl.orderby = "geosound_rank";
			}
			else
				navigControl.orderby = "geosound_creationdate";
			
			navigControl.searchfor = string.Empty;
			
			// The public listing is used whether or not the user is connected.
			CGeoSound.Instance.listPublicGeoSound(ref navigControl, null, startChannelPlayListDelegate);
			currentPlayListItem = 0;
		}
		
		/**
		* Starts a new playlist delegate
		* 
		*/
		private void startChannelPlayListDelegate(string action, List<CDataGeoSound> geoSounds, CNavigControlInfo controlInfo)
		{
			if(!guiError.CheckAndDisplayError(action))
			{
				// An empty or null result leaves playlist mode as it was.
				if(geoSounds != null && geoSounds.Count > 0)
				{
					geoSoundPlayList = geoSounds;
					IxnoTor.Instance.PlayListMode = true;
					currentPlayListItem = 0;
					// Moves the location to the first geosound, then marks its marker as playing.
					CGui.loc.JumpToPosition(geoSoundPlayList[0].longitude, geoSoundPlayList[0].latitude);
					
					Marker marker = CGeoSoundMarker.SearchGeoSoundMarker(geoSoundPlayList[0].doi);
					marker.MarkerSoundPlaying = true;
				}
			}
		}
		
		/**
		* Plays the next geosound of the playlist
		*/
		private void playListNextGeoSound()
		{
			if(geoSoundPlayList != null)
			{
				// Steps to the next item; going past the end resets to 0 and leaves playlist mode.
				// With 3 items, index 2 becomes 3, which is at least 3, so the playlist stops.
				currentPlayListItem ++;
				
				if(currentPlayListItem >= geoSoundPlayList.Count)
				{
					currentPlayListItem = 0;
					IxnoTor.Instance.PlayListMode = false;
				}
				else
				{
					CGui.loc.JumpToPosition(geoSoundPlayList[currentPlayListItem].longitude, geoSoundPlayList[currentPlayListItem].latitude);
					
					Marker marker = CGeoSoundMarker.SearchGeoSoundMarker(geoSoundPlayList[currentPlayListItem].doi);
						marker.MarkerSoundPlaying = true;
				}
			}
					
		}
		/////////////////////////////////////////////////////////////////////
		
		/**
		* Create a new single GeoSoundPanel
		* @return dfPanel the newly created dfPanel
		*/
		private dfPanel createListItem(CDataGeoSound geo, float currentTime)
		{
			// The row is added to the scroll panel and given a CDataMonoGeoSound.
			// ToggleMutePlayingGeoSound and updatePlayingGeoSoundList read its doi, position and
			// radius.
			dfPanel panel  = (dfPanel) Instantiate(SoundListElementPrefab);
            scrollPanel.AddControl(panel);
			
			CDataMonoGeoSound monoData = panel.gameObject.AddComponent<CDataMonoGeoSound>();
			monoData.Init<CDataGeoSound, CDataMonoGeoSound>(geo);
			
			// The row is sized to fit inside the scroll panel's horizontal padding.
			panel.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;
			
			dfLabel title = panel.Find<dfLabel>("Title"); // Must be set here for the close animation
			if(title != null)
				title.Text = geo.title;
			
			dfLabel author    = panel.Find<dfLabel>("Author");
			dfLabel duration, time, remainingDuration;
			
			author.Text = geo.author;
			duration = panel.Find<dfLabel>("Duration");
			time = panel.Find<dfLabel>("Time");
			remainingDuration = panel.Find<dfLabel>("RemainingTime");
			
			if(duration != null)
				duration.Text = geo.duration.ToString() + " s";
			if(time != null)
				time.Text = System.Math.Floor(currentTime).ToString();
			
			panel.Find<dfPanel>("Overlay").Opacity = 1;
			
			float remainingTime;
			if(remainingDuration != null)
			{				
				remainingTime = (float)geo.duration - currentTime;
				// Formats minutes and two-digit seconds. Duration 125 with time 0 gives 125/60 = 2
				// and 125%60 = 5, so the text is "2:05".
				remainingDuration.Text = string.Format("{0}:{1:00}", (int)(remainingTime / 60), (int)(remainingTime % 60));
			}
			
			dfCheckbox soundCheckbox = panel.Find<dfCheckbox>("SoundCheckBox");
			if(soundCheckbox != null)
			{
				// The row's checkbox is pointed at ToggleMutePlayingGeoSound on this component. It
				// stays hidden until updatePlayingGeoSoundList finds the row's marker playing.
				dfEventBinding binding = soundCheckbox.GetComponent<dfEventBinding>();
				binding.DataTarget.Component = this;
				binding.DataTarget.MemberName = "ToggleMutePlayingGeoSound";
				soundCheckbox.IsVisible = false;
			}
			
			dfWebSprite geoPicture = panel.Find<dfWebSprite>("Picture");
			string url;
			// Picks the picture: the geosound's own if it has one, else the channel's, else the
			// sprite's loading image.
			if(geo.hasPicture)
			{
				url = WebController.GetGeoSoundPictureURL(geo.doi,
				                                          (int)geoPicture.Width,
				                                          (int)geoPicture.Height);
				
				geoPicture.URL = url;
			}
			else if(CChannel.Instance.CurrentChannel.hasPicture)
			{
				geoPicture.URL = WebController.GetChannelPictureURL(CChannel.Instance.CurrentChannel.doi,
				                                          (int)geoPicture.Width,
				                                          (int)geoPicture.Height);
			}
			else
				geoPicture.Texture = geoPicture.LoadingImage;

				
			panel.IsVisible = true;
			
			return panel;
		}
	
		/**
		* While playing search and set markers order !
		*/
		static bool updating = false;
		/// <summary>
		/// The static updating flag guards both this method and updateGeoSoundInfo, and it is
		/// shared by every instance. This method puts playing rows first, then the other rows by
		/// distance, and changes how each row looks.
		/// </summary>
		private void updatePlayingGeoSoundList()
		{	
			if(updating)
			{
				Debug.LogWarning("recall updatePlayingGeoSoundList()");
				return;
			}
			
			// Runs only while the list is open.
			if(displayedGeoSounds != null && soundListPanelDisplayed)
			{
				updating = true;
				// The array holds longitude then latitude, so the distance call below gets index 1
				// as latitude.
				double [] markerPosition = new double[]{UnitySlippyMap.Map.Instance.GetLocationMarkerLongitude(), 
											            UnitySlippyMap.Map.Instance.GetLocationMarkerLatitude()};
				
				Dictionary<string, double> distances = new Dictionary<string, double>();
				
				foreach(string doi in displayedGeoSounds.Keys)
				{
					// CanFocus is cleared on every row; the playing pass sets it again to mark a
					// row as already placed.
					displayedGeoSounds[doi].CanFocus = false;
					
					CDataMonoGeoSound monoData = displayedGeoSounds[doi].GetComponent<CDataMonoGeoSound>();
					
					// Each row's distance has its radius taken off, so a negative value means the
					// location is inside the sound's radius. For example, 120 from the centre with
					// radius 50 gives 70.
					distances.Add(doi,
					              UnitySlippyMap.GeoHelpers.ComputeDistance(markerPosition[1], 
					                                                        markerPosition[0], 
					                                                        monoData.latitude, 
					                                                        monoData.longitude) -
					              monoData.radius);
				}
				
				// Z-order counts up from 0: playing rows first, in GeoMarkers order, then the rest
				// by increasing distance.
				int GeoSoundZOrder = 0;
				
				// Update status of every markers playing
				foreach(string doi in map.GeoMarkers.Keys)
				{
					// A marker counts as playing when its PlayingSoundVolume is not zero.
					if(map.GeoMarkers[doi].PlayingSoundVolume != 0)
					{
						if(!displayedGeoSounds.ContainsKey(doi))
							continue;
					
						// Playing rows show elapsed time, a title in the channel colour, a full
						// overlay and a visible mute checkbox.
						CGui.SetdfLabelText(displayedGeoSounds[doi], "Time", System.Math.Floor(map.GeoMarkers[doi].MarkerAudioSource.time) + " / ");
					    displayedGeoSounds[doi].Find<dfLabel>("Title").Color = CGraphic.CreateRGBAColor(CChannel.Instance.CurrentChannel.color, 255);
						displayedGeoSounds[doi].Find<dfPanel>("Overlay").Opacity = 1;
						
						dfCheckbox checkbox = displayedGeoSounds[doi].Find<dfCheckbox>("SoundCheckBox");
						
						if(checkbox != null)
						{
							checkbox.IsVisible = true;
							checkbox.IsChecked = map.GeoMarkers[doi].CheckMarkerStatus(MarkerStatusFlag.Mute);
						}
						
						dfLabel remainingDuration = displayedGeoSounds[doi].Find<dfLabel>("RemainingTime");
						float remainingTime;
			            if(remainingDuration != null)
			            {				
				            remainingTime = (float)map.GeoMarkers[doi].DataMonoGeoSound.duration - map.GeoMarkers[doi].MarkerAudioSource.time;
				            remainingDuration.Text = string.Format("{0}:{1:00}", (int)(remainingTime / 60), (int)(remainingTime % 60));
			            }
						
						displayedGeoSounds[doi].ZOrder = GeoSoundZOrder ++;
						displayedGeoSounds[doi].CanFocus = true;
					}
				}
				#pragma warning disable
				// Orders the distance entries from nearest to farthest.
				var sortedDict = from entry in distances orderby entry.Value ascending select entry;
				#pragma warning restore
				Dictionary<string, double> neareastGeoSound = sortedDict.ToDictionary(x => x.Key, x => x.Value);
				
				foreach(string doi in neareastGeoSound.Keys)
				{
				   // Rows not placed by the playing pass get cleared time, a white title, a hidden
				   // overlay and a hidden checkbox.
				   if(!displayedGeoSounds[doi].CanFocus)
					{
						displayedGeoSounds[doi].ZOrder = GeoSoundZOrder ++;
						CGui.SetdfLabelText(displayedGeoSounds[doi], "Time", string.Empty);
						displayedGeoSounds[doi].Find<dfLabel>("Title").Color = new Color(1, 1, 1, 1);
						displayedGeoSounds[doi].Find<dfPanel>("Overlay").Opacity = 0;
						
						dfCheckbox checkbox = displayedGeoSounds[doi].Find<dfCheckbox>("SoundCheckBox");
						
						if(checkbox != null)
						{
							checkbox.IsVisible = false;
						}
					}
				}
				
				updating = false;
			}
		}
		
		private void hideNavigationPad()
		{
			// mapModePad is found in Start; showNavigationPad below sets the same flag back.
			mapModePad.IsVisible = false;
		}
		
		private void showNavigationPad()
		{
			mapModePad.IsVisible = true;
		}
		
		/**
		* Events listener
		*/
		public void DispatchEvent(GameEvent e)
		{
			// Only events whose target matches this runtime type's name are handled.
			if(e.target == GetType().Name)
			{			
				switch (e.gameEvent)
				{
					case GameEventType.ToggleMute :
						// The event's control is passed on; a null monoData there takes the tile
						// path.
						ToggleMutePlayingGeoSound(e.control, null);
					break;
    				case GameEventType.StartPlayList :
						startChannelPlayList();
    				break;
    				case GameEventType.StopPlayList :
						IxnoTor.Instance.PlayListMode = false;
    				break;
					case GameEventType.PlayListNextGeoSound :
						// Next-geosound events are ignored outside playlist mode.
						if(IxnoTor.Instance.PlayListMode)
						{
							UnityEngine.Debug.Log("PlayNextGeoSound");
							playListNextGeoSound();
						}
	    			break;
					case GameEventType.Close :
						closePlayingGeoSound();
	    			break;
					case GameEventType.OpenGeoSoundPanel :
						CGuiFlatGeoSound.Instance.OpenGeoSoundPanel(e.control);
	    			break;
					case GameEventType.showNavigationPad :
						showNavigationPad();
					break;
					case GameEventType.hideNavigationPad :
						hideNavigationPad();
					break;
				}
			}
		}
		
		////////////////////////////////////////////////////////////
		//////////////////////// Unity functions ///////////////////
		////////////////////////////////////////////////////////////
		
		void Start()
		{		
			// The tile starts hidden with empty title and author.
			geoSoundTitle.Text = geoSoundAuthor.Text = string.Empty;
			GeoSoundBlock.IsVisible = false;
			
			mainPanel = gameObject.transform.GetComponent<dfPanel>();
			
			mainPanel.ZOrder = 35;
			if(mainPanel != null)
			{
				// Centres GeoSoundBlock horizontally in the footer. A footer 800 wide with a block
				// 400 wide gives x = 200.
				Vector3 newPosition = new Vector3((mainPanel.Width - GeoSoundBlock.Width) / 2 , 
				                                  GeoSoundBlock.RelativePosition.y, 
				                                  GeoSoundBlock.RelativePosition.z);
				GeoSoundBlock.RelativePosition = newPosition;
				
				scrollPanel = SoundListPanel.Find<dfScrollPanel>("SoundScrollPanel");
				
				dfButton followUserButton = mainPanel.Find<dfButton>("FollowUserButton");
				// lastManualMode starts false. So when Manual is false, the first Update changes
				// nothing, and this disabled state holds until manual mode turns on.
				followUserButton.enabled = false;
				mapModePad = mainPanel.Find<dfPanel>("MapModePanel");
				
				dfPanel appBack = mainPanel.Find<dfPanel>("BackApplication");
				appBack.enabled = false;
			}
			
			// Both update methods and the list loader use this dictionary, so it must exist before
			// the first Update.
			displayedGeoSounds = new Dictionary<string, dfPanel>();
			
			// From here on, DispatchEvent receives every GameEvent raised.
			CEvents.instance.AddListener<GameEvent>(DispatchEvent);
		}
		
		string lastUpdatedGeoSoundDoi = string.Empty;
		string lastUpdatedGeoSoundTitle = string.Empty;
		/// <summary>
		/// A geosound counts as new when its doi or its title differs from the last ones shown on
		/// the tile.
		/// </summary>
		bool isNewGeoSoundPlaying()
		{
			return CGeoSound.Instance.CurrentPlayingGeosound.doi != lastUpdatedGeoSoundDoi ||
				CGeoSound.Instance.CurrentPlayingGeosound.title != lastUpdatedGeoSoundTitle;
		}
		private void updateGeoSoundInfo()
		{
			if(updating)
				return;
			
			updating = true;
			
			// The counter always reads "1 / n", with n at least 1.
			countPlaying.Text = "1 / " + System.Math.Max(1, CGeoSound.Instance.CountPlayingGeoSound);
			
			
			if(isNewGeoSoundPlaying()) // Update if new geosound is playing
			{
				// An empty doi means nothing is playing, so the tile is hidden.
				if(CGeoSound.Instance.CurrentPlayingGeosound.doi != string.Empty)
				{
					float remainingTime;
					
					lastUpdatedGeoSoundDoi = CGeoSound.Instance.CurrentPlayingGeosound.doi;
					geoSoundTitle.Text = lastUpdatedGeoSoundTitle = CGeoSound.Instance.CurrentPlayingGeosound.title;
					geoSoundAuthor.Text = CGeoSound.Instance.CurrentPlayingGeosound.author;
						geoSoundDuration.Text = " / " + CGeoSound.Instance.CurrentPlayingGeosound.duration + " s";
						geoSoundTime.Text = System.Math.Floor(CGeoSound.Instance.CurrentPlayingMarker.MarkerAudioSource.time).ToString();
					
					if(geoSoundRemainingTime != null)
					{				
						remainingTime = (float)CGeoSound.Instance.CurrentPlayingGeosound.duration - CGeoSound.Instance.CurrentPlayingMarker.MarkerAudioSource.time;
						geoSoundRemainingTime.Text = string.Format("{0}:{1:00}", (int)(remainingTime / 60), (int)(remainingTime % 60));
						geoSoundRemainingTime.Color = CGraphic.CreateRGBAColor(CChannel.Instance.CurrentChannel.color, 255);
					}
					
					GeoSoundBlock.IsVisible = true;
					
					dfCheckbox checkbox = GeoSoundBlock.Find<dfCheckbox>("SoundCheckBox");
					if(checkbox != null)
					{
						checkbox.IsChecked = CGeoSound.Instance.CurrentPlayingMarker.CheckMarkerStatus(MarkerStatusFlag.Mute);
					}
					
					// Load geosound sprite
					if(coroutine != null)
						StopCoroutine(coroutine);
					
					string url;
					if(CGeoSound.Instance.CurrentPlayingGeosound.hasPicture)
					{
						url = WebController.GetGeoSoundPictureURL(lastUpdatedGeoSoundDoi,
						        (int)geoSoundPicture.Width,
						        (int)geoSoundPicture.Height);
							
						StartCoroutine(coroutine = LoadPicture(url));
					}
					else if(CChannel.Instance.CurrentChannel.hasPicture)
					{
						url = WebController.GetChannelPictureURL(CChannel.Instance.CurrentChannel.doi,
						                                          (int)geoSoundPicture.Width, 
						                                          (int)geoSoundPicture.Height);
						StartCoroutine(coroutine = LoadPicture(url));
					}
					else
					{
						geoSoundPicture.Texture = defaultPicture;
					}
				}
				else
				{
					lastUpdatedGeoSoundDoi = string.Empty;
					GeoSoundBlock.IsVisible = false;
				}
			}
			else if(CGeoSound.Instance.CurrentPlayingMarker != null)
			{
				// For the same geosound, only elapsed and remaining time are refreshed each frame.
				geoSoundTime.Text = System.Math.Floor(CGeoSound.Instance.CurrentPlayingMarker.MarkerAudioSource.time).ToString();
				
				if(geoSoundRemainingTime != null)
				{				
					float remainingTime = (float)CGeoSound.Instance.CurrentPlayingGeosound.duration - CGeoSound.Instance.CurrentPlayingMarker.MarkerAudioSource.time;
					geoSoundRemainingTime.Text = string.Format("{0}:{1:00}", (int)(remainingTime / 60), (int)(remainingTime % 60));
				}
			}
			
			updating = false;
		}
		
		bool lastManualMode = false;
		void updateGpsMapModeControls()
		{
			// Acts only when manual mode changes. Manual mode enables the map pad and disables
			// follow-user; automatic mode does the reverse.
			if(lastManualMode != CGui.loc.Manual)
			{
				lastManualMode = CGui.loc.Manual;
				const string strFollowUser = "FollowUserButton",
				             strMap  = "MapModePanel";
				
				dfButton followUserButton = mainPanel.Find<dfButton>(strFollowUser);
				dfPanel modePad = mainPanel.Find<dfPanel>(strMap);
				
				if(CGui.loc.Manual)
				{
					followUserButton.enabled = false;
					modePad.enabled = true;
				}
				else
				{
					followUserButton.enabled = true;
					modePad.enabled = false;
				}
			}
		}
		
		public void Update()
		{
			// The tile refresh runs before the list refresh. If the tile refresh is still running,
			// updating is set and the list pass returns with a warning.
			updateGeoSoundInfo();
			updatePlayingGeoSoundList();
			updateGpsMapModeControls();
		}
		
		#region coroutine
		IEnumerator coroutine;
		IEnumerator LoadPicture(string url)
		{
		    // Sets the picture only when the download reports no error. It then clears coroutine,
		    // so updateGeoSoundInfo does not try to stop a load that has finished.
		    WWW www = new WWW(url);
	        yield return www;
			
	        // check for errors
	        while(!www.isDone)
				yield return null;
	        if( www.error == null )
	        {
	            geoSoundPicture.Texture = www.texture;
	        }
			
			coroutine = null;
	    }
		#endregion
	}
}
