using UnityEngine;
using System.Collections;
using System;

namespace IXNOTOR
{
		public class CMarkerSoundLoader : MonoBehaviour
		{
				private AudioSource audioSource;
				private CDataMonoGeoSound geo;
				private bool stopSoundLoading;
				private string soundFile;
				private UnitySlippyMap.Marker marker;
				private int maxAttempts;
				private bool isDownloading;
				private bool isError;
				private static int nbSourcesLoaded;
				private static int maxNbSourcesLoaded = 20;
				private bool isCached;

				public bool IsDownloading {
						get{ return isDownloading;}
				}


				//--- Control sound with PROGRESS PANEL
				public void OnDestroy ()
				{
						UnLoadSound (false);
				}
				
				
				IEnumerator WaitForSound (string _soundFile, string title)
				{
						isDownloading = true;
						isError = false;
						marker.MarkerSoundReady = false;
						audioSource.playOnAwake = false;
						WWW www = new WWW (_soundFile);

						yield return www;

						if (stopSoundLoading) {
								nbSourcesLoaded--;
								www.Dispose ();
								isDownloading = false;
								yield break;
						}

						if (www.error == null) {
								soundFile = _soundFile;
								audioSource.clip = www.GetAudioClip (true, true);
								while (!audioSource.clip.isReadyToPlay) {
										yield return null;
								}
								
								if (UnitySlippyMap.Marker.WaitSynchro) {
										CGuiGeoSound guiGeoSound = IxnoTor.Instance.GetComponent<CGuiGeoSound> ();
										if (marker.isSynchro)
												guiGeoSound.nbSynchroGeoSound--;
#if (UNITY_IPHONE || UNITY_ANDROID) && !UNITY_EDITOR
				guiGeoSound.nbSynchroGeoSound=0;
#endif
										if (guiGeoSound.nbSynchroGeoSound == 0) {
												UnitySlippyMap.Marker.WaitSynchro = false;
												AudioListener.pause = true;
												foreach (UnitySlippyMap.Marker m in UnitySlippyMap.Map.Instance.GeoMarkers.Values) {
														
														if (m.isSynchro) {
																m.Play (true, false).SetVolume (0);
														}
												}
												yield return new WaitForSeconds (2);
												AudioListener.pause = false;
										}
								}
								if (audioSource.clip != null) {
								
										audioSource.clip.name = title;
										audioSource.minDistance = 0.01f;
										audioSource.rolloffMode = AudioRolloffMode.Custom;
										marker.DownloadProgress = 1f;
										marker.MarkerSoundReady = true;
										
										if (!isCached) {
												while (www != null && !www.isDone && www.progress < 1f) {
														yield return null;
												}
												isDownloading = false;
												if (www != null) {
														byte[] sounddata = www.bytes;
														CFileCacheManager fileCache = CFileCacheManager.Instance;
														fileCache.CreateCacheFile(_soundFile, sounddata);
														isCached = true;
												}
										} else {
												isDownloading = false;
										}


								} else
										Debug.Log ("Audio source clip NULL !!!!");
						} else {
								nbSourcesLoaded--;
								marker.DownloadProgress = 0f;
								isError = true;
								yield return new WaitForSeconds (1f);
								if (maxAttempts > 0) {
										maxAttempts--;
										isDownloading = false;
								} else {
										yield break;
								}
						}
				}

				public IEnumerator ProcessWaitForSound (string _soundFile, string title)
				{
						if (marker.MarkerSoundReady || maxAttempts == 0)
								yield break;
						do {
								if (isDownloading)
										yield return new WaitForSeconds (5);
								else {
										Debug.Log ("Chargement : " + maxAttempts);
										if (maxAttempts > 0)
												StartCoroutine (WaitForSound (_soundFile, title));
										else
												yield break;
								}
						} while (maxAttempts > 0 && !marker.MarkerSoundReady);
				}
	
				public void LoadSound ()
				{
						if (!isDownloading && !marker.MarkerSoundReady && marker.DownloadProgress == 0 && nbSourcesLoaded < maxNbSourcesLoaded && geo.hasSound) {
								if (geo.streamlive) {
										marker.DownloadProgress = 1f;
										marker.MarkerSoundReady = true;
										return;
								}
								stopSoundLoading = false;
								isDownloading = true;
								nbSourcesLoaded++;
								isError = false;
								maxAttempts = 2;
								CFileCacheManager fileCache = CFileCacheManager.Instance;
								isCached = fileCache.IsFileCached(geo.soundFile);
								string actualFile = (!isCached)? geo.soundFile: fileCache.GetWWWFileCachePath(geo.soundFile);

								StartCoroutine (WaitForSound (actualFile, geo.soundFileName));
						}
				}

				public void UnLoadSound (bool forceUnload=false)
				{
						stopSoundLoading = true;
						if (audioSource.clip != null) {
								if (!marker.isSynchro || forceUnload) {
										marker.DownloadProgress = 0f;
										marker.MarkerSoundReady = false;
										marker.Play (false, false);
										isDownloading = false;
										DestroyImmediate (audioSource.clip);
										audioSource.clip = null;
										System.GC.Collect ();
										nbSourcesLoaded--;
										if (nbSourcesLoaded < 0)
												nbSourcesLoaded = 0;
								}
						}
				}

				public void Init ()
				{
						geo = this.gameObject.GetComponent<CDataMonoGeoSound> ();
						marker = this.gameObject.GetComponent<UnitySlippyMap.Marker> ();
						marker.DownloadProgress = 0f;
						marker.MarkerSoundReady = false;
						marker.Play (false, false);
						stopSoundLoading = false;
				}

				public void Init (AudioSource _audio)
				{
						audioSource = _audio;
						Init ();
				}

		}
}
