namespace IXNOTOR
{
	// Names are the server's geosound_type / geosound_class strings; the first six follow CGuiGeoSound's drop-down.
	public enum GeoSoundType { transitif, balise, stereo, ambient, zone, message, binaural, natural, none }

	public enum GeoSoundClass { file, mirror, bulle, geosound }
}
