/*
 * Holds one geosound record as public fields: stored fields, fields used by ajax calls, fields
 * supplied by a stored procedure, and listener share fields. The properties below are derived from
 * those fields; their setters discard the value, so assigning them changes nothing.
 */
using System;

namespace IXNOTOR
{
    public class CDataGeoSound : CData
	{
		public string doi = null;
		public string creationdate = null;
		public string title = null;
		public string date = null;
		public string author = null;
		public string curator = null;
		public string description = null;
		public string url = null;
		public string urlprovider = null;
		public string picture = null;
		public string thumbpicture = null;
		public GeoSoundClass geoSoundClass;
		public GeoSoundType geoSoundType;
		public string soundFile = null;
		public string soundFileName = null;
		public bool externalsound = false;
		public string soundfilesource = null;
		public double duration = 0;
		public double volume = 0;
		public bool streamlive = false;
		public string color = string.Empty;
		/// <summary>
		/// Starts empty rather than null because hasSound calls streamurl.Contains whenever
		/// streamlive is true, and a null would throw there.
		/// </summary>
		public string streamurl = string.Empty;
		public double latitude = 0.0;
		public double longitude = 0.0;
		public double radius = 0;
		public int nbviews = 0;
		public bool published = false;
		public bool borne = false;
		public bool insitu = false;
		public bool ambient = false;
		public bool once = false;
        public bool information = false;
        public bool synchro = false;

		//auxiliary parameters for ajax calls 
		public string firstname;
		public string lastname;
		public string email;
		public string userdoi;
		public UserType usertype;


		//auxiliary parameters, provided by stored procedure (not in base)
		public string favoriteDoi = null;
		public string historyDoi = null;
		public string history_creationdate = null;
		public bool geosound_mute = false;


		//Listener share parameters
        public bool sharedwithme;
        public int geosoundrank = 0;
        public int rank = 0;
        public bool sharedfromme;
        public string sharedwith_firstname;
        public string sharedwith_lastname;
        public string sharedwith_email;
        public string sharedwith_userdoi;
        public bool pending;

        public string sharedwith
        {
            get
            {
                // Joins the two names with one space; with both null the result is a single space,
                // as C# concatenation treats null as empty.
                return sharedwith_firstname + " " + sharedwith_lastname;
            }
            set
            {
                //nothing to do
            }
        }

        public string owner
        {
            get
            {
                // Builds the owner's name from the ajax-call fields, not the share fields.
                return firstname + " " + lastname;
            }
            set
            {
                //nothing to do
            }
        }



        public string geosoundtype
        {
            get
            {
                // Maps each type to a localized label; the IDs do not always match the type name
                // (transitif gets SOUNDTYPE_STEREO, stereo gets SOUNDTYPE_DIRECTIONNEL), and any
                // unlisted value gives an empty string.
                switch (geoSoundType)
                {
                    case GeoSoundType.balise:
                        return CLabel.getLabel(LabelID.SOUNDTYPE_BALISE);
                    case GeoSoundType.transitif:
                        return CLabel.getLabel(LabelID.SOUNDTYPE_STEREO);
                    case GeoSoundType.stereo:
                        return CLabel.getLabel(LabelID.SOUNDTYPE_DIRECTIONNEL);
                    case GeoSoundType.binaural:
                        return CLabel.getLabel(LabelID.SOUNDTYPE_BINAURAL);
                    case GeoSoundType.ambient:
                        return CLabel.getLabel(LabelID.SOUNDTYPE_AMBIENT);
                    case GeoSoundType.zone:
                        return CLabel.getLabel(LabelID.SOUNDTYPE_ZONE);
                    case GeoSoundType.message:
                        return CLabel.getLabel(LabelID.SOUNDTYPE_MESSAGE);
                    default:
                        return string.Empty;
                }
            }
            set
            {
                //nothing to do
            }
        }

        public string geocoord
        {
            get
            {
                // Formats with the current culture, e.g. latitude 48.85 and longitude 2.35 give
                // "48.85, 2.35".
                return latitude + ", " + longitude;
            }
            set
            {
                //nothing to do
            }
        }

		public bool showInPlayerList
		{
			get
			{
				// Ambient and borne geosounds stay out of the player list; true only when both
				// flags are false.
				return !(ambient || borne);
			} 
			set
			{} 
		}

        public bool hasPicture
        {
            get
            {
                // Counts a picture only when thumbpicture contains "http" anywhere; the picture
                // field is not checked.
                return (thumbpicture != null) && thumbpicture.Contains("http");
            } 
            set{}
        }

        public bool hasSound
        {
            get
            {
                // True for a soundFile containing "http", or for a live stream whose streamurl
                // contains "http"; a local path, or a streamurl while streamlive is false, does
                // not count.
                return (soundFile != null && soundFile.Contains("http")) || (streamlive && streamurl.Contains("http"));
            }
            set { }
        }

        public bool hasUrlProvider
        {
            get
            {
                // Same rule as hasPicture, applied to urlprovider.
                return (urlprovider != null) && urlprovider.Contains("http");
            }
            set { }
        }

	}
}
