/*
 * Lets a list item be dragged vertically and swapped with the items it passes over. OnDragStart
 * records the item's slot and the pointer offset, turns off the parent scroll panel's auto layout
 * and passes this component as the drag data. Update then moves the control each frame to follow
 * the mouse. OnDragEnter and OnDragDrop act on that data, and OnDragEnd turns auto layout back on.
 */
using UnityEngine;

public class CItemMove : MonoBehaviour {

	/// <summary>
	/// The slot the dragged control returns to; OnDragEnter changes it each time the dragged item
	/// swaps with another.
	/// </summary>
	private Vector3 position;

	public dfControl	controlMoving;
	public bool			moving;
	public dfScrollPanel scrollPanel;
	public float		deltaY;

	// Use this for initialization
	void Start () {
		moving = false;
	}
	
	// Update is called once per frame
	void Update () {
		if (moving)
		{
			controlMoving.Position = new Vector3(position.x, Input.mousePosition.y + deltaY);
		}
	}

	public void OnDragStart(dfControl source, dfDragEventArgs args)
	{
		scrollPanel = gameObject.transform.parent.GetComponent<dfScrollPanel>();
		Debug.Log("OnDragStart: " + source.name);
		position = source.Position;
		// Offset between the control's y and the pointer's y, so the control keeps its grip point
		// instead of jumping to the pointer.
		deltaY = position.y - Input.mousePosition.y;
		moving = true;
		controlMoving = source;
		// Auto layout stays off while dragging so the panel does not override the positions set by
		// hand.
		scrollPanel.AutoLayout = false;
		args.Data = this;
		args.State = dfDragDropState.Dragging;
		args.Use();
	}

	/// <summary>
	/// Runs on the item being passed over: it takes the dragged item's slot, the dragged item takes
	/// its old slot, and the two swap ZOrder.
	/// </summary>
	public void OnDragEnter(dfControl dest, dfDragEventArgs args)
	{
		Debug.Log("OnDragEnter: " + dest.Find<dfLabel>("GeoLabel").Text);
		CItemMove itemMove = (CItemMove)args.Data;
		Vector3 destPosition = dest.Position;
		dest.Position = itemMove.position;
		itemMove.position = destPosition;
		int zOrder = dest.ZOrder;
		dest.ZOrder = itemMove.controlMoving.ZOrder;
		itemMove.controlMoving.ZOrder = zOrder;
	}

	public void OnDragEnd(dfControl source, dfDragEventArgs args)
	{
		moving = false;
		scrollPanel.AutoLayout = true;
		if (args.State == dfDragDropState.Dropped)
		{
			Debug.Log("OnDragEnd and Dropped");
		}
	}

	public void OnDragDrop(dfControl source, dfDragEventArgs args)
	{
		if (args.Data is CItemMove)
		{
			CItemMove itemMove = (CItemMove)args.Data;
			itemMove.scrollPanel.AutoLayout = true;
			args.State = dfDragDropState.Dropped;
			args.Use();
		}
	}
}
