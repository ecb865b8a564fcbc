/*
 * Shows a floating info panel beside one map marker and keeps it on screen. LinkMarker fills the
 * title, author, picture, favourite checkbox and delete button from the marker's
 * CDataMonoGeoSound. Update then turns the marker's world position into a label-camera position
 * each frame. Favourite and delete actions go to shared singletons, and their callbacks update the
 * current sound's favoriteDoi or flag the map markers dirty. Start must run before LinkMarker,
 * because it looks up the panel's child controls and hides the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EVENTS;

namespace IXNOTOR
{
public class CGuiGeoSoundInfoMarker : MonoBehaviour
{
    public Camera targetCamera;
    public Camera labelCamera;
    public Texture2D defaultPicture;

    /// <summary>
    /// Set in Start, so it points at whichever instance started last.
    /// </summary>
    public static CGuiGeoSoundInfoMarker Instance = null;

    private Transform target;
    private UnitySlippyMap.Marker currentMarker;
    private CDataMonoGeoSound currentMonoGeoSound;
    private dfPanel panel;
    private dfCheckbox checkBox;
    private dfSlicedSprite delete;
    /// <summary>
    /// False while LinkMarker fills in the controls, so ToggleFavorites calls made during that time
    /// send no request.
    /// </summary>
    private bool panelReady;
    private CGuiError guiError;

    private int offsetX;
    private int offsetY;

    // Use this for initialization
    void Start()
    {
       
        CGuiGeoSoundInfoMarker.Instance = this;
        this.target = null;
        this.panel = transform.GetComponent<dfPanel>();
        this.checkBox = panel.Find<dfCheckbox>("FavoritesCheckbox");
        this.delete = panel.Find<dfSlicedSprite>("Delete");
        this.offsetX = 30;
        this.offsetY = 30;
        this.panel.ZOrder = 100;
        // The panel stays hidden until LinkMarker activates it.
        gameObject.SetActive(false);
   }

    public void ToggleFavorites(dfControl control, bool value)
    {
        if (panelReady)
        {
            dfCheckbox cb = (dfCheckbox)control;

            if (cb.IsChecked == false)
            {
                // Removing a favourite needs both the favourite record's own doi and the sound's
                // doi.
                CUserFavorites.Instance.deleteUserFavorites(currentMonoGeoSound.favoriteDoi, currentMonoGeoSound.doi, deleteFavoritesDelegate);
            }
            else
            {
                CUserFavorites.Instance.createUserFavorites(currentMonoGeoSound.doi, createFavoritesDelegate);
            }
        }
    }

    /// <summary>
    /// Stores the new favourite's doi so that a later uncheck can delete that same record.
    /// </summary>
    private void createFavoritesDelegate(Dictionary<string, object> j)
    {
        if (CError.Instance.IsError("createUserFavorites"))
        {
            IxnoTor.Instance.GetComponent<CGuiError>().OpenErrorPanel("createUserFavorites");
            return;
        }

        currentMonoGeoSound.favoriteDoi = (String)j["favorites_doi"];
    }

    private void deleteFavoritesDelegate(Dictionary<string, object> j)
    {
        if (CError.Instance.IsError("deleteUserFavorites"))
        {
            IxnoTor.Instance.GetComponent<CGuiError>().OpenErrorPanel("deleteUserFavorites");
            return;
        }

        // An empty favoriteDoi is what LinkMarker reads as "not a favourite" when it sets the
        // checkbox.
        currentMonoGeoSound.favoriteDoi = String.Empty;
    }

    public void DeleteGeoSound(dfControl control, dfMouseEventArgs mouseEvent)
    {
        // In select-from-map mode the button only detaches the sound from the sound course, with
        // no confirmation and no server delete.
        if (IxnoTor.Instance.SelectGeoSoundFromMapMode == true)
        {
            IxnoTor.Instance.GetComponent<CGuiSoundCourse>().UnLinkGeoSoundFromMap(currentMonoGeoSound, currentMarker);
            UnlinkMarker();
        }
        else
        {
            CGuiConfirmation confirmation = IxnoTor.Instance.GetComponent<CGuiConfirmation>();
            confirmation.OpenConfirmationPanel(MessageID.MESS_deletegeosound, DeleteGeoSoundConf);
        }
    }

    /// <summary>
    /// Order: hide this panel, remove the marker from the map, then ask the server to delete;
    /// markers are flagged dirty only when the reply has no error.
    /// </summary>
    private void DeleteGeoSoundConf(bool conf)
    {
        UnlinkMarker();
        UnitySlippyMap.Map.Instance.RemoveMarker(currentMarker);
        CGeoSound.Instance.deleteGeoSound(currentMonoGeoSound.doi, DeleteGeoSoundDelegate);
    }

    /// <summary>
    /// guiError is assigned in LinkMarker, so this callback relies on a marker having been linked
    /// first.
    /// </summary>
    private void DeleteGeoSoundDelegate(string action, Dictionary<string, object> j)
    {
        if (guiError.CheckAndDisplayError(action) == false)
        {
            IxnoTor.Instance.GetComponent<CGuiGeoSound>().MarkerDirty = true;
        }
    }

    public void LinkMarker(UnitySlippyMap.Marker marker)
    {
        gameObject.SetActive(true);
        this.panelReady = false;

        // Show loading image
        dfWebSprite sprite = panel.Find<dfWebSprite>("Photo");
        sprite.Texture = sprite.LoadingImage;

        currentMarker = marker;

        currentMonoGeoSound = marker.GetComponent<CDataMonoGeoSound>();

        if (CUser.Instance.IsConnected)
        {
            checkBox.IsVisible = true;
            // The box is checked exactly when the sound already has a favourite record.
            checkBox.IsChecked = (String.IsNullOrEmpty(this.currentMonoGeoSound.favoriteDoi) == false) ? true : false;


            this.delete.IsVisible = CUserRights.IsOwner(currentMonoGeoSound);
        }
        else
        {
            this.checkBox.IsVisible = false;
            this.delete.IsVisible = false;
        }
       
        panel.Find<dfLabel>("Title").Text = currentMonoGeoSound.title;


        panel.Find<dfLabel>("Author").Text = currentMonoGeoSound.Author ;


        // GeoSound picture
        if (currentMonoGeoSound.hasPicture)
        {
            sprite.URL = WebController.GetGeoSoundPictureURL(currentMonoGeoSound.doi, (int)sprite.Width, (int)sprite.Height);
        }

        else if (CChannel.Instance.CurrentChannel.hasPicture == true)
        {
            sprite.URL = WebController.GetChannelPictureURL(CChannel.Instance.CurrentChannel.doi, (int)sprite.Width, (int)sprite.Height);
        }
        else
        {
            sprite.Texture = sprite.LoadingImage;
        }





        guiError = IxnoTor.Instance.GetComponent<CGuiError>();

        // target is set last, so Update only starts placing the panel once its contents are filled
        // in.
        target = marker.transform;
        this.panelReady = true;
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

            // Any map input level above zero makes the panel unlink and hide itself.
            if (IxnoTor.MapInputLevel > 0)
            {
                this.UnlinkMarker();
                return;
            }

            Vector3 screenPosition = targetCamera.WorldToScreenPoint(target.position);

            // Unity screen y grows upward, so subtracting offsetY moves the panel 30 pixels below
            // the marker.
            screenPosition.y -= offsetY;

            float halfPanelWidth = panel.Width / 2;
            float halfPanelHeight = panel.Height / 2;

            // Clamps the panel centre so the whole panel stays on screen. With a 200-wide panel
            // and the marker at x = 50, 50 − 100 < 0, so x becomes 100.
            if (screenPosition.x - halfPanelWidth < 0)
            {
                screenPosition.x = halfPanelWidth;
            }
            else if (screenPosition.x + halfPanelWidth > Screen.width)
            {
                screenPosition.x = Screen.width - halfPanelWidth;
            }

            if (screenPosition.y - halfPanelHeight < 0)
            {
                screenPosition.y = halfPanelHeight;
            }
            else if (screenPosition.y + halfPanelHeight > Screen.height)
            {
                screenPosition.y = Screen.height - halfPanelHeight;
            }

            transform.position = labelCamera.ScreenToWorldPoint(screenPosition);
        }
        else
        {
            // With no target the panel is parked far off screen at (−1000, −1000).
            transform.position = labelCamera.ScreenToWorldPoint(new Vector3(-1000, -1000, 0));
        }
    }

}

}
