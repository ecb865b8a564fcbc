using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace IXNOTOR
{
	/// <summary>
	/// Reads a setting: the value stored in PlayerPrefs under its SettingsInfo name, else its default.
	/// </summary>
	public static class SettingsManager
	{
		public static void Init()
		{
		}

		public static string GetValue(Settings setting)
		{
			SettingsInfo info = typeof(Settings).GetField(setting.ToString()).GetCustomAttribute<SettingsInfo>();
			return PlayerPrefs.HasKey(info.name) ? PlayerPrefs.GetString(info.name) : info.defaultValue;
		}

		public static float GetValueFloat(Settings setting)
		{
			return float.Parse(GetValue(setting), CultureInfo.InvariantCulture);
		}
	}
}
