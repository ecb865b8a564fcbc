/*
 * Declares the enumerations shared across the IXNOTOR code: interface languages, user categories,
 * configuration settings and message identifiers. Each Settings member carries a SettingsInfo
 * attribute with two strings, a key and a value, and attribute data like this can only be read
 * back through reflection.
 */
using UnityEngine;

namespace IXNOTOR
{
	/// <summary>
	/// Members take implicit values from 0 in declaration order (fr 0, en 1, nl 2), so reordering
	/// them changes any value stored or cast as an integer.
	/// </summary>
	public enum Language{
		fr,
		en,
		nl,
	}

	public enum UserType {
		Pro,
		Part,
		free,
		all,
	}

	/// <summary>
	/// Every attribute value is written as a string, numeric ones such as 19 or 0.6770996 included,
	/// so it has to be parsed before it can be used as a number.
	/// </summary>
	public enum Settings
	{
		[SettingsInfo("DebugMode", "True")]
		DEBUG,
		[SettingsInfo("WebService_BaseUrl", "http://webservice.example")]
		WEBSERVICE_BASEURL,
		[SettingsInfo("Doi", "YOUR_DOI_KEY")]
		DOI,
		[SettingsInfo("wlDoi", "YOUR_DOI_KEY")]
		WL_DOI,
		[SettingsInfo("Map_OsmBaseUrl", "http://api.tiles.mapbox.com/v4/YOUR_MAP_ID/")]
		MAP_OSM_BASEURL,
		[SettingsInfo("Map_TileImageExtension", "@2x.png")]
		MAP_TILEIMAGEEXTENSION,
		[SettingsInfo("Map_OsmToken", "?access_token=YOUR_MAPBOX_TOKEN")]
		MAP_OSM_TOKEN,
		[SettingsInfo("Map_MaxZoom", "19")]
		MAP_MAXZOOM,
		[SettingsInfo("Map_TileScale", "0.6770996")]
		MAP_TILE_SCALE,
		[SettingsInfo("Map_CurrentZoom", "16.0")]
		MAP_CURRENTZOOM,
		[SettingsInfo("Map_StartLat", "48.8873776")]
		MAP_STARTLAT,
		[SettingsInfo("Map_StartLong", "2.3855842")]
		MAP_STARTLONG,
		[SettingsInfo("Map_MarkerRefreshPeriod", "30.0")]
		MAP_MARKER_REFRESHPERIOD,
		[SettingsInfo("Map_MarkerHoldDelay", "0.6")]
		MAP_MARKER_HOLDDELAY,
		[SettingsInfo("Map_MarkerSoundLoadingDistance", "150.0")]
		MAP_MARKER_SOUNDLOADINGDISTANCE,
		[SettingsInfo("InputSwipeTimeMax", "0.250000")]
		INPUT_SWIPE_TIME_MAX,
		[SettingsInfo("InputSwipeDistMin", "0.20")]
		INPUT_SWIPE_DIST_MIN,
		[SettingsInfo("InputDoubleTimeMax", "0.250000")]
		INPUT_DOUBLE_TIME_MAX,
	}

	public enum MessageID {
		MESS_logout,
		MESS_lostpassword,
		MESS_deletecontact,
		MESS_deletegeosound,
		MESS_deletesoundcourse,
		MESS_deletefavorites,
		MESS_deleteallfavorites,
		MESS_unlinkgeosound,
		MESS_thanksforregisterpremium,
		MESS_thanksforregisterbasic,
		MESS_loadinginprogress,
		MESS_notonyourchannel,
		MESS_norightsonthischannel,
		MESS_quit,
		MESS_default			
	}
}
