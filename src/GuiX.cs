/*
 * Each delegate wraps a caller's block of GUILayout calls between a matching Begin and End, so a
 * horizontal or vertical group opens and closes in a single call.
 */
using UnityEngine;


public static class GuiX
{
	public static System.Action<System.Action> Horizontal = (System.Action horizontalBlockActions) =>
	{
		GUILayout.BeginHorizontal();
		horizontalBlockActions();
		GUILayout.EndHorizontal();
	};

	public static System.Action<System.Action> Vertical = (System.Action verticalBlockActions) =>
	{
		GUILayout.BeginVertical();
		verticalBlockActions();
		GUILayout.EndVertical();
	};

	public static System.Action<GUIStyle, System.Action> VerticalStyled = (GUIStyle blockStyle, System.Action verticalBlockActions) =>
	{
		// A null style falls back to the unstyled BeginVertical overload.
		if (blockStyle == null) { GUILayout.BeginVertical(); }
		else { GUILayout.BeginVertical(blockStyle); }
		verticalBlockActions();
		GUILayout.EndVertical();
	};
}
