/*
 * A map GUI callback that takes the Map and returns a bool.
 */
using UnityEngine;

namespace UnitySlippyMap.GUI
{
	public delegate bool GUIDelegate (Map map);
}
