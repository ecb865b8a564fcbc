// Stand-in of Unity's Android bridge (AndroidJavaObject/AndroidJavaClass): no Java here; calls do nothing and return defaults or fresh objects.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public readonly string className;

		public AndroidJavaObject(string className, params object[] args) { this.className = className; }

		public void Call(string methodName, params object[] args) { }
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
