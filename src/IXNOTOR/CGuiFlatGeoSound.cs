/*
 * Shows one geosound's details in a dialog with a picture carousel, a zoom view, and map and
 * sharing actions. Opening, whether by doi, by list row or by data object, shows the panel, counts
 * a view, binds the data, and requests the extra picture list. The reply builds the carousel with
 * the geosound's own picture placed first. Next and previous events step through that carousel:
 * index 0 loads the static picture and every other index loads a carousel image. The panel and
 * sprites found in Init are used by every handler, so Init must run before any event.
 */
using System;
using System.Collections.Generic;
using IXNOTOR;
using EVENTS;
using UnityEngine;

namespace IXNOTOR
{
public class CGuiFlatGeoSound : CGuiDialog{
	/*
	   ____ _____ _____ _____ ______ _____  _____ 
	  / ____|  ___|_   _|_   _|  ____|  __ \/ ____|
	 | |  __| |__   | |   | | | |__  | |__) | (___  
	 | | |_ |  __|  | |   | | |  __| |  _  / \___ \ 
	 | |__| | |___ _| |_ _| |_| |____| | \ \ ____) |
	  \_____|_____|_____|_____|______|_|  \_\_____/ 

	*/

    private static CGuiFlatGeoSound _instance;
    public static CGuiFlatGeoSound Instance
    {
        get { return _instance; }
        private set { }
    }

    private dfWebSprite webSpriteZoom;
    private dfScrollPanel zoomPicture;
    private dfPanel panel;
    /// <summary>
    /// The geosound last bound by populateGeoSoundPanel. Sharing, the map jump and OpenURL all read
    /// it.
    /// </summary>
    private CDataGeoSound currentGeoSound;

    /// <summary>
    /// The list returned by the picture service, with a placeholder for the geosound's own picture
    /// inserted at index 0. countPicture holds its length, or 0 when there are no extra pictures.
    /// </summary>
    private List<CDataGeoSoundPicture> carousel;
    private int currentPicture;
    private int countPicture;

    public override void Init()
    {
        _instance = this;
        panel = goPanel.GetComponent<dfPanel>();
        webSpriteZoom = panel.Find<dfWebSprite>("ZoomImage");
        zoomPicture = panel.Find<dfScrollPanel>("ZoomPicture");
    }

    /// <summary>
    /// Each event goes through both switches, and each switch handles its own set of types. Events
    /// for other targets are ignored, and the application selection and mode toggles do nothing
    /// here.
    /// </summary>
    public override void DispatchEvent(GameEvent e)
    {

        if (e.target == GetType().Name)
        {
            switch (e.gameEvent)
            {
                case GameEventType.ShareOnFaceBook:
                    CSocialSharer.ShareGeoSoundOnFacebook(currentGeoSound);
                    break;

                case GameEventType.SelectApplication:
                    break;

                case GameEventType.ToggleOfflineMode:
                    break;

                case GameEventType.ToggleCreateCacheMode:
                    break;


                case GameEventType.openZoom:
                    openZoom();
                    break;
                case GameEventType.closeZoom:
                    closeZoom();
                    break;


                default:
                    break;
            }
            switch (e.gameEvent)
            {
                case GameEventType.Open:
                    OpenGeoSoundPanel(e.control);
                    break;
                case GameEventType.PreviousPage:
                    previousPicture();
                    break;
                case GameEventType.NextPage:
                    nextPicture();
                    break;
                case GameEventType.Close:
                    CloseGeoSoundPanel();
                    break;
                case GameEventType.FindLocationOnTheMap:
                    FindLocationOnTheMap(e.control);
                    break;

                default:
                    break;
            }

        }
    }
    
    /// <summary>
    /// Wraps around the carousel. With countPicture 3, index 2 goes to 0 and reloads the static
    /// picture, and index 0 goes to 1 and loads carousel[1].doi.
    /// </summary>
    private void nextPicture()
    {
        if (currentPicture == countPicture-1)
            currentPicture = 0;
        else
            currentPicture++;

        if (currentPicture == 0)
            loadStaticPicture(currentGeoSound);
        else
            loadCarouselPicture(carousel[currentPicture].doi);
    }

    /// <summary>
    /// Reverse wrap. With countPicture 3, index 0 becomes 2 and loads carousel[2]; reaching 0 shows
    /// the static picture again.
    /// </summary>
    private void previousPicture()
    {
        if (currentPicture == 0)
            currentPicture = countPicture - 1;
        else
            currentPicture--;

        if (currentPicture == 0)
            loadStaticPicture(currentGeoSound);
        else
            loadCarouselPicture(carousel[currentPicture].doi);
    }

    /// <summary>
    /// The zoom view is hidden on every load. If the geosound has a picture, the small sprite gets
    /// a service URL sized to its width and height, and the zoom sprite gets the picture URL. If it
    /// has none, the zoom URL is cleared and the sprite falls back to the current channel's
    /// picture, or to its loading image when the channel has none.
    /// </summary>
    private void loadStaticPicture (CDataGeoSound geo)
    {
        var bindPicture = panel.Find<dfWebSprite>("Bind_picture");
        zoomPicture.IsVisible = false;
        if (geo.hasPicture)
        {
            bindPicture.URL = WebController.GetGeoSoundPictureURL(geo.doi, (int)bindPicture.Width, (int)bindPicture.Height);
            bindPicture = panel.Find<dfWebSprite>("ZoomImage");
            webSpriteZoom.URL = geo.picture;
        }
        else
        {
            webSpriteZoom.URL = null;
            if (CChannel.Instance.CurrentChannel.hasPicture)
            {
                bindPicture.URL = WebController.GetChannelPictureURL(CChannel.Instance.CurrentChannel.doi, (int)bindPicture.Width, (int)bindPicture.Height);
            }
            else
            {
                bindPicture.Texture = bindPicture.LoadingImage;
            }
        }
    }

    /// <summary>
    /// The small sprite's URL is sized to its own dimensions; the zoom sprite's URL is requested
    /// with 0 width and height.
    /// </summary>
    private void loadCarouselPicture(string doi)
    {
        var bindPicture = panel.Find<dfWebSprite>("Bind_picture");
        bindPicture.URL = WebController.GetCarouselPictureURL(doi, (int)bindPicture.Width, (int)bindPicture.Height);
        webSpriteZoom.URL = WebController.GetCarouselPictureURL(doi, 0, 0);
    }


    /// <summary>
    /// Steps run in this order: the map jumps to the geosound's longitude and latitude, this panel
    /// closes, the footer is told to close and stop its playlist, and the user position is moved.
    /// setMarkerDirty runs about one second later through Unity's Invoke, which finds it by name,
    /// so renaming it would silently stop the marker refresh.
    /// </summary>
    private void FindLocationOnTheMap(dfControl control)
    {
        CGui.loc.JumpToPosition(currentGeoSound.longitude, currentGeoSound.latitude);
        ClosePanel(null);
        CEvents.instance.Raise(new GameEvent(GameEventType.Close, "CLayoutFooter"));
        CEvents.instance.Raise(new GameEvent(GameEventType.StopPlayList, "CLayoutFooter"));
        CGui.loc.MoveUserManually();
        Invoke("setMarkerDirty", 1f);
    }

    public void setMarkerDirty()
    {
        IxnoTor.Instance.GetComponent<CGuiGeoSound>().MarkerDirty = true;
    }


    public void OpenURL()
    {
        if (currentGeoSound.url.Contains("http"))
            Application.OpenURL(currentGeoSound.url);
        else
            Application.OpenURL("http://" + currentGeoSound.url);
    }

    /// <summary>
    /// Besides the generic data binding, the scroll view is reset, the header shows the title, and
    /// the picture list is requested last. Its reply arrives in listGeoSoundPictureDelegate.
    /// </summary>
    private void populateGeoSoundPanel(CDataGeoSound geo)
    {
        currentGeoSound = geo;
        CData.BindData<CDataGeoSound>(geo, ref panel);
        var scrollPanel = panel.Find<dfScrollPanel>("Scroll Panel");
        scrollPanel.Reset();
        var header = panel.Find<dfLabel>("HeaderTitle");
        header.Text = geo.title;
        var webSite = panel.Find<dfLabel>("WebSite");
        // The website label is only enabled when a URL is present.
        webSite.enabled = !string.IsNullOrEmpty(geo.url);

        loadStaticPicture(geo);

        CGeoSoundPicture.Instance.listGeoSoundPicture(geo.doi, new GeoSoundPictureResultDelegate(listGeoSoundPictureDelegate));

    }

    private void populateGeoSoundPanel(CDataMonoGeoSound geo)
    {
        populateGeoSoundPanel (new CDataGeoSound().Init<CDataMonoGeoSound, CDataGeoSound>(geo));

    }

    /// <summary>
    /// On an error it stops after showing it, leaving the navigation buttons disabled as the
    /// opening left them. Otherwise the index resets to 0, and the returned list itself becomes the
    /// carousel with a placeholder for the geosound's own picture inserted in front. For example,
    /// two extra pictures give countPicture 3, with index 0 meaning the static picture.
    /// </summary>
    private void listGeoSoundPictureDelegate(string action, List<CDataGeoSoundPicture> pictures)
    {
        if (guiError.CheckAndDisplayError(action))
            return;

        var bindPicture = panel.Find<dfWebSprite>("Bind_picture");
        var btPreviousPage = panel.Find<dfPanel>("Previous");
        var btNextPage = panel.Find<dfPanel>("Next");

        currentPicture = 0;

        if (pictures != null && pictures.Count > 0)
        {
            
            carousel = pictures;
            CDataGeoSoundPicture firstPicture = new CDataGeoSoundPicture();
            firstPicture.doi = currentGeoSound.doi;
            firstPicture.localname = string.Empty;
            firstPicture.carousel = false;
            carousel.Insert(0, firstPicture);

            btPreviousPage.enabled = true;
            btNextPage.enabled = true;
            countPicture = carousel.Count;


           
        }
        else
        {
            btPreviousPage.enabled = false;
            btNextPage.enabled = false;
            countPicture = 0;



        }
    }

    public void OpenGeoSoundPanel(string geosounddoi)
    {
        CGeoSound.Instance.getGeoSound(geosounddoi, new GeoSoundResultDelegate(OpenGeoSoundPanelDelegate));
    }

    /// <summary>
    /// Only the first geosound returned is opened; an empty list opens nothing.
    /// </summary>
    private void OpenGeoSoundPanelDelegate(string action, List<CDataGeoSound> geoSounds, CNavigControlInfo controlInfo)
    {

        if (guiError.CheckAndDisplayError(action))
            return;

        foreach (var geoSound in geoSounds)
        {
            OpenGeoSoundPanel(geoSound);
            break;
        }

    }

	/// <summary>
	/// The data is read from the CDataMonoGeoSound component on the clicked control's parent, which
	/// is the component that list views such as bindUserResources attach to each row.
	/// </summary>
	public void OpenGeoSoundPanel(dfControl control)
    {
        CDataMonoGeoSound geosound = control.Parent.GetComponent<CDataMonoGeoSound>();

        OpenGeoSoundPanel(geosound);
    }

    /// <summary>
    /// A null component does nothing. The navigation buttons start disabled and are turned on only
    /// when the picture reply finds extra pictures. The view-count request and the data binding go
    /// out together, and the view reply only resets its error state.
    /// </summary>
    public void OpenGeoSoundPanel(CDataMonoGeoSound data)
    {
        if (data != null)
        {
            draggingEnable = true;
            OpenPanel();
            var btPreviousPage = panel.Find<dfPanel>("Previous");
            var btNextPage = panel.Find<dfPanel>("Next");
            btPreviousPage.enabled = false;
            btNextPage.enabled = false;
            CGeoSound.Instance.incGeoSoundView(data.doi, new GeoSoundActionDelegate(incGeoSoundViewDelegate));
            populateGeoSoundPanel (data);
        }
    }

    public void OpenGeoSoundPanel(CDataGeoSound data)
    {
        if (data != null)
        {
            draggingEnable = true;
            OpenPanel();
            var btPreviousPage = panel.Find<dfPanel>("Previous");
            var btNextPage = panel.Find<dfPanel>("Next");
            btPreviousPage.enabled = false;
            btNextPage.enabled = false;
            CGeoSound.Instance.incGeoSoundView(data.doi, new GeoSoundActionDelegate(incGeoSoundViewDelegate));
            populateGeoSoundPanel (data);
        }
    }

    public void CloseGeoSoundPanel()
    {
        ClosePanel(null);
    }

    /// <summary>
    /// The zoom view opens only when the zoom sprite is wider than the panel. draggingEnable stays
    /// false while the zoom is shown, and closeZoom sets it back to true.
    /// </summary>
    private void openZoom()
    {
        if (webSpriteZoom.Width > panel.Width)
        {
            draggingEnable = false;
            zoomPicture.IsVisible = true;
        }
    }

    private void closeZoom()
    {
        draggingEnable = true;
        zoomPicture.IsVisible = false;
    }

    /// <summary>
    /// Only clears the stored error for this action, so a failed view count is never shown to the
    /// user.
    /// </summary>
    private void incGeoSoundViewDelegate(string action, Dictionary<string, object> j)
    {
        CError.Instance.ResetError(action);
    }
}




}
