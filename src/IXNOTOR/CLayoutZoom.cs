/*
 * Passes zoom controls to the shared Map. The Clic handlers zoom one level per call, while
 * MapZoomIn and MapZoomOut zoom one level for each touch that is beginning or held.
 */
using UnityEngine;
using UnitySlippyMap;

namespace IXNOTOR
{
	public class CLayoutZoom : MonoBehaviour 
	{
		Map map = null;
		// Use this for initialization
		void Start ()
		{
			var mainPanel = this.gameObject.GetComponent<dfPanel>();
			mainPanel.enabled = false;
			map = Map.Instance;
		}
		
		public void MapZoomOutClic()
		{
			map.Zoom(-1);
		}

		public void MapZoomOut()
		{
			foreach (var t in CInputs.GetTouchEvents())
			{
				// Two qualifying touches zoom two levels in one call.
				if (t.state == CInputs.TouchState.BEGIN || t.state == CInputs.TouchState.HOLD)
					map.Zoom(-1);
			}
		}

		public void MapZoomInClic()
		{
			map.Zoom(1);
		}
		
		public void MapZoomIn()
		{
			foreach (var t in CInputs.GetTouchEvents())
			{
				if (t.state == CInputs.TouchState.BEGIN || t.state == CInputs.TouchState.HOLD)
					map.Zoom(1);
			}
		}
	}
}
