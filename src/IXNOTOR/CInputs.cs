/*
 * Merges touches and the left mouse button into one list of press events per frame. GetTouchEvents
 * compares what is pressed now with the active presses from earlier calls: ids that vanished yield
 * UP, new ids DOWN and kept ids HOLD. The result is cached per frame, so later calls in the same
 * frame get the same list. Init clears that state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IXNOTOR
{
	/// <summary>
	/// Touches and the mouse as one list of events per frame: DOWN on the press frame, HOLD on each
	/// later frame while pressed, UP on release.
	/// </summary>
	public static class CInputs
	{
		public enum TouchState { BEGIN, DOWN, HOLD, UP }

		public class TouchEvent
		{
			public int id;
			public TouchState state;
			public Vector2 position;
		}

		private static int frame = -1;
		private static List<TouchEvent> events = new List<TouchEvent>();
		private static Dictionary<int, TouchEvent> active = new Dictionary<int, TouchEvent>();

		public static void Init()
		{
			frame = -1;
			events.Clear();
			active.Clear();
		}

		public static IEnumerable<TouchEvent> GetTouchEvents()
		{
			if (frame == Time.frameCount)
				return events;
			frame = Time.frameCount;

			Dictionary<int, Vector2> pressed = new Dictionary<int, Vector2>();
			// Touches take precedence; the mouse is read only when no touch exists, and it uses id
			// -1.
			if (Input.touchCount > 0)
			{
				foreach (Touch t in Input.touches)
					if (t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
						pressed[t.fingerId] = t.position;
			}
			else if (Input.GetMouseButton(0))
				pressed[-1] = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

			events = new List<TouchEvent>();
			// Iterates a copy because entries are removed from active inside the loop; an UP keeps
			// the last position seen.
			foreach (TouchEvent e in new List<TouchEvent>(active.Values))
			{
				if (pressed.ContainsKey(e.id))
					continue;
				active.Remove(e.id);
				events.Add(new TouchEvent { id = e.id, state = TouchState.UP, position = e.position });
			}
			foreach (KeyValuePair<int, Vector2> p in pressed)
			{
				TouchEvent last;
				TouchState state = !active.TryGetValue(p.Key, out last) ? TouchState.DOWN : TouchState.HOLD;
				active[p.Key] = new TouchEvent { id = p.Key, state = state, position = p.Value };
				events.Add(active[p.Key]);
			}
			return events;
		}
	}
}
