// Stand-in of Unity's Android bridge (AndroidJavaObject/AndroidJavaClass): no Java here; calls do nothing and return defaults or fresh objects; an activity started for a result is answered by AndroidJavaObject.Pick(path).
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public readonly string className;

		public AndroidJavaObject(string className, params object[] args) { this.className = className; }

		static int? pendingRequest;

		public void Call(string methodName, params object[] args) { if (methodName == "startActivityForResult") pendingRequest = (int)args[1]; }

		/// <summary>Answers the pending startActivityForResult (RESULT_OK with an Intent of the path, null = RESULT_CANCELED) to the behaviours' onActivityResult, as the Java side forwards it.</summary>
		public static bool Pick(string path)
		{
			if (pendingRequest == null) return false;
			var args = new object[] { pendingRequest.Value, path == null ? 0 : -1, path == null ? null : new AndroidJavaObject("android.content.Intent", path) };
			pendingRequest = null;
			foreach (var b in Object.FindObjectsOfType<MonoBehaviour>()) b.GetType().GetMethod("onActivityResult")?.Invoke(b, args);
			return true;
		}
		public T Call<T>(string methodName, params object[] args) { return Result<T>(methodName); }
		public T GetStatic<T>(string fieldName) { return Result<T>(fieldName); }
		public T CallStatic<T>(string methodName, params object[] args) { return Result<T>(methodName); }

		static T Result<T>(string name)
		{
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(name) : default(T);
		}

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
