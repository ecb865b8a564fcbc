/*
 * Supplies the current position and compass heading, either from the device location service or
 * from positions read back from the server for the current channel, as
 * IxnoTor.Instance.readGPSData chooses. StartGps stores the result callback and runs startGps,
 * which in local mode starts the location service and waits for it, then reports success or
 * failure through the callback. On success it schedules repeating calls every 0.2 seconds: local
 * reads, also pushed to the server through CRemoteLocation when sendGPSData is set, or remote
 * reads. The static loc and currentHeading hold the latest values for other code, and StopGps
 * cancels every repeating call on this component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace IXNOTOR {
	public class CGps : MonoBehaviour {
		private bool gpsEnable;
		private bool gpsReady;
		public static CGps Instance;
		private static int maxWait = 10;
		private static float desiredAccuracy = 5;
		private static float updateDistance = 1;
		private static LocationInfoExt _loc;
		GpsDelegate callBack;
		public static float currentHeading;
		private List<float> headings = new List<float>();
		
		/// <summary>
		/// Guards remote reads: false while a getLocation request is waiting for its reply, true
		/// when another may be sent.
		/// </summary>
		static bool readGPSDataDone = true;
		
		public bool GpsEnable {
			get {
				return gpsEnable;
			}
		}

		public bool GpsReady {
			get {
				return gpsReady;
			}
		}
		
		public static LocationInfoExt loc {
			get {
				return _loc;
			}	
		}

		IEnumerator Start() {
			Instance = this;
			
			_loc = new LocationInfoExt();
			
			if (!Input.location.isEnabledByUser)
				gpsEnable = false;
			else
				gpsEnable = true;
				
			yield break;
		}
		
		IEnumerator startGps() {
			readGPSDataDone = false;
			if (!IxnoTor.Instance.readGPSData) {
				if (!Input.location.isEnabledByUser) {		// Check if the user has location service enabled.
					gpsEnable = false;
					callBack(false);
					yield break;
				}
				
				Input.location.Start(desiredAccuracy, updateDistance);			// Start service before querying location
				
				// Wait until service initializes
				int maxTry = maxWait;
				// Gives up after maxWait one-second waits; a service still initializing then is
				// treated as ready below, since only the Failed status counts as failure.
				while (Input.location.status == LocationServiceStatus.Initializing && Input.location.status != LocationServiceStatus.Running && maxTry != 0) {
					yield return new WaitForSeconds(1);
					maxTry--;
				}
			}

			gpsEnable = true;
			
			// GPS can't start
			if (!IxnoTor.Instance.readGPSData && Input.location.status == LocationServiceStatus.Failed) {
				gpsReady = false;
				callBack(false);
			}
			else {
				gpsReady = true;
				callBack(true);
				if (!IxnoTor.Instance.readGPSData) {
					Input.compass.enabled = true;
					InvokeRepeating("setGpsData", 0.5f, 0.2f);
					if (IxnoTor.Instance.sendGPSData)
						InvokeRepeating("sendGpsData", 0.5f, 0.2f);
				}
				else {
					readGPSDataDone = true;
					InvokeRepeating("readGpsData", 0.5f, 0.2f);
				}
			}
		}

		private void setGpsData() {
			LocationInfo li = Input.location.lastData;
			_loc.latitude = li.latitude;
			_loc.longitude = li.longitude;
		}
		
		private void sendGpsData() {
			LocationInfo li = Input.location.lastData;
			_loc.latitude = li.latitude;
			_loc.longitude = li.longitude;
			CDataRemoteLocation cdrl = new CDataRemoteLocation();
			cdrl.channel_doi = CChannel.Instance.CurrentChannel.doi;
			cdrl.latitude = _loc.latitude;
			cdrl.longitude = _loc.longitude;
			cdrl.heading = currentHeading;
			CRemoteLocation.Instance.setLocation(cdrl, callbackSetLocation);
		}
		
		void callbackSetLocation(string action, Dictionary<string, object> j) {
			CError.Instance.ResetError(action);
		}
		
		private void readGpsData() {
			// readGpsData fires every 0.2 seconds, but this flag skips ticks until
			// callbackGetLocation sets it back, so only one getLocation request is waiting at a
			// time.
			if (readGPSDataDone) {
				readGPSDataDone = false;
				CRemoteLocation.Instance.getLocation(CChannel.Instance.CurrentChannel.doi, callbackGetLocation);
			}
		}
		
		void callbackGetLocation(List<CDataRemoteLocation> locations) {
			if (!CError.Instance.IsError("getLocation")) {
				// Only the first location is used; an empty list leaves loc and currentHeading as
				// they were.
				foreach (CDataRemoteLocation rl in locations) {
					_loc.latitude = (float)rl.latitude;
					_loc.longitude = (float)rl.longitude;
					currentHeading = (float)rl.heading;
					break;
				}
			}
			else {
				CError.Instance.ResetError("getLocation");
			}
			readGPSDataDone = true;
		}
		
		public void StartGps(GpsDelegate gpsResult) {
			callBack = gpsResult;
			StartCoroutine(startGps());			
		}
		
		public void StopGps() {
			CancelInvoke();
			Input.compass.enabled = false;
			Input.location.Stop();
		}
		
		void populateHeadings(float heading) {
			int nb = headings.Count;
			if (nb == 5) {
				headings.RemoveAt(0);
			}
			else {
				for (int i = 0; i < 5 - nb; i++) { 
					headings.Add(heading);
				}
			}
			headings.Add(heading);
		}
		
		public static float FilteredHeading(float lastHeading) {
			if (IxnoTor.Instance.readGPSData) {
				return currentHeading;
			}
			
			float heading = 0;
			float reading = Input.compass.trueHeading;
			
			reading %= 360;

            // Puts lastHeading on the same side of north as the reading so the blend does not
            // swing through south; for example, last 350 and reading 5 makes last -10, and the
            // result is -10 * 0.99 + 5 * 0.01 = -9.85.
            if (lastHeading > 270 && lastHeading <= 360 && reading >=0 && reading < 90) {
            	lastHeading -= 360;
            }
	        else if (lastHeading >=0 && lastHeading < 90 && reading > 270 && reading <= 360) {
	            lastHeading += 360;
	        }
	        
	        // Readings within 10 degrees of north move the heading with weight 0.01 instead of
	        // 0.05.
	        if (reading > 350 || reading < 10) {
	        	heading = lastHeading * 0.99F + reading * 0.01F;
	        }
	        else {
	        	heading = lastHeading * 0.95F + reading * 0.05F;
	        }
			
			// The result is not wrapped back into 0 to 360, so it can be negative, as in the
			// example above.
			return currentHeading = heading;
		}
	}
}
