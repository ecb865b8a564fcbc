// Replacement of the RageSpline renderer: keeps the values it is given; draws nothing.
using UnityEngine;

public class RageSpline : MonoBehaviour
{
	public Color fillColor1 = Color.white;
	public Color outlineColor1 = Color.black;
	public float OutlineWidth = 1f;
	public float antiAliasingWidth = 1f;

	public void RefreshMesh() { }
}
