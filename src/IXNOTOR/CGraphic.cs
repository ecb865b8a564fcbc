/*
 * Builds Unity Color values from 0–255 channel integers, given directly or parsed from a
 * comma-separated string; the string overloads delegate to the integer one.
 */
using UnityEngine;


namespace IXNOTOR
{
	public static class CGraphic
	{

		public static Color CreateRGBAColor(int r255, int g255, int b255, int a255)
		{
			// Dividing by 255 maps each channel to Unity's 0–1 range, so 128 becomes about 0.502.
			return new Color ((float)r255 / 255.0f, (float)g255 / 255.0f, (float)b255 / 255.0f, (float)a255 / 255.0f);
		}

		public static Color CreateRGBAColor(string strcolor)
		{
			var parts = strcolor.Split(new[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);

			return CreateRGBAColor(System.Convert.ToInt16(parts[0]), System.Convert.ToInt16(parts[1]), System.Convert.ToInt16(parts[2]), System.Convert.ToInt16(parts[3]));

		}

		public static Color CreateRGBAColor(string strcolor, int newalpha)
		{
			var parts = strcolor.Split(new[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);

			// Only the first three parts are read; newalpha replaces any fourth value.
			return CreateRGBAColor(System.Convert.ToInt16(parts[0]), System.Convert.ToInt16(parts[1]), System.Convert.ToInt16(parts[2]), newalpha);
		
		}		
		
	}

}
