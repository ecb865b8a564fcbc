/*
 * Works as an on-screen pad that moves the location marker while dragged. OnDragStart records the
 * pointer origin. While dragging, every frame turns the pointer's offset from that origin into a
 * heading and a step, rotates the marker to the heading, and moves the map centre and the location
 * by that step. OnDragEnd stops the movement and re-centres the inner knob.
 */
using UnityEngine;
using UnitySlippyMap;

namespace IXNOTOR
{
	public class CLocationPad : MonoBehaviour
	{
		private Vector2 orig;
		private bool _dragging = false;

		dfSlicedSprite mainControl;
		Vector2 mainControlPosition;
		dfSlicedSprite innerControl;
		Vector2 innerControlPosition;

		private CLocation _loc;
		protected CLocation loc
		{
			get
			{
				if (_loc == null)
				{
					_loc = IxnoTor.Instance.GetComponent<CLocation>();
				}

				return _loc;
			}
		}

		private Transform _locationMarker;

		protected Transform locationMarker
		{
			get
			{
				if ( _locationMarker == null )
				{
					// The marker is looked up by name on first use and then cached.
					_locationMarker = GameObject.Find( "[location marker]" ).transform;
				}

				return _locationMarker;
			}
		}

		// Use this for initialization
		void Start ()
		{
			mainControl = this.gameObject.GetComponent<dfSlicedSprite>();
			
			innerControl = mainControl.Find<dfSlicedSprite>("InnerControl");

			mainControlPosition = new Vector2( mainControl.Position.x, mainControl.Position.y );
			innerControlPosition = new Vector2( innerControl.Position.x, innerControl.Position.y );
		}

		// Update is called once per frame
		void Update ()
		{
			if (_dragging)
			{
				updateDraggingPosition();	
			}
		}

		public void updateDraggingPosition()
		{
			var pos = new Vector2( Input.mousePosition.x, Input.mousePosition.y);

			// Atan2(dx, dy) measures clockwise from straight up: a pointer directly right of the
			// origin gives 90, directly above gives 0.
			float angle = Mathf.Atan2(pos.x - orig.x, pos.y - orig.y)*Mathf.Rad2Deg; 
			float distance = Vector2.Distance(orig, pos);

			// Offsets under 10 px are a dead zone and cause no movement.
			if (distance<10)
			{
				return;
			}

			// The step grows with the drag distance: at 100 px, 0.0001 is added each frame, split
			// between longitude by sin and latitude by cos of the heading, so at 90 degrees it all
			// goes to longitude.
			float step = distance * 0.000001f;

			locationMarker.transform.localEulerAngles = new Vector3( 0, angle , 0);

			double lon = Map.Instance.GetLocationMarkerLongitude()  + (step* Mathf.Sin((locationMarker.transform.localEulerAngles.y)*Mathf.Deg2Rad));
			double lat = Map.Instance.GetLocationMarkerLatitude()  + (step* Mathf.Cos((locationMarker.transform.localEulerAngles.y)*Mathf.Deg2Rad));

			Map.Instance.CenterWGS84 = new double[]{lon, lat};

			loc.JumpToPosition( lon, lat );
		}

		public void OnDragStart(dfControl control, dfDragEventArgs dragEvent)
		{
			_dragging = true;

			innerControl.Position = innerControlPosition;
			orig = dragEvent.Position;

			// The pad is attached as drag data and the event is consumed, so other controls do not
			// handle the drag.
			dragEvent.Data = this;
			dragEvent.State = dfDragDropState.Dragging;
			dragEvent.Use();

			updateDraggingPosition();
		}

		public void OnDragEnd(dfControl control, dfDragEventArgs dragEvent)
		{
			innerControl.Position = innerControlPosition;

			_dragging = false;
			updateZOrder();
		}

		public void OnClickInnerControl(dfControl control, dfMouseEventArgs mouseEvent  )
		{
			updateZOrder();
		}

		private void updateZOrder()
		{
			dfControl  root = mainControl.GetRootContainer();
			// After a drag or a click, the pad's root container is given ZOrder 35.
			root.ZOrder = 35;
		}
	}
}
