/*
 * Carries one channel's latitude, longitude and heading for the location service.
 */
using System;

namespace IXNOTOR {
	[Serializable]
	public class CDataRemoteLocation : CData {
		public string channel_doi;
		public double latitude;
		public double longitude;
		public double heading;
	}
}
