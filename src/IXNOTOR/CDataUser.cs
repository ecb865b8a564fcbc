/*
 * Carries the same user fields and fullname format as CDataMonoUser, but derives from CData.
 */
using System;

namespace IXNOTOR
{
	public class CDataUser : CData
	{
        /// <summary>
        /// Unlike in CDataMonoUser, both DOI fields start as empty strings rather than null.
        /// </summary>
        public string userdoi = String.Empty; 
        public string userprofile_doi = String.Empty;
		public UserType userType;
		public string login;
		public string password;
		public string firstname;
		public string lastname;
		public string email;
		public string company;
		public string information;
		public string twitteraddress;
		public string avatarfilename;
		public string thumbavatarfilename;
		public int nbvisit;
		public string lastaccess;
		public bool flagadmin = false;

		public CDataUser()
		{
		}

		/// <summary>
		/// Needs a non-null lastname, because ToUpper is called on it.
		/// </summary>
		public string fullname{
			get{
				return lastname.ToUpper () + ' ' + firstname;
			}
			set{
			}
		}
	}
}
