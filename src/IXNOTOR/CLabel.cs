/*
 * Resolves label keys to localized text through CTextResources and accepts either a LabelID or its
 * name as a string, matched without regard to case.
 */
using UnityEngine;
using System;
using IXNOTOR;

namespace IXNOTOR
{
	public static class CLabel
	{
		public static string getLabel(LabelID label)
		{
			return CTextResources.Instance.getLabel (label);
		}
		public static string getLabel(string str)
		{
			try
			{
				LabelID label = (LabelID) Enum.Parse(typeof(LabelID), str, true);
				// A numeric string such as "999" parses without error but names no member, so
				// IsDefined rejects it. Empty, unknown and null strings throw ArgumentException or
				// a subclass of it and also fall back to the input.
				if (Enum.IsDefined(typeof(LabelID),label))
					return CTextResources.Instance.getLabel (label);
				else
					return str;
			}
			catch (ArgumentException ex)
			{
				return str;
			}
		}
		public static bool isLabel(string str)
		{
			try
			{
				LabelID label = (LabelID) Enum.Parse(typeof(LabelID), str, true);
				if (Enum.IsDefined(typeof(LabelID),label))
					return true;
				else
					return false;
			}
			catch (ArgumentException ex)
			{
				return false;
			}
		}
	}
}
