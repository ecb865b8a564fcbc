/*
 * Input callback receiving the Map and whether GUI intercepted the input.
 */
using UnityEngine;

namespace UnitySlippyMap.Input
{
	public delegate void InputDelegate(Map map, bool wasInputInterceptedByGUI);
}
