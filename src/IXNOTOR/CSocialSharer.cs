/*
 * Shares a channel or a geolocated sound on Facebook by opening the Facebook sharer page in the
 * browser, passing the web player's address for the item's doi.
 */
using UnityEngine;

namespace IXNOTOR
{
	public static class CSocialSharer {

		private const string URL_GeoIxnoTor = "http://webplayer.example/webplayer/IxnoTor.php?geosounddoi=";
		private const string URL_ChannelIxnoTor = "http://webplayer.example/webplayer/IxnoTorPlayer.php?channeldoi=";
		private const string FB_AppId = "YOUR_FACEBOOK_APP_ID";
		private const string FB_ShareUrl = "http://www.facebook.com/dialog/feed";
		private const string FB_Sharer = "https://www.facebook.com/sharer/sharer.php?u=";
		private const string GOOGLE_Sharer = "https://plus.google.com/share?url=";
		private static bool fbInit = false;
		private static string geoSoundDoi;
		private static string channelDoi;

		static CSocialSharer () {
		}

		public static void ShareChannelOnFacebook(CDataChannel channel) {
			channelDoi = channel.doi;
			// The player address with the doi appended is escaped as a whole, so its own query
			// string survives as the single u parameter. The doi is also kept in a static field.
			Application.OpenURL(FB_Sharer + WWW.EscapeURL(URL_ChannelIxnoTor + channelDoi));
		}

		public static void ShareGeoSoundOnFacebook(CDataGeoSound geoSound) {
			geoSoundDoi = geoSound.doi;
			Application.OpenURL(FB_Sharer + WWW.EscapeURL(URL_GeoIxnoTor + geoSoundDoi));
		}
	}
}
