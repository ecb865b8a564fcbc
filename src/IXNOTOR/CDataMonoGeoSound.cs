using UnityEngine;

namespace IXNOTOR
{
	   /// <summary>
    /// Class that abstract the behaviour of CData. It used by tools like : son autour de moi.
    /// </summary>
    public class CDataMonoGeoSound : CDataMono
    {
        /// <summary>
        /// Digital object id, should be unique per item on the server
        /// </summary>
        public string doi;

        /// <summary>
        /// Thumbmail picture of the geosound
        /// </summary>
        public string thumbpicture = string.Empty;

        public string creationdate;

        /// <summary>
        /// Title of the geosound
        /// </summary>
        public string title;

        /// <summary>
        /// Publication date of the geosound
        /// </summary>
        public string date;

        /// <summary>
        /// Author of the geosound, optional field
        /// </summary>
        public string author;

        /// <summary>
        /// Curator of the geosound, optional field
        /// </summary>
        public string curator;

        /// <summary>
        /// Description of the geosound
        /// </summary>
        public string description;


        /// <summary>
        /// Url to acces the geosound
        /// </summary>
        public string url;

        /// <summary>
        /// Url of the geosound provider
        /// </summary>
        public string urlprovider;

        /// <summary>
        /// Path to acces the geosound picture (a secondary picture)
        /// </summary>
        public string picture;

        /// <summary>
        /// Indicate if the geosound is fixed or move
        /// </summary>
        public GeoSoundClass geoSoundClass;

        /// <summary>
        /// Type of the geosound
        /// </summary>
        public GeoSoundType geoSoundType;

        /// <summary>
        /// Path or Url of the geosound sound
        /// </summary>           
        public string soundFile;

        /// <summary>
        /// Name of the geosound sound        
        /// </summary>
        public string soundFileName;

        /// <summary>
        /// Indicate if the geosound sound come from an external source
        /// </summary>
        public bool externalsound;

        /// <summary>
        /// Source of the soundfile
        /// </summary>
        public string soundfilesource;

        /// <summary>
        /// Duration of the geosound, optional field
        /// </summary>
        public double duration;

        /// <summary>
        /// Volume of the geosound
        /// </summary>
        public double volume;

        /// <summary>
        /// Indicate if the geosound is stream or not
        /// </summary>
        public bool streamlive;

        /// <summary>
        /// Url of the geosound stream
        /// </summary>
        public string streamurl = string.Empty;


        /// <summary>
        /// Color of the geosound (associate to a geosound group)
        /// </summary>
        public string color = string.Empty;

        /// <summary>
        /// GeoCoordinate : latitude
        /// </summary>
        public double latitude;

        /// <summary>
        /// GeoCoordinate : longitude
        /// </summary>
        public double longitude;

        /// <summary>
        /// Radius of the geosound
        /// </summary>
        public double radius;

        /// <summary>
        /// Number of view of the geosound
        /// </summary>
        public int nbviews;

        /// <summary>
        /// Indicate if the geosound is published (not in edition)
        /// </summary>
        public bool published;

        public bool borne;
        public bool insitu;
        public bool ambient;
        public bool once;
        public bool information;
        public bool synchro;

        public string firstname;
        public string lastname;
        public string email;




        public string userdoi;
        public UserType usertype;

        public string favoriteDoi;

        public string historyDoi;

        public string history_creationdate;

        public bool geosound_mute;

        public bool sharedwithme;

        public int geosoundrank;

        public int rank;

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
                // Always built from the two name parts with a space between them. If both parts
                // are empty the result is a single space, not an empty string.
                return sharedwith_firstname + " " + sharedwith_lastname;
            }
            // Assignments are ignored; the value is always derived from sharedwith_firstname and
            // sharedwith_lastname.
            set
            {

            }
        }

        public string owner
        {
            get
            {
                // Always built as "firstname lastname". Assigning to this property has no effect.
                return firstname + " " + lastname;
            }
            set
            {

            }
        }

        public string Author
        {
            get
            {
                // An empty or unset author falls back to the owner's full name, so a geosound always
                // shows someone as its author.
                return string.IsNullOrEmpty(author) ? this.owner : this.author;

            }
        }


        public string geosoundtype
        {
            get
            {

                // Maps the enum to a localized label through CLabel. Any value not listed returns
                // an empty string instead of failing.
                switch (this.geoSoundType)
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
            // Assignments are ignored; the text always comes from geoSoundType.
            set
            {

            }
        }



        public double distance;



        public string geocoord
        {
            get
            {
                // Each axis is rounded to 5 decimals, so 48.8566139 and 2.3522219 give "48.85661,
                // 2.35222". Number formatting follows the current culture, so the decimal
                // separator may be a comma.
                return System.Math.Round(latitude, 5) + ", " + System.Math.Round(longitude, 5);
            }
            // Assignments are ignored; change latitude and longitude instead.
            set
            {

            }


        }



        private bool dirtyCoordinates;

        public bool DirtyCoordinates
        {
            get { return dirtyCoordinates; }
            set { dirtyCoordinates = value; }
        }

        /// <summary>
        /// Write-only here; the stored value lives in displayInfoBox.
        /// </summary>
        public bool DisplayInfoBox
        {

            set { displayInfoBox = value; }
        }

        public bool hasPicture
        {
            get
            {
                // This is only a substring test for "http", so any thumbnail path that is not a
                // URL counts as no picture.
                return (thumbpicture != null && thumbpicture.Contains("http"));
            }
            // Assignments are ignored; the value always comes from thumbpicture.
            set
            {

            }
        }

        public bool hasSound
        {
            get
            {
                // A live stream counts only when streamlive is set. streamurl defaults to empty so
                // that this check has a string to test.
                return (soundFile != null && soundFile.Contains("http")) || (streamlive && streamurl.Contains("http"));
            }
            set
            {

            }
        }

        public bool hasUrlProvider
        {
            get
            {
                // Only a substring test for "http"; null or empty gives false.
                return (urlprovider != null && urlprovider.Contains("http"));
            }
            set
            {

            }
        }

        bool displayInfoBox;
    }

    public class CNavigControlInfo
    {
        public int nbitem;
        public int nbpage;

        /// <summary>
        /// Pages are numbered from 1, not 0.
        /// </summary>
        public int currentpage = 1;
    }
}
