/*
 * Holds one user's account and profile fields on a CDataMono base, with flagadmin starting false
 * until something sets it.
 */
using System;

namespace IXNOTOR
{
    public class CDataMonoUser : CDataMono
    {
        public string userdoi; //IXNOTOR USER DOI
        public string userprofile_doi;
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

        public CDataMonoUser()
        {
        }

        /// <summary>
        /// Formed as the upper-cased last name, one space, then the first name as given: lastname
        /// "Smith" and firstname "Jo" give "SMITH Jo". A null lastname makes the ToUpper call
        /// throw.
        /// </summary>
        public string fullname
        {
            get
            {
                return lastname.ToUpper() + ' ' + firstname;
            }
            set
            {
            }
        }
    }
}
