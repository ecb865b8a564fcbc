/*
 * Dialog that previews the webcam and toggles between the live feed and a still snapshot; taking a
 * snapshot also uploads it as PNG bytes for the user's avatar.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

namespace IXNOTOR {
	public class CGuiWebCam : CGuiDialog {
		public dfTextureSprite previewElement;
		private CWebCam webCam;
		bool isVideo;
		
		public override void Init() {
			webCam = goPanel.GetComponent<CWebCam>();
			Rect rect = previewElement.GetScreenRect();
			// Capture is set up once in Init with a fixed request size of 1920 by 1048.
			webCam.InitCapture(1920, 1048);
		}
		
		public override void DispatchEvent(EVENTS.GameEvent e) {
			if (e.target == this.GetType().Name) {
				switch(e.gameEvent) {
				case EVENTS.GameEventType.Open:
					OpenWebCamPanel();
					break;
				case EVENTS.GameEventType.Close:
					CloseWebCamPanel();
					break;
				}
			}
		}
		
		public void OpenWebCamPanel() {
			isVideo = true;
			previewElement.Texture = webCam.startCapture();
			OpenPanel();
		}
		
		void CloseWebCamPanel() {
			ClosePanel(null);
			webCam.stopCapture();
			previewElement.Texture = null;
		}

		public void testCallBack(Dictionary<string, object> j) {
			
		}

		public void ToggleVideoPhoto() {
			
			// isVideo true means the live feed is showing, so this press freezes a snapshot; the
			// next press restarts the live capture.
			if (isVideo) {
				previewElement.Material.mainTexture.anisoLevel = 4;
				previewElement.Texture = webCam.GetSnapShotTexture();
				isVideo = false;
				byte[] textureBytes = webCam.GetSnapShotPng();
				// The reply goes to testCallBack, which does nothing with it.
				CUser.Instance.updateUserProfileAvatar(textureBytes, testCallBack);
			}
			else {
				previewElement.Material.mainTexture.anisoLevel = 2;
				previewElement.Texture = webCam.startCapture();
				isVideo = true;
			}
		}
	}
}
