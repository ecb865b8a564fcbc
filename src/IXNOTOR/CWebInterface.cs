/*
 * Static helpers that read fields from a parsed JSON reply held as a string-keyed dictionary. They
 * fall back to defaults for missing keys and turn escaped "\/" into "/" in paths.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using EVENTS;

namespace IXNOTOR
{
	public abstract class CWebInterface
	{
		private const string ERROR_KEY = "error";
		private const string STATUS_OK = "ok";
		private const string STATUS_NOK = "nok";

		/// <summary>
		/// The field must exist. ".wav" is kept only when present and synchro is true; "a\/b.wav"
		/// with synchro false becomes "a/b.mp3".
		/// </summary>
		public static string getJsonSoundFile(ref Dictionary<string, object> j, string field, bool synchro)
		{
			string soundFile = j[field].ToString().Replace("\\/", "/");
			if ((!soundFile.Contains(".wav")) || !synchro)
			{
				soundFile = Path.ChangeExtension(soundFile, "mp3");
			}
			return soundFile;
		}

		public static string getJsonPathFile(ref Dictionary<string, object> j, string field)
		{
			return (j.ContainsKey(field) == false) ? string.Empty : j[field].ToString().Replace("\\/", "/");
		}

		public static bool checkJsonErrorStatus(ref Dictionary<string, object> j)
		{
			// Success means the "error" field holds "ok"; a reply that is no JSON object, or has no
			// such field, counts as failure.
			return (j != null && j.ContainsKey(ERROR_KEY) && (string)j[ERROR_KEY] == STATUS_OK);
		}

		/// <summary>
		/// The stored value must be a string or null, as it is cast directly.
		/// </summary>
		public static string getJsonString(ref Dictionary<string, object> j, string field, string defaultvalue = "")
		{
			return (string)(j.ContainsKey(field) == true ? j[field] : defaultvalue);
		}

		/// <summary>
		/// True only for the string "1"; "0" or any other text gives false.
		/// </summary>
		public static bool getJsonBool(ref Dictionary<string, object> j, string field, bool defaultvalue = false)
		{
			return (j.ContainsKey(field) == false ? defaultvalue : (string)j[field] == "1");
		}

		public static double getJsonDouble(ref Dictionary<string, object> j, string field)
		{
			return (j.ContainsKey(field) == false ? 0 : Convert.ToDouble(j[field]));
		}
	}
}
