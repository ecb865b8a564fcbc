/*
 * Places a geolocated sound on the map and drives its playback. Coordinates are kept in both WGS84
 * and EPSG:900913 through the Map's transforms, and Reposition turns the projected offset from the
 * map center into a world position. Each frame, once the marker is ready or fully downloaded,
 * Update refreshes a CDisplayMarker and applies fades and distance attenuation through a lazily
 * built CAudioManager. Entering or leaving the trigger of the object named "[location marker]"
 * calls Play per GeoSoundType. Static fields share the map object, the location marker, fade
 * duration and the playing message across all markers.
 */
using UnityEngine;
using UnitySlippyMap;
using System.Collections.Generic;

using IXNOTOR;
using EVENTS;

namespace UnitySlippyMap
{
	/// <summary>
	/// Location marker.
	/// </summary>
	public class Marker : MonoBehaviour {
		/// <summary>
		/// Volume floor used instead of zero when a sound is restarted or muted.
		/// </summary>
		public const float MIN_VOLUME = 0.0001f;

		private string markerDoi = string.Empty;

		/// <summary>
		/// Kept in step by the two coordinate setters; index 0 feeds world x and index 1 world z in
		/// Reposition.
		/// </summary>
		private double[] coordinatesWGS84 = new double[2];
		private double[] coordinatesEPSG900913 = new double[2];

		/// <summary>
		/// Shared by every marker and changed only through FadeDuration.
		/// </summary>
		private static float fadeDuration  = 5f;

		public Map Map;
		private static GameObject _mapGo;
		public double markerDistance;
		/// <summary>
		/// Looked up by name and cached statically; while no "[Map]" object exists the lookup
		/// repeats on each access and yields null.
		/// </summary>
		protected static GameObject mapGo {
			get {
				if (Marker._mapGo == null)
				{
					Marker._mapGo = GameObject.Find("[Map]");
				}
				return Marker._mapGo;
			}
		}

		public string MarkerDoi {
			get {
				return markerDoi;
			}
			set {
				markerDoi = value;
			}
		}

		public bool MarkerLinkedToSoundCourse {
			get;
			set;
		}

		public int MarkerRank {
			get;
			set;
		}

		public bool MarkerReady {
			get;
			set;
		}
		public bool MarkerSoundReady {
			get;
			set;
		}

		private bool inSituOnly = false;
		public bool PlayedOnce;

		public float DownloadProgress {
			get;
			set;
		}

		private bool markerSoundPlaying = false;
		public bool MarkerSoundPlaying {
			get {
				return markerSoundPlaying;
			}
			set {
				markerSoundPlaying = value;
			}
		}

		public bool ToBeDeleted {
			get;
			set;
		}

		public bool MovingMode {
			get;
			set;
		}

		public uint MarkerStatus {
			get;
			set;
		}
		public void ResetMarkerStatus() {
			this.MarkerStatus = 0;
		}
		/// <summary>
		/// Sets the flag's bits with OR, so flags accumulate until removed or reset.
		/// </summary>
		public void AddMarkerStatus(MarkerStatusFlag flag) {
			this.MarkerStatus |= (uint) flag;
		}
		/// <summary>
		/// Clears only this flag's bits and leaves the others as they are.
		/// </summary>
		public void RemoveMarkerStatus(MarkerStatusFlag flag) {
			this.MarkerStatus &= ~ (uint) flag;
		}
		/// <summary>
		/// True only when every bit of the flag is set; a flag of value 0 always tests true.
		/// </summary>
		public bool CheckMarkerStatus(MarkerStatusFlag flag) {
			return (this.MarkerStatus & (uint) flag) == (uint) flag;
		}
		
		/// <summary>
		/// A null assignment is ignored. Otherwise the projected copy is recomputed through Map and
		/// the marker moves at once, so Map must be set before coordinates are assigned.
		/// </summary>
		public double[] CoordinatesWGS84
		{
			get { return this.coordinatesWGS84; }
			set {
				if (value == null) {
					return;
				}
				this.coordinatesWGS84 = value;
				this.coordinatesEPSG900913 = this.Map.WGS84ToEPSG900913Transform.Transform(this.coordinatesWGS84);
				Reposition();
			}
		}
		
		/// <summary>
		/// Mirrors CoordinatesWGS84: null is ignored, the geographic copy is derived from the
		/// projected one, then Reposition runs.
		/// </summary>
		public double[] CoordinatesEPSG900913
		{
			get { return this.coordinatesEPSG900913; }
			set {
				if (value == null) {
					return;
				}
				this.coordinatesEPSG900913 = value;
				this.coordinatesWGS84 = this.Map.EPSG900913ToWGS84Transform.Transform(this.coordinatesEPSG900913);
				Reposition();
			}
		}

		/// <summary>
		/// One static gate for all markers: while true, Play does nothing for any marker whose
		/// isSynchro is true.
		/// </summary>
		private static bool waitSynchro = true;
		public static bool WaitSynchro {
			get {
				return waitSynchro;
			}
			set {
				waitSynchro = value;
			}
		}
		public bool SynchroCountDone {
			get;
			set;
		}
		/// <summary>
		/// Requires both the channel's synchro state and this marker's Synchro flag.
		/// </summary>
		public bool isSynchro {
			get {
				return CChannel.Instance.isSynchro && this.CheckMarkerStatus(MarkerStatusFlag.Synchro);
			}
		}
		public bool isStreamLive {
			get {
				return this.CheckMarkerStatus(MarkerStatusFlag.StreamLive);
			}
		}
		public double RadiusInMeters {
			get;
			set;
		}

		private GeoSoundType geoSoundType = GeoSoundType.none;
		public GeoSoundType GeoSoundType {
			get {
				return geoSoundType;
			}
			set {
				geoSoundType = value;
			}
		}

		private Transform _geoSoundTransform;
		/// <summary>
		/// Finds the child named "GEOSOUND(Clone)" and caches it; while it is missing, the search
		/// repeats on each access.
		/// </summary>
		public Transform GeoSoundTransform {
			get {
				if (this._geoSoundTransform == null) {
					this._geoSoundTransform = this.transform.FindChild ("GEOSOUND(Clone)");
				}
				return this._geoSoundTransform;
			}
		}
		
		private AudioSource markerAudioSource;
		public AudioSource MarkerAudioSource {
			get {
				if (this.markerAudioSource == null && GeoSoundTransform!=null) {
					this.markerAudioSource = this.GeoSoundTransform.GetComponent<AudioSource> ();
				}
				return this.markerAudioSource;
			}
			set {
			}
		}

		/// <summary>
		/// False whenever no audio manager can be built yet, for example before MarkerReady.
		/// </summary>
		public bool IsPlaying(){
			if(AudioManager!=null){
				return AudioManager.IsPlaying();
			}
			return false;
		}

		public float PlayingSoundVolume { 
			get {
				if (AudioManager != null) {
					return AudioManager.GetPlayingSoundVolume();
				}
				return 0f;
			}
		}

		/// <summary>
		/// The message marker currently playing; while it is set, every other marker is reduced to
		/// 20% in UpdateAttenuation.
		/// </summary>
		private static Marker messagePlaying;
		public AnimationCurve attenuationCurve;

		private static GameObject _locationMarker;
		/// <summary>
		/// Cached position of the user, used as the listening point for distance attenuation.
		/// </summary>
		private GameObject locationMarker {
			get {
				if (Marker._locationMarker == null) {
					Marker._locationMarker = GameObject.Find ("[location marker]");
				}
				return Marker._locationMarker;
			}
		}
		
		/// <summary>
		/// Fade state read by UpdateFade: fadeCpt counts seconds since Play started a fade from
		/// fadeInitVol toward fadeFinalVol.
		/// </summary>
		private float fadeCpt = 0;
		private float fadeInitVol = 0;
		private float fadeFinalVol = 0;
		private bool fading = false;
		/// <summary>
		/// Values outside 1 to 5 are ignored and the previous duration stays.
		/// </summary>
		public static float FadeDuration{
			set{
				if(value>=1 && value<=5){
					fadeDuration = value;
				}
			}
		}
		

		private CDataMonoGeoSound dataMonoGeoSound;
		public CDataMonoGeoSound DataMonoGeoSound {
			get{
				if(dataMonoGeoSound == null && gameObject.GetComponent<CDataMonoGeoSound>()!=null){
					dataMonoGeoSound = gameObject.GetComponent<CDataMonoGeoSound>();		
				}
				return dataMonoGeoSound;
			}
		}

		private bool markerDisplayed = false;

		public void PlayBlinkEffect(){
			this.displayMarker.PlayBlinkEffect ();
		}
		
		private CDisplayMarker displayMarker;
		/// <summary>
		/// Created on demand except after OnDestroy. Update and PlayBlinkEffect use the field,
		/// which Start fills.
		/// </summary>
		protected CDisplayMarker DisplayMarker {
			get {
				if (this.displayMarker == null && !this.flagDestroying) {
					displayMarker = new CDisplayMarker (this.gameObject, this);
				}
				return this.displayMarker;
			}
		}

		private CAudioManager audioManager;
		/// <summary>
		/// Built only once MarkerReady is true: from the stream URL for a live stream, otherwise
		/// from the GEOSOUND AudioSource. If neither is available it stays null and callers skip
		/// audio work; nothing is built after OnDestroy.
		/// </summary>
		protected CAudioManager AudioManager {
			get {
				if (this.MarkerReady && this.audioManager == null && !this.flagDestroying) {
					if (isStreamLive) {
						this.audioManager = new CAudioManager (this.gameObject, this, DataMonoGeoSound.streamurl);
					} else if (MarkerAudioSource != null) {
						this.audioManager = new CAudioManager (this.gameObject, this, MarkerAudioSource);
					}
				}
				return this.audioManager;
			}
		}

		private bool flagDestroying = false;
		/// <summary>
		/// Marks destruction so the lazy properties stop building, and stops any audio manager
		/// already created.
		/// </summary>
		public void OnDestroy ()
		{
			this.flagDestroying =  true;
			this.displayMarker = null;
			if (audioManager != null) {
				this.audioManager.StopAudioManager ();
			}
		}

		/// <summary>
		/// When focus returns, resumes playback if the audio manager reports its stream as playing.
		/// </summary>
		void OnApplicationFocus (bool hasFocus)
		{
			if (!this.flagDestroying) {
				if (hasFocus && this.AudioManager != null && this.AudioManager.IsStreamPlaying) {
					this.AudioManager.Play ();
				}
			}
		}

		void Start(){
			this.displayMarker = new CDisplayMarker (this.gameObject, this);
		}
		
		protected void Update (){
			// Nothing runs until the marker is ready or its download has reached 1.
			if (!this.MarkerReady && this.DownloadProgress < 1) {
				return;
			}
			// The playing colour is initialised once, on the first ready frame.
			if (this.MarkerReady && !this.markerDisplayed) {
				this.markerDisplayed = true;
				this.displayMarker.InitPlayingColor ();
			}

			// Replays a trigger entry that OnTriggerEnter deferred because the download or the
			// display was unfinished.
			if(triggerEnter && this.DownloadProgress == 1){
				if(this.displayMarker.MarkerDisplayed){
					OnTriggerEnter(triggerCollider);
					triggerEnter = false;
				}
			}
			
			// Non-owners get the owner mark and inherit the InSitu restriction; owners are never
			// restricted.
			if (gameObject.transform.localScale.x != Map.HalfMapScale) {
				if (!CUserRights.IsOwner (this.DataMonoGeoSound)) {
					this.displayMarker.UpdateOwnerMark ();
					this.inSituOnly = this.CheckMarkerStatus (MarkerStatusFlag.InSitu);

				} else {
					 this.inSituOnly = false;
				}
				
				this.displayMarker.UpdateBorneDisplayed (false);
				this.displayMarker.UpdatePlayingColor ();
				
				this.displayMarker.ShowMarker (this);
				
				
				this.displayMarker.UpdateDisplayedMarker ();
				
				this.displayMarker.UpdateLinkedToSoundCourseStatus ();
				
				// Fades and attenuation start only after the marker is displayed and has a
				// geosound transform.
				if (this.displayMarker.GeoSoundTransform != null && this.markerDisplayed) {	
					this.UpdateFade();
					this.UpdateAttenuation();
				}
			}
			// Runs every frame, so a change of map center moves the marker.
			this.Reposition ();
			
			this.displayMarker.UpdateLoadingScale ();
			this.displayMarker.UpdateSelectFromMapMode ();
		}

		/// <summary>
		/// Linear fade: with duration 5, start 0 and target 1, after 2.5 s the volume is Lerp(0, 1,
		/// 0.5) = 0.5. Once the counter reaches the duration, the target is set exactly and fading
		/// ends.
		/// </summary>
		private void UpdateFade ()
		{
			if (this.AudioManager != null && this.fading) {
				if (this.fadeCpt >= fadeDuration) {
					this.AudioManager.SetVolume (this.fadeFinalVol);
					this.fading = false;
				} else {
					this.AudioManager.SetVolume (Mathf.Lerp (this.fadeInitVol, this.fadeFinalVol, this.fadeCpt / fadeDuration));
					this.fadeCpt += Time.deltaTime;
				}	
			}

		}

		private bool endAudioTriggeredOnce = false;
		private bool endAudioTriggered = false;
		/// <summary>
		/// Invoked when the playlist item's remaining time runs out: marks the end as handled,
		/// stops this marker and asks for the next playlist geosound.
		/// </summary>
		private void onEndAudioTriggered(){
			this.endAudioTriggeredOnce = true;
			this.endAudioTriggered = false;
			this.Play(false);
			CEvents.instance.Raise(new GameEvent(GameEventType.PlayListNextGeoSound, "CLayoutFooter"));

		}
		
		private void UpdateAttenuation() {
						
			// Outside playlist mode the end guard is cleared, so a later playlist run can schedule
			// its callback again.
			if(!IxnoTor.Instance.PlayListMode){
				
				endAudioTriggeredOnce = false;
			}
			//----------------------Play once Audio Manager
			if (this.AudioManager != null && this.displayMarker.MarkerDisplayed && this.markerSoundPlaying && !this.AudioManager.IsPlaying()) {
				// A marker flagged Once that has already played is not restarted.
				if(CheckMarkerStatus(MarkerStatusFlag.Once) && this.PlayedOnce){
					return;
				}
				// Restarts from the volume floor; balise, message and zone sounds restart only
				// through trigger entry.
				this.AudioManager.SetVolume(Marker.MIN_VOLUME);			
				if(geoSoundType!=IXNOTOR.GeoSoundType.balise && geoSoundType!=IXNOTOR.GeoSoundType.message  && geoSoundType!=IXNOTOR.GeoSoundType.zone){
					this.Play(true);
					this.PlayedOnce = true;
					if(AudioManager.IsPlaying()){
						CGeoSound.Instance.SetCurrentPlayingGeoSound(this.DataMonoGeoSound, this);
					}
				}
			}
			if (this.AudioManager != null && this.AudioManager.IsPlaying ()) {
				
				// Scheduled once per item, for the remaining time: a duration of 120 with playback
				// at 30 fires after 90 seconds.
				if(IxnoTor.Instance.PlayListMode && !this.endAudioTriggeredOnce && !this.endAudioTriggered){
					this.endAudioTriggered = true;
					this.Invoke("onEndAudioTriggered",(float)DataMonoGeoSound.duration - this.MarkerAudioSource.time);
				}
				if(this.geoSoundType == GeoSoundType.message){
					Marker.messagePlaying = this;
				}
				
				// Muted markers stay at the volume floor and are paused when the application asks
				// for sound to stop.
				if (this.CheckMarkerStatus (MarkerStatusFlag.Mute)) {
					this.AudioManager.SetVolume (Marker.MIN_VOLUME);
					if (CApplication.isStopSound) {
						this.Pause ();
					}
				} else {
					// relativedist is 1 at the marker and 0 at the collider radius: radius 10 at
					// distance 4 gives 0.6, which the curve maps before scaling by the data
					// volume.
					if (this.geoSoundType == GeoSoundType.stereo || this.geoSoundType == GeoSoundType.none || this.geoSoundType == GeoSoundType.binaural) {
						float distance = 0f;
						
						float TargetsphereSize = this.gameObject.GetComponent<SphereCollider> ().radius;
						distance = Vector3.Distance (locationMarker.transform.position, transform.position);
						float relativedist = 1.0f-(distance / TargetsphereSize);
						
						float volume = attenuationCurve.Evaluate(relativedist) * (float)DataMonoGeoSound.volume;
						
						 AudioManager.SetVolume (volume);
						
					} else if (this.AudioManager != null && !this.fading) {
						// Other types use the data volume, unless a fade is controlling the level.
						this.AudioManager.SetVolume ((float)DataMonoGeoSound.volume);
					}
					// While a message plays, all other markers drop to 20%: a volume of 0.5
					// becomes 0.1.
					if(this.geoSoundType != GeoSoundType.message && Marker.messagePlaying!=null){
						this.AudioManager.SetVolume(this.AudioManager.GetVolume() * 0.2f);
					}
				}
			} else if(this.geoSoundType == GeoSoundType.message && Marker.messagePlaying == this){
				// Only the marker holding the shared message slot releases it, once it is silent.
				Marker.messagePlaying = null;
			}
		}
		
		private bool flagOnce = false;

		/// <summary>
		/// Deferred trigger entry, replayed by Update once download and display are complete.
		/// </summary>
		private bool triggerEnter = false;
		private Collider triggerCollider;

		/// <summary>
		/// Raises the trigger enter event.
		/// </summary>
		/// <param name="collider">Collider.</param>
		private void OnTriggerEnter(Collider collider){
			// Only the user's position object triggers playback.
			if(collider.gameObject.name == "[location marker]"){
				
				// InSitu-only markers ignore entry while the location is set manually.
				if(this.inSituOnly && IxnoTor.Instance.GetComponent<CLocation>().Manual){
					return;
				}
				
				if(this.DownloadProgress < 1 || !displayMarker.MarkerDisplayed){
					
					this.triggerEnter = true;
					this.triggerCollider = collider;
					return;
				
				}
				
				// Continuous types always start on entry. Message and balise start only when
				// silent, or for a balise that is playing and fading.
				if (GeoSoundType == GeoSoundType.none ||
				    GeoSoundType == GeoSoundType.stereo ||
				    GeoSoundType == GeoSoundType.binaural ||
				    GeoSoundType == GeoSoundType.ambient ||
				    GeoSoundType == GeoSoundType.zone ||
				    GeoSoundType == GeoSoundType.message && !this.IsPlaying() || 
				    GeoSoundType == GeoSoundType.balise && !this.IsPlaying() ||
				    GeoSoundType == GeoSoundType.balise && this.IsPlaying() && this.fading)
				{
				
					CGeoSound.Instance.SetCurrentPlayingGeoSound(this.DataMonoGeoSound, this);
					this.Play(true);
					if(GeoSoundType == GeoSoundType.balise){
						flagOnce = true;
					}
				}
				
				// Entering a balise fades out every other playing balise on the map, skipping the
				// location marker, "OSM" and itself.
				if(GeoSoundType == GeoSoundType.balise && mapGo!=null){
					foreach(Transform t in mapGo.transform)
					{	
						if(t.name != "[location marker]" && t.name != "OSM" && 
						   t.name != this.transform.name && 
						   (t.GetComponent(typeof(Marker)) as Marker)!=null &&
						   (t.GetComponent(typeof(CDataMonoGeoSound)) as CDataMonoGeoSound)!=null &&
						   (t.GetComponent(typeof(Marker)) as Marker).IsPlaying()  &&
						   (t.GetComponent(typeof(CDataMonoGeoSound)) as CDataMonoGeoSound).geoSoundType == GeoSoundType.balise)
						{
							(t.GetComponent(typeof(Marker))as Marker).Play(false,true);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Leaving stops the continuous types, ambient with a fade. Nothing is stopped in playlist
		/// mode or while in synchro.
		/// </summary>
		private void OnTriggerExit(Collider collider){
			if(collider.gameObject.name == "[location marker]"){
				this.triggerEnter = false;
				if (GeoSoundType == GeoSoundType.stereo ||
				    GeoSoundType == GeoSoundType.none ||
				    GeoSoundType == GeoSoundType.binaural ||
				    GeoSoundType == GeoSoundType.ambient ||
				    GeoSoundType == GeoSoundType.zone) {
					flagOnce = false;
					bool isAmbient = this.geoSoundType == GeoSoundType.ambient ? true : false; 
					if(!IxnoTor.Instance.PlayListMode && !isSynchro){
						this.Play (false, isAmbient);
					}
				}
				
			}
		}
		
		
		
		private void historyActionDelegate (Dictionary<string, object> j){
			CError.Instance.ResetError("createUserHistory");
		}
		
		private void geosoundActionDelegate (string action, Dictionary<string, object> j){
			CError.Instance.ResetError(action);
		}
		
		/// <summary>
		/// Returns this for chaining; does nothing when there is no audio manager.
		/// </summary>
		public Marker SetVolume(float volume){
			if (AudioManager != null) {
				this.AudioManager.SetVolume (volume);
			}
			return this;
			
		}
		
		
		/// <summary>
		/// Needs an audio manager with a source, and waits while synchro gating applies. Starting
		/// sets spatial blend and an initial volume per type, then either fades toward 1 or zeroes
		/// types whose level UpdateAttenuation raises. Stopping fades to 0 and calls Stop after
		/// fadeDuration, or zeroes at once and stops after 0.5 s for ambient and zone, 2 s
		/// otherwise.
		/// </summary>
		public Marker Play( bool play, bool fade = false){
			
			
			if(AudioManager != null && AudioManager.HasAudioSource()){
				
				if(!this.isSynchro || Marker.WaitSynchro == false){
					if (play) {
						if(CheckMarkerStatus(MarkerStatusFlag.Once) && this.PlayedOnce){
							return this;
						}
						if(this.geoSoundType == GeoSoundType.stereo){
							
							this.AudioManager.SetVolume(Marker.MIN_VOLUME);
							
							this.AudioManager.SetSpatialBlend(1);
						
						}else if(this.geoSoundType == GeoSoundType.binaural){
							
							this.AudioManager.SetSpatialBlend(1);						
						
						}else if(this.geoSoundType == GeoSoundType.none){
							
							this.AudioManager.SetVolume(Marker.MIN_VOLUME);
							
							this.AudioManager.SetSpatialBlend(0);
						
						}else if(this.geoSoundType ==  GeoSoundType.balise || 
						         this.geoSoundType ==  GeoSoundType.ambient ||
						         this.geoSoundType ==  GeoSoundType.zone ||
						         this.geoSoundType ==  GeoSoundType.message){
							
							this.AudioManager.SetVolume(1);
							
							this.AudioManager.SetSpatialBlend(0);
						}
						
						
						if(fade){
							this.fading = true;
							this.fadeCpt = 0;
							this.fadeInitVol = this.AudioManager.GetVolume();
							this.fadeFinalVol = 1;
						}else{
							this.fading = false;
							if(this.geoSoundType ==  GeoSoundType.stereo || 
							   this.geoSoundType ==  GeoSoundType.none || 
							   this.geoSoundType ==  GeoSoundType.ambient ||
							   this.geoSoundType ==  GeoSoundType.zone ||
							   this.geoSoundType ==  GeoSoundType.message){
								this.AudioManager.SetVolume(0);
							}	
						}
						
						// Cancels any delayed Stop left by an earlier stop request, so it cannot
						// cut off this start.
						this.CancelInvoke("Stop");
						// Actual start, play-history and play-count calls happen only when idle.
						if(!this.AudioManager.IsPlaying()){
					
							this.AudioManager.Play();
							this.markerSoundPlaying = true;
							if(CUser.Instance.IsConnected){
								CUserHistory.Instance.createUserHistoryPlayed(this.markerDoi, new UserHistoryActionDelegate(historyActionDelegate));
							}
							CGeoSound.Instance.incGeoSoundPlay (this.markerDoi, new GeoSoundActionDelegate(geosoundActionDelegate));
						}
						this.PlayedOnce = true;

					} else{
							if(fade){
								this.fading = true;
								this.fadeCpt = 0;
								this.fadeInitVol =this.AudioManager.GetVolume();
								this.fadeFinalVol = 0;
								this.Invoke("Stop",fadeDuration);
							}else{
							
								this.AudioManager.SetVolume(0);
								if(this.geoSoundType == GeoSoundType.ambient || this.geoSoundType == GeoSoundType.zone){
									this.Invoke("Stop",0.5f);
									// Only ambient and zone clear markerSoundPlaying when stopping
									// without a fade.
									this.markerSoundPlaying = false;
								}else{
									this.Invoke("Stop",2f);
								}
							}
					}
				}
			}
			return this;
		}
		
		/// <summary>
		/// Assumes AudioManager is non-null; this is also the target of the delayed Invoke calls
		/// from Play.
		/// </summary>
		public void Stop(){
			this.AudioManager.Stop();
		}
		
		public void Pause(){
			this.AudioManager.Pause ();
		}
		
		/// <summary>
		/// Reposition this marker on the map.
		/// </summary>
		private void Reposition()
		{

			// Offset from the map center in projected meters. An x offset beyond half the earth
			// circumference is wrapped by one full circumference: +0.6 of a circumference becomes
			// -0.4. Height is fixed at 0.001.
			double[] position = new double[2] {
				this.coordinatesEPSG900913[0] - this.Map.CenterEPSG900913[0],
				this.coordinatesEPSG900913[1] - this.Map.CenterEPSG900913[1]
			};
			
			double absvalue = position[0];
			if (absvalue < 0) { absvalue = -absvalue; }
			if (absvalue > GeoHelpers.HalfEarthCircumference) {
				position[0] += position[0] > 0 ? -GeoHelpers.EarthCircumference : GeoHelpers.EarthCircumference;
			}
					
			this.gameObject.transform.position = new Vector3(
				position[0] != 0 ? (float)position[0] * this.Map.ScaleMultiplier : 0,
				0.001f,
		         position[1] != 0 ? ((float) position[1] )* this.Map.ScaleMultiplier : 0);
		}

		/// <summary>
		/// Adds the map's world position to this marker's position; a map at the origin leaves it
		/// unchanged, and each call adds the offset again.
		/// </summary>
		public virtual void UpdateMarker(){
			Vector3 localPos = this.Map.gameObject.transform.position;
		
			if (localPos != Vector3.zero) {
				this.gameObject.transform.position += localPos;
			}
		}
	}

}
