/*
 * Names the errors the client can report, from form checks such as empty or too-short fields and
 * mismatched emails or passwords, to unknown records and problems with the GPS, the Internet or
 * the server.
 */
namespace IXNOTOR
{
	/// <summary>
	/// Values follow declaration order, so inserting a member renumbers every later one.
	/// </summary>
	public enum ErrorID
	{
		ERROR_empty_login, ERROR_empty_password, ERROR_wronglogin, ERROR_empty_lastname,
		ERROR_empty_firstname, ERROR_invalid_email, ERROR_invalid_confemail, ERROR_notequal_email,
		ERROR_empty_company, ERROR_toosmall_login, ERROR_login_alreadyused, ERROR_toosmall_password,
		ERROR_notequal_password, ERROR_user_alreadyregistred, ERROR_request_alreadysent, ERROR_oldpassword,
		ERROR_empty_title, ERROR_empty_description, ERROR_type_latitude, ERROR_empty_latitude,
		ERROR_type_longitude, ERROR_empty_longitude, ERROR_wrong_coordinates, ERROR_type_radius,
		ERROR_toosmall_radius, ERROR_empty_soundfilename, ERROR_empty_url, ERROR_notfound_sound,
		ERROR_unknown_geosound, ERROR_invalid_geosounddoi, ERROR_empty_geosound_type, ERROR_empty_geosounddoi,
		ERROR_unknown_history, ERROR_invalid_historydoi, ERROR_empty_historydoi, ERROR_wrongstatus,
		ERROR_empty_recipients, ERROR_empty_userdoi, ERROR_unknown_user, ERROR_empty_touserdoi,
		ERROR_invalid_imageselected, ERROR_notconnected, ERROR_GPS, ERROR_Internet,
		ERROR_server, ERROR_internal, ERROR_invalid_soundselected
	}
}
