/*
 * Wraps a native audio plugin. HoaAudio checks the plugin's state and starts it with the engine's
 * current sample rate and DSP buffer size, accepting only stereo output. Two ScriptableObject
 * types each load a whole file's bytes, one as HRTF data and one as license data.
 */
using System.Runtime.InteropServices;
using System.IO;

using UnityEngine;
namespace VRAudioKit
{

	public class HoaAudio
	{
		private const string _pluginName = "audioplugin_vr_hoa_unity";

		// Declaration for native methods from the VR plugin:
		[DllImport(_pluginName)]
		private static extern bool is_initialized();

		[DllImport(_pluginName)]
		private static extern int initialize(int sample_rate, int buffer_size);

		/// <summary>
		/// Checks if VRAudioKit is initialized.
		/// </summary>
		/// <returns><c>true</c>, if VRAudioKit was initialized, <c>false</c> otherwise.</returns>
		public static bool IsInitialized()
		{
			return is_initialized();
		}

		/// <summary>
		/// Initializes the VRAudioKit.
		/// </summary>
		/// <returns>The initializing result.</returns>
		public static int Initialize()
		{

			AudioConfiguration audio_config = AudioSettings.GetConfiguration();

			// Logs and returns -1 for non-stereo output or when the native initializer returns a
			// negative value; 0 means success.
			if (audio_config.speakerMode != AudioSpeakerMode.Stereo) {
				Debug.LogError ("Only 'Stereo' speaker mode is supported by VRAudioKit.");
				return (-1);
			}
			if (initialize (audio_config.sampleRate, audio_config.dspBufferSize) < 0) {
				Debug.LogError ("The current system sample rate is not supported by VRAudioKit. Please adjust it in the AudioSettings of the project.");
				return (-1);
			}
			return 0; // no error
		}
	}


	public class HoaAudioHrtf : ScriptableObject
	{
		public byte[] data = null;

		/// <summary>
		/// File.Open with FileMode.Open throws if the file is absent. All bytes go into a new
		/// instance, and closing the reader also closes the stream.
		/// </summary>
		public static HoaAudioHrtf Create(string path)
		{
			Stream stream = File.Open(path, FileMode.Open);
			BinaryReader binaryReader = new BinaryReader (stream);

			HoaAudioHrtf hrtf = ScriptableObject.CreateInstance<HoaAudioHrtf> ();
			hrtf.data = binaryReader.ReadBytes ((int)stream.Length);
			binaryReader.Close ();
			return hrtf;
		}
	}

	public class HoaAudioLicense : ScriptableObject
	{
		public byte[] data = null;

		/// <summary>
		/// Same loading as HoaAudioHrtf.Create, keeping the bytes as license data.
		/// </summary>
		public static HoaAudioLicense Create(string path)
		{
			Stream stream = File.Open(path, FileMode.Open);
			BinaryReader binaryReader = new BinaryReader (stream);

			HoaAudioLicense license = ScriptableObject.CreateInstance<HoaAudioLicense> ();
			license.data = binaryReader.ReadBytes ((int)stream.Length);
			binaryReader.Close ();

			return license;
		}
	}
}
