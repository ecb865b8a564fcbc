using UnityEngine;
using System.Runtime.InteropServices;

namespace VRAudioKit
{   
	[RequireComponent(typeof(AudioSource))]
	[AddComponentMenu("VRAudioKit/HoaAudioSource")]
	public class HoaAudioSource : MonoBehaviour
	{
		#region plugin source declarations
		#if UNITY_IPHONE && !UNITY_EDITOR
			private const string _pluginName = "__Internal";
		#else
			private const string _pluginName = "audioplugin_vr_hoa_unity";
		#endif

		[DllImport(_pluginName)]
		private static extern int create_source();

		[DllImport(_pluginName)]
		private static extern int delete_source(int source_id);

		[DllImport(_pluginName)]
		private static extern int set_source_binaural_direct_flag(int source_id, int flag);

		[DllImport(_pluginName)]
		private static extern int set_source_position(int source_id, float x, float y, float z);
		#endregion

		#region private fields
		private bool _spatializerInitialized;
		private int _sourceId = -1;
		#endregion

		[SerializeField]
		private bool _binauralDirect = false;

		public bool binauralDirect { 
			get { return _binauralDirect; } 
			set { if (_binauralDirect != value) {
					_binauralDirect = value;
							
					if (_sourceId >= 0) {
						if (value) {
							set_source_binaural_direct_flag(_sourceId, 1);
						} else {			
							set_source_binaural_direct_flag(_sourceId, 0);
						}
					}	
				}  
			}
		}

		#region behaviour implementation
		private void OnEnable()
		{
			// HOA framework init
			if (HoaAudio.Initialize() < 0) { return; }

			_sourceId = create_source();
			if (_sourceId >= 0) {
				// set initial properties
				if (_binauralDirect) {
					set_source_binaural_direct_flag(_sourceId, 1);
				} else {			
					set_source_binaural_direct_flag(_sourceId, 0);
				}
			}
		}

		private void OnDisable()
		{
			if (_sourceId >= 0) {
				AudioSource audioSource = gameObject.GetComponent<AudioSource>();

				// cancel spatializer effect
				audioSource.SetSpatializerFloat(0, -1.0f);
			 	delete_source(_sourceId);
				_sourceId = -1;

				_spatializerInitialized = false;
			}
		}
		
		private void Update()
		{
			if (_sourceId < 0) {
				return;
			}
			
			// set spatializer effect on AudioSource for the first time
			if (!_spatializerInitialized) {
				AudioSource audioSource = gameObject.GetComponent<AudioSource>();
				_spatializerInitialized = audioSource.SetSpatializerFloat(0, (float)_sourceId);
			}

			// update source position
			Transform transform = gameObject.GetComponent<Transform>();
			set_source_position(_sourceId, transform.position.x, transform.position.y, transform.position.z);
		}
		#endregion
	}
}
