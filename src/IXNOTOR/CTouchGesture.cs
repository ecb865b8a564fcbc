using System;
using System.Collections;
using UnityEngine;

namespace IXNOTOR
{
	/// <summary>
	/// Follows one touch across the frames and reports horizontal moves and quick swipes.
	/// </summary>
	public class CTouchGesture
	{
		public class GestureSettings
		{
			public float swipeTimeMax = SettingsManager.GetValueFloat(Settings.INPUT_SWIPE_TIME_MAX);
			// part of the screen width
			public float swipeDistMin = SettingsManager.GetValueFloat(Settings.INPUT_SWIPE_DIST_MIN);
		}

		private GestureSettings settings;

		public CTouchGesture(GestureSettings settings)
		{
			this.settings = settings;
		}

		/// <summary>
		/// Runs until stopped. A release soon and far enough from the press is a swipe; any other
		/// release ends the move.
		/// </summary>
		public IEnumerator CheckHorizontalSwipes(Action onLeftSwipe, Action onRightSwipe, Action<float> onMove, Action<float> onMoveEnd)
		{
			int id = 0;
			bool tracking = false;
			float startX = 0f, startTime = 0f;
			while (true)
			{
				foreach (CInputs.TouchEvent e in CInputs.GetTouchEvents())
				{
					if (e.state == CInputs.TouchState.DOWN && !tracking)
					{
						tracking = true;
						id = e.id;
						startX = e.position.x;
						startTime = Time.time;
						continue;
					}
					if (!tracking || e.id != id)
						continue;
					float dist = e.position.x - startX;
					if (e.state != CInputs.TouchState.UP)
						onMove(dist);
					else
					{
						tracking = false;
						if (Time.time - startTime <= settings.swipeTimeMax && Math.Abs(dist) >= settings.swipeDistMin * Screen.width)
							(dist < 0 ? onLeftSwipe : onRightSwipe)();
						else
							onMoveEnd(dist);
					}
				}
				yield return null;
			}
		}
	}
}
