/*
 * Holds one sound course's descriptive and owner fields as public strings; owner is built from the
 * first and last names.
 */
using UnityEngine;

namespace IXNOTOR
{
	/*
	 * Mono sound course structure
	 */
	public class CDataMonoSoundCourse : CDataMono
	{
		public string doi;
		public string creationdate;
		public string title;
		public string description;
		public string picture;
		public string thumbpicture;
        public string path;
		public string firstname;
		public string lastname;
		public string email;
		public string userdoi;

        public string owner
        {
            // Null names concatenate as empty strings, so missing names give " ".
            get {return firstname+" "+lastname;}
            // Assignments to owner are discarded.
            set {}
        }
	}
}
