using UnityEngine;
using System.Runtime.InteropServices;

namespace VRAudioKit
{    
	[RequireComponent(typeof(AudioListener))]
	[AddComponentMenu("VRAudioKit/HoaAudioListener")]
	public class HoaAudioListener : MonoBehaviour
	{
		#region plugin source declarations
		#if UNITY_IPHONE && !UNITY_EDITOR
			private const string _pluginName = "__Internal";
		#else
			private const string _pluginName = "audioplugin_vr_hoa_unity";
		#endif

		[DllImport(_pluginName)]
		private static extern int create_listener();

		[DllImport(_pluginName)]
		private static extern int delete_listener();

		[DllImport(_pluginName)]
		private static extern int set_listener_hrtf(byte[] data, int length);

		[DllImport(_pluginName)]
		private static extern int reset_listener_hrtf();

		[DllImport(_pluginName)]
		private static extern int set_listener_hoa_order(int order);

		[DllImport(_pluginName)]
		private static extern int set_listener_output_gain(float gain);

		[DllImport(_pluginName)]
		private static extern int set_listener_reverb_mode(int mode);

		[DllImport(_pluginName)]
		private static extern int set_listener_reflections_mode(int mode);

		[DllImport(_pluginName)]
		private static extern int set_listener_position(float x, float y, float z);

		[DllImport(_pluginName)]
		private static extern int set_listener_orientation(float x, float y, float z, float w);

		[DllImport(_pluginName)]
		private static extern int set_listener_license(byte[] data, int length);

		[DllImport(_pluginName)]
		private static extern int process_listener(float[] buffer, int length, int channels);
		#endregion

		#region private fields
		private bool _listenerInitialized;
		#endregion

		[SerializeField]
		private HoaAudioHrtf _hrtf;

		[SerializeField]
		private int _hoaOrder = 4;

		[SerializeField]
		private float _outputGain = 1.0f;

		[SerializeField]
		private ReverbMode _reverbMode;

		[SerializeField]
		private ReflectionsMode _reflectionsMode;	

		[SerializeField]
		private HoaAudioLicense _license;

		public enum ReverbMode {
			kNoReverb = 0,
			kBigRoomSmallEffect,
			kBigRoomLargeEffect,
			kSmallRoomLargeEffect,
		}

		public enum ReflectionsMode {
			kNormalReflections = 0,
			kBinauralEarlyReflections
		}

		public HoaAudioHrtf hrtf { 
			get { return _hrtf; } 
			set { if (_hrtf != value) {
					_hrtf = value;

					if (_hrtf != null) {
						set_listener_hrtf(_hrtf.data, _hrtf.data.Length);
					} else {
						reset_listener_hrtf();
					}
				}
			}
		}

		public int hoaOrder { 
			get { return _hoaOrder; } 
			
			set { // value must be between 0 and 6
		  		if (value < 0) { value = 0; }
		  		if (value > 6) { value = 6; }
				if (_hoaOrder != value) {
					_hoaOrder = value;				
					set_listener_hoa_order(value);
				}  
			}
		}

		public float outputGain { 
			get { return _outputGain; } 
			set { if (_outputGain != value) {
					_outputGain = value;						
					set_listener_output_gain(value);
				}  
			}
		}

		public ReverbMode reverbMode { 
			get { return _reverbMode; } 
			set { if (_reverbMode != value) {
					_reverbMode = value;
					set_listener_reverb_mode((int)value);
				}  
			}
		}


		public ReflectionsMode reflectionsMode { 
			get { return _reflectionsMode; } 
			set { if (_reflectionsMode != value) {
					_reflectionsMode = value;
					set_listener_reflections_mode((int)value);
				}  
			}
		}

		public HoaAudioLicense license { 
			get { return _license; }
			set { if (_license != value) {
					_license = value;

					if (_license != null) {
						set_listener_license(_license.data, _license.data.Length);
					}
				}
			}
		}

		#region behaviour implementation
		private void OnEnable()
		{
			// HOA framework init
			if (HoaAudio.Initialize() < 0) {
				return;
			}

			// init listener
			if (create_listener() < 0)  { 
				Debug.LogError("Only one HoaAudioListener component is allowed in the scene."); 
				return;
			}

			_listenerInitialized = true;	

			// audio settings
			set_listener_hoa_order(_hoaOrder);
			set_listener_output_gain(_outputGain);
			set_listener_reverb_mode((int)_reverbMode);
			set_listener_reflections_mode((int)_reflectionsMode);

			// set hrtf data
			if (_hrtf != null) {
				set_listener_hrtf(_hrtf.data, _hrtf.data.Length);
			} else {
				reset_listener_hrtf();
			}
				
			// set license data
			if (_license != null) {
				set_listener_license(_license.data, _license.data.Length);
			}
		}

		private void OnDisable()
		{
			if (_listenerInitialized) {
				delete_listener();
				_listenerInitialized = false;
			}
		}
		
		private void Update()
		{
			if (!_listenerInitialized) {
				return;
			}

			Transform transform = gameObject.GetComponent<Transform>();

			// set position			
			Vector3 position = transform.position;
			set_listener_position(position.x, transform.position.y, transform.position.z);	

			// set orientation
			Quaternion orientation = transform.rotation;
			set_listener_orientation (orientation.x, transform.rotation.y, transform.rotation.z, transform.rotation.w);
		}

		void OnAudioFilterRead(float[] data, int channels) {
			if (!_listenerInitialized) {
				return;
			}
			 			 
			process_listener(data, data.Length / channels, channels);				
		}
		#endregion
	}
}
