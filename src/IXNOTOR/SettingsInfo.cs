/*
 * Attribute that tags a member with a settings name and a default value string.
 */
using UnityEngine;
using System;

namespace IXNOTOR
{
	public class SettingsInfo : Attribute
	{
		public string name;
		public string defaultValue;
		
		public SettingsInfo(string name, string defaultValue)
		{
			this.name = name;
			this.defaultValue = defaultValue;
		}
	}
}
