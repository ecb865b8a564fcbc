/*
 * Scrolls a label back and forth inside LabelParent whenever its measured text is wider than the
 * parent. delta, parent width minus text width, is then negative and is the leftmost x; Update
 * interpolates x between 0 and delta, and checkLimit reverses direction at each end. A text change
 * remeasures, and a text change or a parent resize puts the label back at x 0 and clears both
 * directions, after which checkLimit restarts leftward motion.
 */
using System;
using UnityEngine;

public class dfTextMarquee : MonoBehaviour
{
	dfLabel label;
	
	public dfPanel LabelParent;
	
	public bool rightToLeft = true;
    public float xScrollSpeed = 50;

	public float requiredWidth;
    public float animationDurationBase = 1;
	private float delta;
	public bool leftToRight = false;
	
	private float xPosition;
    private float animationStartTime;

    void Awake()
	{
		label = GetComponent<dfLabel>();
        requiredWidth = label.Font.ObtainRenderer().MeasureString(label.Text).x;
        delta = LabelParent.Width - requiredWidth;        
        animationStartTime = Time.time;
		
		label.TextChanged += labelTextChanged;
		LabelParent.SizeChanged += parentSizeChanged;		
	}
	
	private void parentSizeChanged( dfControl control, Vector2 value )
	{				
		resetPosition();
	}
	
	private void labelTextChanged( dfControl control, string value )
	{        
        requiredWidth = label.Font.ObtainRenderer().MeasureString(label.Text).x;
        resetPosition();
	}
	
	void Update()
	{
		// Scrolls only while text overflows; otherwise the label stays where it was last placed.
		if( LabelParent.Width < requiredWidth ) 
		{
			scrollingText();
            checkLimit();
		}
	}
	
	private void scrollingText()
	{
        if (leftToRight)
        {
            // Duration grows with the overflow: with animationDurationBase 1 and delta -60 it is 1
            // + 4 = 5 seconds. Lerp clamps, so x stops exactly at the end value.
            xPosition = Mathf.Lerp(delta, 0, (Time.time - animationStartTime) / (animationDurationBase - delta / 15));
        }
        else if(rightToLeft)
        {	
            xPosition = Mathf.Lerp(0, delta, (Time.time - animationStartTime) / (animationDurationBase - delta / 15));
		}

		// Only the label is rounded to whole units; xPosition keeps the exact value that
		// checkLimit compares.
		label.RelativePosition = new Vector2(Convert.ToInt32(xPosition), label.RelativePosition.y);
	}

    private void resetPosition()
	{
        delta = LabelParent.Width - requiredWidth;
		label.RelativePosition = new Vector2(0, label.RelativePosition.y);
		xPosition = 0;	
        rightToLeft = leftToRight = false;	
	}
	
	private void checkLimit()
	{		
		// At x 0 motion turns leftward and restarts its timer; on reaching delta or beyond it
		// turns back to the right.
		if(xPosition == 0)
		{
            rightToLeft = true; leftToRight = false; animationStartTime = Time.time;
		}	
		
		if(xPosition <= delta)
		{
            leftToRight = true; rightToLeft = false; animationStartTime = Time.time;
		}
	}
}
