// Stand-in of the Unity engine: audio (AudioSource, AudioClip, AudioListener, Microphone, AudioSettings); plays nothing, keeps state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21 }
	public enum AudioRolloffMode { Logarithmic, Linear, Custom }
	public enum AudioSpeakerMode { Raw, Mono, Stereo, Quad, Surround, Mode5point1, Mode7point1, Prologic }

	public struct AudioConfiguration
	{
		public AudioSpeakerMode speakerMode;
		public int dspBufferSize;
		public int sampleRate;
	}

	public static class AudioSettings
	{
		static AudioConfiguration config = new AudioConfiguration { speakerMode = AudioSpeakerMode.Stereo, dspBufferSize = 1024, sampleRate = 48000 };
		public static AudioConfiguration GetConfiguration() => config;
		/// <summary>
		/// Only stores the configuration, while Unity also restarts its audio output with it.
		/// </summary>
		public static bool Reset(AudioConfiguration c) { config = c; return true; }
	}

	public sealed class AudioClip : Object
	{
		float[] sampleData = new float[0];
		WWW source;
		public byte[] encoded { get; private set; }
		public int samples { get; private set; }
		public int channels { get; private set; } = 1;
		public int frequency { get; private set; } = 44100;
		// A downloaded clip's length is read from its WAV header: data bytes over bytes a second.
		public float length => source != null ? WavSeconds(source.bytes) : frequency > 0 ? (float)samples / frequency : 0;
		static float WavSeconds(byte[] b) => b.Length > 44 && BitConverter.ToInt32(b, 28) > 0 ? (b.Length - 44f) / BitConverter.ToInt32(b, 28) : 0;
		public bool isReadyToPlay => source == null || source.isDone;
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
	}

	public sealed class AudioSource : Behaviour
	{
		readonly Dictionary<int, float> spatializer = new Dictionary<int, float>();
		public AudioClip clip { get; set; }
		bool playing;
		float at, since;
		public bool isPlaying { get { Advance(); return playing; } }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float time { get { Advance(); return at; } set { Advance(); at = value; } }
		public float spatialBlend { get; set; }
		public bool spatialize { get; set; }
		public float minDistance { get; set; } = 1f;
		public AudioRolloffMode rolloffMode { get; set; }
		public void Play() { Advance(); playing = true; }
		/// <summary>
		/// The delay is ignored and playback starts at once, while Unity waits that many samples
		/// first.
		/// </summary>
		public void Play(ulong delay) => Play();
		public void Stop() { playing = false; at = 0; }
		public void Pause() { Advance(); playing = false; }
		// A playing source's time moves on with the frame loop up to its clip's length: there a looping clip starts again, another stops.
		void Advance()
		{
			float len = clip != null ? clip.length : 0, t = at + Time.time - since;
			since = Time.time;
			if (!playing || len <= 0) return;
			if (t < len) at = t; else if (loop) at = t % len; else { playing = false; at = 0; }
		}
		public bool SetSpatializerFloat(int index, float value) { spatializer[index] = value; return true; }
	}

	public sealed class AudioListener : Behaviour
	{
		public static bool pause { get; set; }
	}

	public static class Microphone
	{
		static readonly Dictionary<string, (float at, AudioClip clip)> recording = new Dictionary<string, (float, AudioClip)>();
		public static string[] devices { get; set; } = { "Stand-in microphone" };
		static string Key(string d) => string.IsNullOrEmpty(d) ? devices.Length > 0 ? devices[0] : "" : d;
		/// <summary>
		/// The loop flag is ignored and GetPosition keeps wrapping, while Unity, without loop,
		/// stops recording once the clip is full.
		/// </summary>
		public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
		{
			if (frequency <= 0) frequency = 44100;
			// The clip's samples stay zero, since nothing is captured into it.
			var c = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
			recording[Key(deviceName)] = (Time.realtimeSinceStartup, c);
			return c;
		}
		// The sample the clip is being written at: the seconds since Start at its frequency, wrapped at its length.
		public static int GetPosition(string deviceName) => recording.TryGetValue(Key(deviceName), out var r) ? (int)((Time.realtimeSinceStartup - r.at) * r.clip.frequency) % r.clip.samples : 0;
		public static void End(string deviceName) => recording.Remove(Key(deviceName));
		public static bool IsRecording(string deviceName) => recording.ContainsKey(Key(deviceName));
		/// <summary>
		/// Always reports 44100 for both bounds, while Unity gives the device's own range.
		/// </summary>
		public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq) { minFreq = 44100; maxFreq = 44100; }
	}

	public class AnimationCurve
	{
		public Keyframe[] keys { get; set; }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
		/// <summary>
		/// Interpolates in straight lines between keys, while Unity follows the keys' tangents.
		/// </summary>
		public float Evaluate(float t)
		{
			if (keys.Length == 0) return 0;
			if (t <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
				if (t <= keys[i].time) return Mathf.Lerp(keys[i - 1].value, keys[i].value, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, t));
			return keys[keys.Length - 1].value;
		}
	}
	public struct Keyframe
	{
		public float time { get; set; }
		public float value { get; set; }
		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}
}
