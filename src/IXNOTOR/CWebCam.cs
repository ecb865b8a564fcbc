/*
 * Wraps a WebCamTexture. InitCapture must come first, and startCapture then returns the live
 * texture. GetSnapShotTexture copies the current frame, and GetSnapShotPng encodes the last copy,
 * so it needs a snapshot taken before it.
 */
using UnityEngine;

namespace IXNOTOR
{
	/// <summary>
	/// The device camera on a panel: live texture, snapshot and its PNG.
	/// </summary>
	public class CWebCam : MonoBehaviour
	{
		private WebCamTexture webCamTexture;
		private Texture2D snapShot;

		public void InitCapture(int width, int height)
		{
			webCamTexture = new WebCamTexture(width, height);
		}

		public Texture startCapture()
		{
			webCamTexture.Play();
			return webCamTexture;
		}

		public void stopCapture()
		{
			webCamTexture.Stop();
		}

		public Texture GetSnapShotTexture()
		{
			snapShot = new Texture2D(webCamTexture.width, webCamTexture.height);
			snapShot.SetPixels(webCamTexture.GetPixels());
			snapShot.Apply();
			return snapShot;
		}

		public byte[] GetSnapShotPng()
		{
			return snapShot.EncodeToPNG();
		}
	}
}
