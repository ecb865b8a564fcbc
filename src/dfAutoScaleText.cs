using UnityEngine;

public class dfAutoScaleText : MonoBehaviour
{
	dfLabel label;
	
	void Awake()
	{
		label = GetComponent<dfLabel>();
		// Fitted once on wake, then again on every text or size change.
		ScaleLabelWidth( label.Width );
		
		label.TextChanged += label_TextChanged;
		label.SizeChanged += label_SizeChanged;
	}
	
	private void label_SizeChanged( dfControl control, Vector2 value )
	{
		ScaleLabelWidth( label.Width );
	}
	
	private void label_TextChanged( dfControl control, string value )
	{
		ScaleLabelWidth( label.Width );
	}
	
	/// <summary>
	/// Fits the text to the width both ways: a 200-wide label shrinks 400-wide text to 0.5 and
	/// enlarges 100-wide text to 2.
	/// </summary>
	private void ScaleLabelWidth( float maxWidth )
	{
		// Start by resetting the text scaling to 100%
		label.TextScale = 1;
		
		// Measure the actual width of the string with the current text scale
		float renderedWidth = label.Font.ObtainRenderer().MeasureString( label.Text ).x;
		
		// Determine the new text scale and assign it to the label; empty text keeps 100%
		if( renderedWidth > 0 )
			label.TextScale = maxWidth / renderedWidth;
	}

}
