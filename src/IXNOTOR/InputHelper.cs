using System.Collections.Generic;
using UnityEngine;

namespace IXNOTOR
{
	/// <summary>
	/// Manages the input system irrespective of the platform the app is running on.
	/// </summary>
	public class InputHelper
	{
		private static TouchCreator lastFakeTouch;

		/// <summary>
		/// Gets the touches.
		/// </summary>
		/// <returns>The touches.</returns>
		public static List<Touch> GetTouches ()
		{
			// A new list on each call, so callers may change it without touching Input.touches.
			List<Touch> touches = new List<Touch> ();

			touches.AddRange (Input.touches);

			return touches;
		}
	}
}
