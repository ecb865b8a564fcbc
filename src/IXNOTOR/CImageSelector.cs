/*
 * Opens the Android system chooser through Unity's Java bridge so the user can pick an image or an
 * audio file. Instance reuses a component already present in the scene, or else creates a
 * dedicated GameObject carrying one. OnDestroy clears the static reference, so the next access
 * builds a new component. Each selector starts the chooser with its own request code, and
 * onActivityResult only reports the received code in an information panel.
 */
using UnityEngine;
using IXNOTOR;

namespace IXNOTOR
{
	public class CImageSelector : MonoBehaviour
	{
		private static volatile CImageSelector _instance;
		private static object _lock = new object();
	
		private SelectImageDelegate selectImageDelegate;

		private CImageSelector() {}
	
		public static CImageSelector Instance
		{
			get
			{
				if(_instance == null)
				{
					// A component found in the scene is used without calling Init; only a newly
					// created one is initialized.
					_instance = FindObjectOfType(typeof (CImageSelector)) as CImageSelector;
					if (_instance == null)
					{
						GameObject imageSelector = new GameObject ("[ImageSelector]");
						_instance = imageSelector.AddComponent<CImageSelector>();
						_instance.Init();
					}
				}
				return _instance;
			}
		}
	
		void OnDestroy() {
			_instance = null;
		}
	
		void OnApplicationQuit()
		{
			DestroyImmediate(this.gameObject);
		}
	
		private void Init()
		{
		}
	
		public void OpenImageSelector()
		{
			using(AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent"))
			{
				using(AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent")) {
					intentObject.Call<AndroidJavaObject>("setType", "image/*");
					intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_GET_CONTENT"));
					// Get the current activity
					using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
					using (var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
					{
					    AndroidJavaObject jChooser = intentClass.CallStatic<AndroidJavaObject> ("createChooser", intentObject, "Choisir une source image");
					    // The request code comes back to onActivityResult. The sound chooser uses
					    // a different code, so the two requests can be told apart there.
					    currentActivity.Call("startActivityForResult", jChooser, 128);
					}
				}
			}
		}

		public void OpenSoundSelector()
		{
			using(AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent"))
			{
				using(AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent")) {
					intentObject.Call<AndroidJavaObject>("setType", "audio/*");
					intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_GET_CONTENT"));
					// Get the current activity
					using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
					using (var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
					{
					    AndroidJavaObject jChooser = intentClass.CallStatic<AndroidJavaObject> ("createChooser", intentObject, "Choisir une source son");
					    currentActivity.Call("startActivityForResult", jChooser, 130);
					}
				}
			}
		}
		public void onActivityResult( int requestCode, int resultCode, AndroidJavaObject data ) {
			IxnoTor.Instance.GetComponent<CGuiInformationMessage>().OpenInformationMessagePanel ("Request code : " + requestCode);

		}

	}
}
