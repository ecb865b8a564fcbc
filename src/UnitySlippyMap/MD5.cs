// Replacement of the UnitySlippyMap library's MD5 helper: the hex MD5 of a string.
using System.Text;

namespace UnitySlippyMap
{
	public static class MD5
	{
		/// <summary>Lower-case hex MD5 of the UTF-8 bytes of the string.</summary>
		public static string GetMD5HashFromString(string s)
		{
			return System.Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();
		}
	}
}
