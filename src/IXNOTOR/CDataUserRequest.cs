/*
 * Plain holder for account-request fields, including second password and email fields and a
 * professional flag; it performs no validation of its own.
 */
namespace IXNOTOR
{
	public class CDataUserRequest  
	{
        public string login;
        public string password;
        public string confpassword;
        public string firstname;
        public string lastname;
        public string email;
        public string confemail;
        public string company;
        public string information;
        public bool flagpro;

		public CDataUserRequest()
		{

		}
	}
}
