// Replacement of the AndroidMediaBrowser plugin: no device picker; a test or the start feeds the pick with ImageBrowser.Pick(path) / AudioBrowser.Pick(path) (null path = cancel).
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace AndroidMediaBrowser
{
	public class MediaBrowser<T> where T : class
	{
		public static event Action<T> OnPicked;
		public static event Action OnPickCanceled;
		public static bool IsPicking { get; protected set; }

		public static void Reset() { OnPicked = null; OnPickCanceled = null; }

		protected static bool Deliver(T item)
		{
			if (!IsPicking) return false;
			IsPicking = false;
			if (item == null) { if (OnPickCanceled != null) OnPickCanceled(); }
			else if (OnPicked != null) OnPicked(item);
			return true;
		}
	}

	public class ImageBrowser : MediaBrowser<Image>
	{
		public static void Pick() { IsPicking = true; }
		public static bool Pick(string path) { return Deliver(path == null ? null : new Image(path)); }
	}

	public class AudioBrowser : MediaBrowser<Audio>
	{
		public static void Pick() { IsPicking = true; }
		public static bool Pick(string path) { return Deliver(path == null ? null : new Audio(path)); }
	}

	public class Audio
	{
		public string Path { get; private set; }
		public Audio(string path) { Path = path; }
	}

	public class Image
	{
		public string Path { get; private set; }
		public Texture2D Texture { get; private set; }
		public Image(string path) { Path = path; }

		public IEnumerator LoadTexture(Action<Texture> callback = null)
		{
			var tex = new Texture2D(2, 2);
			Texture = File.Exists(Path) && tex.LoadImage(File.ReadAllBytes(Path)) ? tex : null;
			if (callback != null) callback(Texture);
			yield break;
		}
	}
}
