// Replacement of the UnitySlippyMap library's Layer: a map layer refreshed while the map is dirty.
using UnityEngine;

namespace UnitySlippyMap
{
	/// <summary>A map layer; the map refreshes its content while the map is dirty.</summary>
	public class Layer : MonoBehaviour
	{
		public Map Map;
		public virtual void UpdateContent() { }
	}
}
