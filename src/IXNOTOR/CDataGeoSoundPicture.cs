namespace IXNOTOR
{
    public class CDataGeoSoundPicture: CData
    {
		public string doi = null;
		public string localname = null;
		public string geosound_doi = null;
        /// <summary>
        /// Defaults to true, so a picture is eligible for the carousel unless cleared.
        /// </summary>
        public bool carousel = true; //'carousel' only localname can inserted into the carousel
    }
}
