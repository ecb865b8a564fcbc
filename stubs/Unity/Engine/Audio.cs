// Stand-in of the Unity engine: audio (AudioSource, AudioClip, AudioListener, Microphone, AudioSettings); plays nothing, keeps state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21 }
	public enum AudioRolloffMode { Logarithmic, Linear, Custom }
	public enum AudioSpeakerMode { Raw, Mono, Stereo, Quad, Surround, Mode5point1, Mode7point1, Prologic }
	public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
	public enum AudioSourceCurveType { CustomRolloff, SpatialBlend, ReverbZoneMix, Spread }

	public struct AudioConfiguration
	{
		public AudioSpeakerMode speakerMode;
		public int dspBufferSize;
		public int sampleRate;
		public int numRealVoices;
		public int numVirtualVoices;
	}

	public static class AudioSettings
	{
		static AudioConfiguration config = new AudioConfiguration { speakerMode = AudioSpeakerMode.Stereo, dspBufferSize = 1024, sampleRate = 48000, numRealVoices = 32, numVirtualVoices = 512 };
		public static AudioConfiguration GetConfiguration() => config;
		public static bool Reset(AudioConfiguration c) { config = c; return true; }
		public static int outputSampleRate => config.sampleRate;
		public static double dspTime => Time.realtimeSinceStartup;
	}

	public sealed class AudioClip : Object
	{
		float[] sampleData = new float[0];
		WWW source;
		public byte[] encoded { get; private set; }
		public int samples { get; private set; }
		public int channels { get; private set; } = 1;
		public int frequency { get; private set; } = 44100;
		public float length => frequency > 0 ? (float)samples / frequency : 0;
		public bool isReadyToPlay => source == null || source.isDone;
		public AudioDataLoadState loadState => !isReadyToPlay ? AudioDataLoadState.Loading : source != null && source.error != null ? AudioDataLoadState.Failed : AudioDataLoadState.Loaded;
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
			=> new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, sampleData = new float[lengthSamples * channels] };
		internal static AudioClip FromData(string name, WWW www) => new AudioClip { name = name, source = www };
		public bool GetData(float[] data, int offsetSamples)
		{
			for (int i = 0; i < data.Length && sampleData.Length > 0; i++) data[i] = sampleData[(offsetSamples * channels + i) % sampleData.Length];
			return true;
		}
		public bool SetData(float[] data, int offsetSamples)
		{
			for (int i = 0; i < data.Length && sampleData.Length > 0; i++) sampleData[(offsetSamples * channels + i) % sampleData.Length] = data[i];
			return true;
		}
		public bool LoadAudioData() => true;
		public bool UnloadAudioData() => true;
	}

	public sealed class AudioSource : Behaviour
	{
		readonly Dictionary<int, float> spatializer = new Dictionary<int, float>();
		public AudioClip clip { get; set; }
		public bool isPlaying { get; private set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float time { get; set; }
		public int timeSamples { get; set; }
		public float spatialBlend { get; set; }
		public bool spatialize { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public float dopplerLevel { get; set; } = 1f;
		public float panStereo { get; set; }
		public int priority { get; set; } = 128;
		public AudioRolloffMode rolloffMode { get; set; }
		public AnimationCurve customRolloff { get; set; }
		public void Play() { isPlaying = true; }
		public void Play(ulong delay) => Play();
		public void PlayDelayed(float delay) => Play();
		public void PlayOneShot(AudioClip c) { }
		public void PlayOneShot(AudioClip c, float volumeScale) { }
		public void Stop() { isPlaying = false; time = 0; timeSamples = 0; }
		public void Pause() { isPlaying = false; }
		public void UnPause() { isPlaying = true; }
		public bool SetSpatializerFloat(int index, float value) { spatializer[index] = value; return true; }
		public bool GetSpatializerFloat(int index, out float value) => spatializer.TryGetValue(index, out value);
		public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) { if (type == AudioSourceCurveType.CustomRolloff) customRolloff = curve; }
		public AnimationCurve GetCustomCurve(AudioSourceCurveType type) => customRolloff;
	}

	public sealed class AudioListener : Behaviour
	{
		public static bool pause { get; set; }
		public static float volume { get; set; } = 1f;
	}

	public static class Microphone
	{
		static readonly Dictionary<string, float> recording = new Dictionary<string, float>();
		static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
		public static string[] devices { get; set; } = { "Stand-in microphone" };
		static string Key(string d) => string.IsNullOrEmpty(d) ? devices.Length > 0 ? devices[0] : "" : d;
		public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
		{
			if (frequency <= 0) frequency = 44100;
			var c = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
			recording[Key(deviceName)] = Time.realtimeSinceStartup;
			clips[Key(deviceName)] = c;
			return c;
		}
		public static void End(string deviceName) { recording.Remove(Key(deviceName)); clips.Remove(Key(deviceName)); }
		public static bool IsRecording(string deviceName) => recording.ContainsKey(Key(deviceName));
		public static int GetPosition(string deviceName) => recording.TryGetValue(Key(deviceName), out var t) ? (int)((Time.realtimeSinceStartup - t) * clips[Key(deviceName)].frequency) % Math.Max(1, clips[Key(deviceName)].samples) : 0;
		public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq) { minFreq = 44100; maxFreq = 44100; }
	}

	public class AnimationCurve
	{
		public Keyframe[] keys { get; set; }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
		public int length => keys.Length;
		public int AddKey(float time, float value) { var l = new List<Keyframe>(keys) { new Keyframe(time, value) }; l.Sort((a, b) => a.time.CompareTo(b.time)); keys = l.ToArray(); return l.FindIndex(k => k.time == time); }
		public float Evaluate(float t)
		{
			if (keys.Length == 0) return 0;
			if (t <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
				if (t <= keys[i].time) return Mathf.Lerp(keys[i - 1].value, keys[i].value, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, t));
			return keys[keys.Length - 1].value;
		}
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) => new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) => Linear(timeStart, valueStart, timeEnd, valueEnd);
	}
	public struct Keyframe
	{
		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}
}
