/*
 * Shows an edit panel that follows one map marker and writes its radius and volume back into that
 * marker every frame. LinkMarker copies radius, volume and geocoord from the marker's
 * CDataMonoGeoSound into the public fields and sliders. Update puts the panel in the screen
 * quadrant facing away from the marker. It then pushes the public radius and volume into the
 * marker and its data, flags the coordinates dirty and reads geocoord back. Whatever changes
 * radius or volume between frames takes effect on the next Update.
 */
using UnityEngine;
using EVENTS;

namespace IXNOTOR
{
public class CGuiGeoSoundMarker : MonoBehaviour
{
    public Camera targetCamera;
    public Camera labelCamera;

    /// <summary>
    /// Written to the marker's RadiusInMeters, so it is a radius in metres.
    /// </summary>
    public double radius;
    public double volume;
    public string GeoCoord;

    public static CGuiGeoSoundMarker Instance = null;

    private Transform target;
    private UnitySlippyMap.Marker currentMarker;
    private CDataMonoGeoSound currentMonoGeoSound;
    private dfPanel panel;
    private dfSlider radiusSlider;
    private dfSlider volumeSlider;
 
    private int offsetX;
    private int offsetY;

    // Use this for initialization
    void Start()
    {
       
        CGuiGeoSoundMarker.Instance = this;
        this.target = null;
        this.panel = transform.GetComponent<dfPanel>();
        this.radiusSlider = panel.Find<dfSlider>("RadiusSlider");
        this.volumeSlider = panel.Find<dfSlider>("VolumeSlider");
        this.offsetX = 30;
        this.offsetY = 30;


		this.gameObject.SetActive(false);
   }

   
    public void LinkMarker(UnitySlippyMap.Marker marker)
    {
        // Activated first so that the panel is live before its fields and sliders are set.
        this.gameObject.SetActive(true);
        currentMarker = marker;

        currentMonoGeoSound = marker.GetComponent<CDataMonoGeoSound>();

        radius = currentMonoGeoSound.radius;
        this.radiusSlider.Value = (float) radius; 

        volume = currentMonoGeoSound.volume;
        this.volumeSlider.Value = (float) volume;


        GeoCoord = currentMonoGeoSound.geocoord;

        target = marker.transform;
    }

    public void UnlinkMarker()
    {
        target = null;
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (target != null)
        {
            
           Vector3 screenPosition = targetCamera.WorldToScreenPoint(target.position);

            // Chooses the pivot so the panel grows away from the screen centre. On a 1920×1080
            // screen, a marker at (1500, 800) is in the right and upper half, so the pivot is
            // TopRight and the panel is placed at (1470, 770).
            if (screenPosition.x > Screen.width / 2)
            {
                if (screenPosition.y > Screen.height / 2)
                {
                    panel.Pivot = dfPivotPoint.TopRight;
                    screenPosition.x -= offsetX;
                    screenPosition.y -= offsetY;
                }
                else
                {
                    panel.Pivot = dfPivotPoint.BottomRight;
                    screenPosition.x -= offsetX;
                    screenPosition.y += offsetY;
                }
            }
            else
            {
                if (screenPosition.y > Screen.height / 2)
                {
                    panel.Pivot = dfPivotPoint.TopLeft;
                    screenPosition.x += offsetX;
                    screenPosition.y -= offsetY;
                }
                else
                {
                    panel.Pivot = dfPivotPoint.BottomLeft;
                    screenPosition.x += offsetX;
                    screenPosition.y += offsetY;
                }
            }
            transform.position = labelCamera.ScreenToWorldPoint(screenPosition);

            // Runs every frame while linked, so DirtyCoordinates is set again on each Update, even
            // when no value changed.
            currentMarker.RadiusInMeters = radius;
            currentMarker.DataMonoGeoSound.volume = volume;
            currentMonoGeoSound.radius = radius;
            currentMonoGeoSound.volume = volume;
            currentMonoGeoSound.DirtyCoordinates = true;
            this.GeoCoord = currentMonoGeoSound.geocoord;
        }
        else
        {
            // With no target the panel is parked off screen at (−1000, −1000).
            transform.position = labelCamera.ScreenToWorldPoint(new Vector3(-1000,-1000, 0));
        }
    }

}

}
