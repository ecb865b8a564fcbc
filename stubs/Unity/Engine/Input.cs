// Stand-in of the Unity engine: Input (mouse, touches, keys, axes, location, compass), fed from outside by setters.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Menu = 319, Mouse0 = 323, Mouse1, Mouse2
	}
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
	public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public struct LocationInfo
	{
		public float latitude { get; set; }
		public float longitude { get; set; }
		public float altitude { get; set; }
		public float horizontalAccuracy { get; set; }
		public double timestamp { get; set; }
	}

	public class LocationService
	{
		public bool isEnabledByUser { get; set; } = true;
		public LocationServiceStatus status { get; set; }
		public LocationInfo lastData { get; set; }
		public void Start() => Start(10f, 10f);
		// Started, it initialises until the device gives a first fix (Feed), then runs.
		public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters) => status = !isEnabledByUser ? LocationServiceStatus.Failed : fed ? LocationServiceStatus.Running : LocationServiceStatus.Initializing;
		public void Stop() => status = LocationServiceStatus.Stopped;
		bool fed;
		public void Feed(double latitude, double longitude, float altitude = 0f, float accuracy = 5f)
		{
			fed = true;
			if (status == LocationServiceStatus.Initializing) status = LocationServiceStatus.Running;
			lastData = new LocationInfo { latitude = (float)latitude, longitude = (float)longitude, altitude = altitude, horizontalAccuracy = accuracy, timestamp = (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds };
		}
	}

	public class Compass
	{
		public bool enabled { get; set; }
		public float trueHeading { get; set; }
		public void Feed(float heading) => trueHeading = heading;
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), downs = new HashSet<KeyCode>(), ups = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		public static Vector3 mousePosition { get; set; }
		public static Touch[] touches { get; set; } = new Touch[0];
		public static int touchCount => touches.Length;
		public static bool multiTouchEnabled { get; set; } = true;
		public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.Portrait;
		public static LocationService location { get; private set; } = new LocationService();
		public static Compass compass { get; private set; } = new Compass();

		public static void SetKey(KeyCode key, bool down)
		{
			if (down && keys.Add(key)) downs.Add(key);
			else if (!down && keys.Remove(key)) ups.Add(key);
		}
		public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);
		public static void SetMouse(Vector3 position, bool down) { mousePosition = position; SetMouseButton(0, down); }
		public static void SetTouches(params Touch[] t) => touches = t ?? new Touch[0];
		public static void SetAxis(string axisName, float value) => axes[axisName] = value;

		public static bool GetKey(KeyCode key) => keys.Contains(key);
		public static bool GetKeyDown(KeyCode key) => downs.Contains(key);
		public static bool GetKeyUp(KeyCode key) => ups.Contains(key);
		/// <summary>
		/// Matches KeyCode member names with spaces removed and case ignored, so "left shift" works
		/// but Unity names such as "up" or "1" do not reach UpArrow or Alpha1; an unknown name
		/// gives None here, while Unity throws an ArgumentException.
		/// </summary>
		static KeyCode Code(string name) => Enum.TryParse(name.Replace(" ", ""), true, out KeyCode k) ? k : KeyCode.None;
		public static bool GetKey(string name) => GetKey(Code(name));
		public static bool GetKeyDown(string name) => GetKeyDown(Code(name));
		public static bool GetKeyUp(string name) => GetKeyUp(Code(name));
		public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
		public static Touch GetTouch(int index) => touches[index];
		/// <summary>
		/// An axis that was never set reads 0, while Unity throws for an axis not defined in its
		/// input settings.
		/// </summary>
		public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
		public static void ResetInputAxes() { axes.Clear(); keys.Clear(); downs.Clear(); ups.Clear(); }

		internal static void EndFrame() { downs.Clear(); ups.Clear(); }
		internal static void ResetAll()
		{
			ResetInputAxes(); mousePosition = Vector3.zero; touches = new Touch[0];
			location = new LocationService(); compass = new Compass();
		}
	}
}
