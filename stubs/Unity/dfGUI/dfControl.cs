// Stand-in of the dfGUI library: controls are plain components; user actions come through the Do* methods; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public delegate void PropertyChangedEventHandler<T>(dfControl control, T value);
public delegate void MouseEventHandler(dfControl control, dfMouseEventArgs mouseEvent);
public delegate void DragEventHandler(dfControl control, dfDragEventArgs dragEvent);

public enum dfPivotPoint { TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight }
public enum dfDragDropState { None, Dragging, Dropped, Denied, Cancelled, CancelledNoTarget }

public class dfControlEventArgs
{
	public dfControl Source;
	public bool Used;
	public dfControlEventArgs(dfControl source) { Source = source; }
	public void Use() { Used = true; }
}

public class dfMouseEventArgs : dfControlEventArgs
{
	public Vector2 Position;
	public dfMouseEventArgs(dfControl source) : base(source) { }
}

public class dfDragEventArgs : dfControlEventArgs
{
	public object Data;
	public dfDragDropState State;
	public Vector2 Position;
	public dfDragEventArgs(dfControl source) : base(source) { }
}

public class dfControl : MonoBehaviour
{
	protected string text = "";
	Vector2 size = new Vector2(100, 40);
	Vector3 relativePosition;
	bool isVisible = true;
	int zOrder = -1;
	public float Opacity = 1f;
	public Color32 Color = new Color32(255, 255, 255, 255);
	public bool IsEnabled = true, IsInteractive = true, CanFocus = true;
	public dfPivotPoint Pivot;

	public event PropertyChangedEventHandler<string> TextChanged;
	public event PropertyChangedEventHandler<Vector2> SizeChanged;
	public event MouseEventHandler Click, MouseUp;
	public event DragEventHandler DragStart, DragEnd, DragDrop, DragEnter;

	public virtual string Text
	{
		get { return text; }
		set { if (value == text) return; text = value; Raise("TextChanged", TextChanged, value); }
	}
	public Vector2 Size
	{
		get { return size; }
		set { if (value == size) return; size = value; Raise("SizeChanged", SizeChanged, value); }
	}
	public float Width { get { return size.x; } set { Size = new Vector2(value, size.y); } }
	public float Height { get { return size.y; } set { Size = new Vector2(size.x, value); } }
	public Vector3 RelativePosition { get { return relativePosition; } set { relativePosition = value; } }
	public Vector3 Position { get { return new Vector3(relativePosition.x, -relativePosition.y, relativePosition.z); } set { relativePosition = new Vector3(value.x, -value.y, value.z); } }
	public bool IsVisible
	{
		get { return isVisible && gameObject.activeSelf && (Parent == null || Parent.IsVisible); }
		set { isVisible = value; }
	}
	public void Show() { IsVisible = true; }
	public void Hide() { IsVisible = false; }
	public void Enable() { IsEnabled = true; }
	public void Disable() { IsEnabled = false; }
	public int ZOrder { get { return zOrder; } set { zOrder = value; } }
	public void BringToFront() { ZOrder = Parent == null ? 1000 : Parent.Controls.Max(c => c.zOrder) + 1; }

	public dfControl Parent { get { return transform.parent == null ? null : transform.parent.GetComponent<dfControl>(); } }
	public IList<dfControl> Controls
	{
		get
		{
			var list = new List<dfControl>();
			for (int i = 0; i < transform.childCount; i++) { var c = transform.GetChild(i).GetComponent<dfControl>(); if (c != null) list.Add(c); }
			return list.OrderBy(c => c.zOrder).ToList();
		}
	}
	public T Find<T>(string name) where T : dfControl
	{
		if (this.name == name && this is T) return (T)(object)this;
		foreach (var c in Controls) if (c.name == name && c is T) return (T)(object)c;
		foreach (var c in Controls) { var f = c.Find<T>(name); if (f != null) return f; }
		return null;
	}
	public dfControl Find(string name) { return Find<dfControl>(name); }
	public dfControl AddControl(dfControl child)
	{
		child.transform.parent = transform;
		if (child.zOrder < 0) child.zOrder = Controls.Where(c => c != child).Select(c => c.zOrder).DefaultIfEmpty(-1).Max() + 1;
		return child;
	}
	public void RemoveControl(dfControl child) { if (child.transform.parent == transform) child.transform.parent = null; }
	public dfControl GetRootContainer() { var c = this; while (c.Parent != null) c = c.Parent; return c; }
	public Rect GetScreenRect() { var p = Vector3.zero; for (var c = this; c != null; c = c.Parent) p += c.relativePosition; return new Rect(p.x, p.y, size.x, size.y); }
	/// <summary>
	/// Focus and layout are not modelled, so these four calls do nothing; in dfGUI, Unfocus drops
	/// input focus and the layout calls defer and then redo child layout.
	/// </summary>
	public void Unfocus() { }
	public void Invalidate() { }
	public void SuspendLayout() { }
	public void ResumeLayout() { }

	// Raises a named event: the C# event, the same-named dfEventBinding on this object, and the On<name> messages of its scripts.
	protected void Raise<T>(string name, Delegate handlers, T value) { Raise(name, handlers, this, value); }
	void Raise(string name, Delegate handlers, dfControl control, object value)
	{
		var args = new object[] { control, value };
		Signal("On" + name, args);
		try { if (handlers != null) handlers.DynamicInvoke(args); }
		catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		foreach (var b in GetComponents<dfEventBinding>()) if (b.enabled && b.DataSource.MemberName == name) b.Call(args);
	}
	void Signal(string message, object[] args)
	{
		foreach (var mb in GetComponents<MonoBehaviour>()) if (mb != null) dfEventBinding.CallMethod(mb, message, args);
	}
	// Mouse and drag events bubble to the parents until used; each level passes itself as the control, the one acted on is args.Source.
	void Bubble(string name, dfControlEventArgs args)
	{
		for (var c = this; c != null && !args.Used; c = c.Parent)
		{
			Delegate h = name == "Click" ? c.Click : name == "MouseUp" ? c.MouseUp
				: name == "DragStart" ? c.DragStart : name == "DragEnd" ? c.DragEnd : name == "DragDrop" ? c.DragDrop : (Delegate)c.DragEnter;
			c.Raise(name, h, c, args);
		}
	}

	// Simulated user actions; a disabled control (or one whose component is disabled) or one not shown takes none.
	// Shown: visible, active, not fully transparent, not wholly off the screen, in a shown parent.
	public bool IsShown
	{
		get
		{
			var r = GetScreenRect();
			return IsVisible && gameObject.activeInHierarchy && Opacity > 0 && r.x + r.width > 0 && r.x < Screen.width && r.y + r.height > 0 && r.y < Screen.height
				&& (Parent == null || Parent.IsShown);
		}
	}
	public bool IsUsable { get { return IsEnabled && enabled && IsShown; } }
	public virtual dfMouseEventArgs DoClick()
	{
		if (!IsUsable) return new dfMouseEventArgs(this) { Used = true };
		Bubble("MouseUp", new dfMouseEventArgs(this));
		var a = new dfMouseEventArgs(this);
		Bubble("Click", a);
		return a;
	}
	public void DoTextChanged(string value) { if (IsUsable) Text = value; }
	public dfDragEventArgs DoDragStart(Vector2 position = default(Vector2)) { var a = new dfDragEventArgs(this) { Position = position }; Bubble("DragStart", a); return a; }
	public void DoDragEnter(dfDragEventArgs a) { a.Used = false; Bubble("DragEnter", a); }
	public void DoDragDrop(dfDragEventArgs a) { a.Used = false; Bubble("DragDrop", a); }
	public void DoDragEnd(dfDragEventArgs a) { a.Used = false; if (a.State == dfDragDropState.Dragging) a.State = dfDragDropState.Cancelled; a.Source.Bubble("DragEnd", a); }
	// A whole drag of this control onto target (null: dropped nowhere).
	public dfDragEventArgs DoDrag(dfControl target)
	{
		if (!IsUsable) return new dfDragEventArgs(this) { Used = true };
		var a = DoDragStart();
		if (target != null) { target.DoDragEnter(a); target.DoDragDrop(a); }
		DoDragEnd(a);
		return a;
	}
}
