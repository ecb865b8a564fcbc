/*
 * Plays a map marker's sound in one of two ways, chosen by which constructor is used: through a
 * Unity AudioSource, or by streaming a URL through the native BASS library. Play, Stop, Pause,
 * SetVolume and the queries check whether audioSource is set and otherwise use the stream path,
 * which works through streamAudioSource and streamId. BASS setup is shared static state. The first
 * stream-based instance initializes it, and FreeAudioManager clears the flag so the next
 * stream-based instance initializes it again. On the stream path, each Play opens a new stream
 * handle and Stop frees it, and marker.MarkerSoundPlaying is kept in step with the playing state.
 */
using System;
using UnityEngine;

namespace IXNOTOR
{	
	public partial class CAudioManager 
	{
		public enum flags : int
		{
			BASS_DEFAULT = 0
		}
		public enum ChannelAttributes: int
		{
		BASS_ATTRIB_FREQ = 1,		// sample rate
		BASS_ATTRIB_VOL  = 2,		// volume
		}
		public enum configs : int { }
		[System.Runtime.InteropServices.DllImport ("bass")]		
		public static extern bool BASS_Init(int device, int freq, int flag, System.IntPtr hwnd, System.IntPtr clsid);
		[System.Runtime.InteropServices.DllImport ("bass")]		
		public static extern bool BASS_SetConfig(configs config, int value);
		[System.Runtime.InteropServices.DllImport ("bass")]		
		public static extern int BASS_StreamCreateURL(string url, int offset, flags flag, System.IntPtr dproc, System.IntPtr user) ;
		[System.Runtime.InteropServices.DllImport ("bass")]		
		public static extern bool BASS_ChannelPlay(int stream, bool restart);
		[System.Runtime.InteropServices.DllImport ("bass")]		
		public static extern bool BASS_ChannelStop(int stream);		
		[System.Runtime.InteropServices.DllImport ("bass")]		
		public static extern bool BASS_ChannelSetAttribute(int stream, ChannelAttributes flag, float volume);		
		[System.Runtime.InteropServices.DllImport ("bass")]
		public static extern bool BASS_SetDevice(int device);		
		[System.Runtime.InteropServices.DllImport ("bass")]		
		public static extern bool BASS_SetVolume(float volume);		
		[System.Runtime.InteropServices.DllImport ("bass")]		
		public static extern bool BASS_StreamFree(int stream);
		[System.Runtime.InteropServices.DllImport ("bass")]
		public static extern bool BASS_Free();
		
		/// <summary>
		/// Device index shared by all instances; it is passed to BASS_Init and selected with
		/// BASS_SetDevice before each group of stream calls.
		/// </summary>
		private static int streamDevice = -1;
		private bool isStreamPlaying = false;
		public bool IsStreamPlaying { get {return this.isStreamPlaying;}}
		/// <summary>
		/// Static, so BASS_Init runs once across all instances until FreeAudioManager resets it.
		/// </summary>
		private static bool initBass = false;
		/// <summary>
		/// Handle returned by BASS_StreamCreateURL; 0 means no open stream. It is opened in Play
		/// and released in Stop or StopAudioManager.
		/// </summary>
		private int streamId = 0;
		private AudioSource audioSource = null;
		private GameObject mainObj;
		private UnitySlippyMap.Marker marker;
		/// <summary>
		/// Stored so that a volume set before Play is applied when the stream is created.
		/// </summary>
		private float streamVolume = 1.0f;
		private string streamAudioSource = string.Empty;
		/// <summary>
		/// Lets GetPlayingSoundVolume keep reporting the clip volume while the AudioSource is
		/// paused, as opposed to stopped.
		/// </summary>
		private bool markerSoundPaused = false;

		/// <summary>
		/// Does nothing unless BASS was initialized. Stop frees the stream only when
		/// isStreamPlaying is true, so this frees any handle Stop left open.
		/// </summary>
		public void StopAudioManager()
		{
			if (initBass)
			{
				BASS_SetDevice(streamDevice);
				this.Stop();
				if (streamId != 0)
				{
					BASS_StreamFree(streamId);
					streamId = 0;
				}
			}
		}
		
		/// <summary>
		/// Static; after this call, the next stream-based constructor runs BASS_Init again.
		/// </summary>
		public static void FreeAudioManager()
		{
			initBass = false;
			BASS_Free();
		}
		
		public bool HasAudioSource()
		{
			return (this.streamAudioSource != string.Empty || this.audioSource != null);
		}

		public void SetSpatialBlend(float spatialblend)
		{
			if (this.audioSource != null)
			{
				this.audioSource.spatialBlend = spatialblend;
			}
		}

		/// <summary>
		/// A clip's volume is changed only while it plays, so a value set on a stopped clip is
		/// dropped. A stream's volume is always stored and is applied again at the next Play.
		/// </summary>
		public void SetVolume(float volume)
		{
			if (this.audioSource != null)
			{
				if (this.audioSource.isPlaying)
				        this.audioSource.volume = volume;
			}
			else
			{
				this.streamVolume = volume;
				if (this.streamAudioSource != string.Empty)
					BASS_ChannelSetAttribute(streamId, ChannelAttributes.BASS_ATTRIB_VOL, volume);
			}
		}
		
		/// <summary>
		/// A stopped clip reports 0 even if its AudioSource volume is non-zero.
		/// </summary>
		public float GetVolume()
		{
			if (this.audioSource != null)
			{
				if (this.audioSource.isPlaying)
		        	return this.audioSource.volume;
			}
			else if (this.streamAudioSource != string.Empty)
				return this.streamVolume;
			return 0.0f;
		}
		
		public bool IsPlaying()
		{
			if (this.audioSource == null)
				return this.isStreamPlaying;
			
			return this.audioSource.isPlaying;
		}

		/// <summary>
		/// Unlike GetVolume, a paused clip still counts. For example, a clip at volume 0.5 returns
		/// 0.5 when paused and 0 when stopped.
		/// </summary>
		public float GetPlayingSoundVolume ()
		{
			if ( ( audioSource == null ) )
			{
				if ( isStreamPlaying )
				{
					return streamVolume;
				} else {
					return 0.0f;
				}
			} else if ( ( audioSource.isPlaying == false ) && ( markerSoundPaused == false ) )
			{
				return 0.0f;
			} else {
				return audioSource.volume;
			}
		}

		public CAudioManager(GameObject markerObject, UnitySlippyMap.Marker marker, AudioSource audioSource)
		{
			this.mainObj = markerObject;
			this.marker = marker;
			this.audioSource = audioSource;
			this.streamAudioSource = string.Empty;
		}
		
		/// <summary>
		/// BASS is initialized here at 44100 Hz by the first stream-based instance only.
		/// </summary>
		public CAudioManager(GameObject markerObject, UnitySlippyMap.Marker marker, string streamUrl)
		{
			this.mainObj = markerObject;
			this.marker = marker;
			this.audioSource = null;
			
			this.streamAudioSource = streamUrl;
			if (!initBass)
			{
				initBass = true;
				BASS_Init( streamDevice, 44100, 0, IntPtr.Zero, IntPtr.Zero);
			}
		}

		/// <summary>
		/// Does nothing if the sound is already playing. For a stream, each call opens a fresh
		/// stream from the URL.
		/// </summary>
		public void Play()
		{
            if(this.audioSource!= null)
            {
                if(!this.audioSource.isPlaying)
                {
                    this.audioSource.Play();
                    markerSoundPaused = false;
                    this.marker.MarkerSoundPlaying = true;
                }
            }
            else if (this.streamAudioSource != string.Empty && !this.isStreamPlaying)
            {
                markerSoundPaused = false;
                BASS_SetDevice(streamDevice);
                this.streamId = BASS_StreamCreateURL(streamAudioSource, 0, flags.BASS_DEFAULT, IntPtr.Zero, IntPtr.Zero);
                // A URL that cannot be opened gives a zero handle and leaves the flags false, so the
                // next Play tries again.
                this.marker.MarkerSoundPlaying = this.isStreamPlaying = (this.streamId != 0);
                // The volume is set before playback starts, so the stream begins at streamVolume.
                BASS_ChannelSetAttribute(this.streamId, ChannelAttributes.BASS_ATTRIB_VOL, this.streamVolume);
                BASS_ChannelPlay(this.streamId, false);
            }
		}
		
		public void Stop()
		{
			if (this.audioSource!= null)
            {
                // While marker.isSynchro is true, Stop leaves the clip playing and the flags
                // unchanged.
                if(!this.marker.isSynchro)
                {
                    this.audioSource.Stop();
					this.marker.MarkerSoundPlaying = markerSoundPaused = false;
                }
            }

            else if (this.streamAudioSource != string.Empty && this.isStreamPlaying)
            {
	            // Select the shared device, stop the channel, then free the handle and reset it to
	            // 0, so Play will open a new one.
	            BASS_SetDevice(streamDevice);
                BASS_ChannelStop(this.streamId);
	            BASS_StreamFree(this.streamId);
	            this.streamId = 0;
                this.marker.MarkerSoundPlaying = this.isStreamPlaying = false;
            }
		}
		
		/// <summary>
		/// Streams cannot be paused: they are stopped and freed, and the next Play opens the URL
		/// again.
		/// </summary>
		public void Pause()
		{
			if (this.audioSource!= null)
            {
                if(!this.marker.isSynchro)
                {
                    this.audioSource.Pause();
					markerSoundPaused = true;
                }
            }
			else
			{
				this.Stop();
			}
		}
       
	}
}
