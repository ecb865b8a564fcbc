/*
 * A paged dialog that lists the geo sounds of the current channel and handles the actions on each
 * row. Opening it resets search and paging. loadData then picks a list request from the channel
 * doi ("Public", "Private" or a real channel) and the login state. bindUserGeoSound copies the
 * paging reply and builds one prefab row per sound. Row controls reach the dialog as GameEvents
 * through DispatchEvent, and each row's parent carries its CDataMonoGeoSound. Paging, search, the
 * shared filter and closing the selector all clear the rows and reload from the server.
 * navigControl keeps the paging and search state between requests and is passed by ref.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EVENTS;

namespace IXNOTOR
{
public class CGuiGeoSoundList : CGuiDialog
{
    /// <summary>
    /// Cast to dfPanel when instantiated. It is looked up for GeoLabel and GeoAuthor, and
    /// optionally DeleteGeoSound and FavoritesCheckbox.
    /// </summary>
    public dfControl GeoSoundsListElementPrefab;

    private dfPanel mainPanel;
    private dfScrollPanel geoSoundScrollPanel;

    private CGeoSound userGeoSound;

    /// <summary>
    /// When true, rows are filled from the "shared with me" list and rows not shared with the user
    /// are skipped.
    /// </summary>
    public bool sharedWithMeFilter;
    private string searchFor;

    public CGuiGeoSoundList()
    {

    }

    /// <summary>
    /// Moves forward only while page &lt; nbpage. For example, on page 3 of 3 it disables the next
    /// sprite instead of loading.
    /// </summary>
    public void NextPage()
    {
        if (navigControl.page < navigControl.nbpage)
        {
            navigControl.page++;
            clearScrollPanel(geoSoundScrollPanel);
            this.loadData();
        }
        else
        {
            this.nextPage.enabled = false;
        }
    }

    public void PreviousPage()
    {
        if (navigControl.page > 1)
        {
            navigControl.page--;
            clearScrollPanel(geoSoundScrollPanel);
            this.loadData();
        }
        else
        {
            this.previousPage.enabled = false;
        }
    }

    /// <summary>
    /// Starts in French and keys each button and label LabelID by its child control name.
    /// </summary>
    private void InitLocalization()
    {
        currentLanguage[goPanel.name] = Language.fr;

        ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
        ListDfButtons[goPanel.name]["CloseButton"] = LabelID.CLOSE;
        ListDfButtons[goPanel.name]["CreateButton"] = LabelID.NEW;

        ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
        ListDfLabels[goPanel.name]["Title"] = LabelID.SOUNDSTITLE;
        ListDfLabels[goPanel.name]["SharedWithMeLabel"] = LabelID.SHAREDWITHME;
    }

    /// <summary>
    /// Must run before any other method, since it finds the controls and creates navigControl.
    /// </summary>
    public override void Init()
    {
        this.InitLocalization();

        this.userGeoSound = CGeoSound.Instance;
        this.mainPanel = goPanel.GetComponent<dfPanel>();
        this.geoSoundScrollPanel = this.mainPanel.Find<dfScrollPanel>("GeoSoundsScrollPanel");
        this.sharedWithMeFilter = false;

        this.navigPanel = mainPanel.Find<dfPanel>("Navig");
        this.nextPage = navigPanel.Find<dfSprite>("NextPage");
        this.previousPage = navigPanel.Find<dfSprite>("PreviousPage");

        this.navigControl = new CNavigControl();
    }



    public override void DispatchEvent(EVENTS.GameEvent e)
    {
        // Only events whose target equals this class's name are handled; all others are ignored.
        if (e.target == this.GetType().Name)
        {
            switch (e.gameEvent)
            {
                case EVENTS.GameEventType.Open:
                    this.OpenGeoSoundListPanel();
                    break;

                case EVENTS.GameEventType.Close:
                    this.CloseGeoSoundListPanel();
                    break;

                case EVENTS.GameEventType.CreateGeoSound:
                    this.CreateGeoSound();
                    break;

                case EVENTS.GameEventType.OpenGeoSoundSelector:
                    this.OpenGeoSoundSelector();
                    break;

                case EVENTS.GameEventType.ToggleFavorites:
                    this.ToggleFavorites(e.control);
                    break;

                case EVENTS.GameEventType.OpenGeoSoundPanel:
                    this.OpenGeoSoundPanel(e.control);
                    break;

                case EVENTS.GameEventType.NextPage:
                    this.NextPage();
                    break;

                case EVENTS.GameEventType.PreviousPage:
                    this.PreviousPage();
                    break;

                case EVENTS.GameEventType.DeleteGeoSound:
                    // Always passes true, so a row's delete first opens a confirmation. The
                    // confirmation panel receives DeleteGeoSound itself and the row control as the
                    // callback.
                    this.DeleteGeoSound(true, e.control);
                    break;

                case EVENTS.GameEventType.FindLocationOnTheMap:
                    this.FindLocationOnTheMap(e.control);
                    break;
            }
        }
    }

    public void OpenGeoSoundSelector()
    {
        IxnoTor.Instance.GetComponent<CGuiGeoSoundSelector>().OpenGeoSoundSelectorPanel(geoSoundScrollPanel,
                                                                                            GeoSoundSelectorSelectDelegate,
                                                                                            GeoSoundSelectorCloseDelegate);
    }

    public void GeoSoundSelectorSelectDelegate(CDataMonoGeoSound geoSound)
    {
        CDataChannel channel = CChannel.Instance.CurrentChannel;

        // Public and Private are not real channels, so a picked sound is linked only to a real
        // channel.
        if ((channel.doi != "Public") && (channel.doi != "Private"))
        {
            CChannel.Instance.linkGeoSound(channel.doi, geoSound.doi, LinkGeoSoundDelegate);
        }
    }

    /// <summary>
    /// A success needs no action here; the list is reloaded when the selector closes.
    /// </summary>
    public void LinkGeoSoundDelegate(Dictionary<string, object> j)
    {
        if (CError.Instance.IsError("linkGeoSound"))
        {
            this.guiError.OpenErrorPanel("linkGeoSound");
            return;
        }
    }

    public void GeoSoundSelectorCloseDelegate()
    {
        clearScrollPanel(geoSoundScrollPanel);
        loadData();
    }

    private void loadData()
    {
        CDataChannel channel = CChannel.Instance.CurrentChannel;
        // Cleared first so that Public and Private requests carry no channel doi from an earlier
        // call.
        navigControl.channeldoi = String.Empty;

        if (CUser.Instance.IsConnected == true)
        {            
            switch (channel.doi)
            {
                case "Public":
                    userGeoSound.listPublicGeoSound(ref navigControl, null, bindUserGeoSound);
                    break;

                case "Private":
                    userGeoSound.listUserGeoSound(ref navigControl, null, bindUserGeoSound);
                    break;

                default:
                    navigControl.channeldoi = channel.doi;
                    userGeoSound.listChannelGeoSound(ref navigControl, null, bindUserGeoSound);
                    break;
            }
           
        }
        else
        {
            // A user who is not logged in always gets the public list, with the current channel's
            // doi attached.
            navigControl.channeldoi = channel.doi;
            userGeoSound.listPublicGeoSound(ref navigControl, null, bindUserGeoSound);
        }
    }

    /// <summary>
    /// Builds one row per accepted sound and stacks the rows vertically at the prefab's height,
    /// then lays out the scroll panel with Reset.
    /// </summary>
    private void bindUserResources(ref List<CDataGeoSound> geoSounds, ref dfScrollPanel scrollPanel, dfControl prefab, bool editmode, bool ownermode)
    {
        if (scrollPanel != null)
        {
            int zorder = 0;
            foreach (CDataGeoSound dataGeoSound in geoSounds)
            {
                //Shared with me
                if ((sharedWithMeFilter == true) && (dataGeoSound.sharedwithme == false))
                {
                    continue;
                }

                // Sounds flagged borne never get a row.
                if (dataGeoSound.borne)
                    continue;

                dfPanel panel = UnityEngine.Object.Instantiate(prefab) as dfPanel;
                CDataMonoGeoSound geoSoundData = panel.gameObject.AddComponent<CDataMonoGeoSound>();
                geoSoundData.Init<CDataGeoSound, CDataMonoGeoSound>(dataGeoSound);

                scrollPanel.AddControl(panel);
                // zorder counts only the rows added in this call, starting at 0.
                panel.ZOrder = zorder++;
                // Controls.Count already includes the new row, so one is taken off and the first
                // row sits at zero.
                panel.RelativePosition = new Vector3(0, (scrollPanel.Controls.Count - 1) * panel.Size.y);
                // Fits each row to the scroll panel's width minus its horizontal padding.
                panel.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;

                panel.Find<dfLabel>("GeoLabel").Text = dataGeoSound.title;
                // When the author is empty, the owner's name is shown instead.
                panel.Find<dfLabel>("GeoAuthor").Text = (dataGeoSound.author.Length > 0) ? dataGeoSound.author : dataGeoSound.owner;

                dfButton Delete = panel.Find<dfButton>("DeleteGeoSound");

                if (Delete != null)
                {
                    // Delete is enabled only for a logged-in user who owns the sound.
                    if ((CUser.Instance.IsConnected == false) || (CUserRights.IsOwner(dataGeoSound) == false))
                        Delete.enabled = false;
                    else
                        Delete.enabled = true;
                }

                dfCheckbox FavCB = panel.Find<dfCheckbox>("FavoritesCheckbox");

                if (FavCB != null)
                {
                    if (CUser.Instance.IsConnected == false)
                        FavCB.enabled = false;
                    else
                    {
                        FavCB.enabled = true;

                        //Forcing the release event to be ignored.
                        FavCB.GetComponent<CButton>().ignoreEvents = true;
                        FavCB.IsChecked = (String.IsNullOrEmpty(dataGeoSound.favoriteDoi) == false) ? true : false;
                        // Events are turned back on, so user clicks on the box still reach
                        // ToggleFavorites.
                        FavCB.GetComponent<CButton>().ignoreEvents = false;

                    }
                }

            }
            scrollPanel.Reset();
        }
    }

    /// <summary>
    /// On an error it returns before the paging fields change, so the previous page count and
    /// position stay.
    /// </summary>
    private void bindUserGeoSound(string action, List<CDataGeoSound> geoSounds, CNavigControlInfo controlInfo)
    {
        if (guiError.CheckAndDisplayError(action))
            return;

        navigControl.nbitem = controlInfo.nbitem;
        navigControl.nbpage = this.NbPage = controlInfo.nbpage;
        navigControl.currentpage = this.CurrentPage = controlInfo.currentpage;

        this.UpdateNavigControl();
        bindUserResources(ref geoSounds, ref geoSoundScrollPanel, GeoSoundsListElementPrefab, true, true);
    }

    /// <summary>
    /// Search is a case-insensitive substring match on the title. With the shared filter on,
    /// non-shared rows are hidden and other rows keep their visibility; the title match applies
    /// only with the filter off. searchFor must be non-null here.
    /// </summary>
    void RefreshScrollPanel()
    {
        for (int i = 0; i < geoSoundScrollPanel.Controls.Count; i++)
        {
            CDataMonoGeoSound geoSoundData = geoSoundScrollPanel.Controls[i].GetComponent<CDataMonoGeoSound>();
            bool visible = true;

            if (searchFor.Length > 0)
            {
                visible = geoSoundData.title.IndexOf(searchFor, StringComparison.OrdinalIgnoreCase) >= 0;
            }

            if (sharedWithMeFilter == true)
            {               
                if (geoSoundData.sharedwithme == false)
                {
                    geoSoundScrollPanel.Controls[i].IsVisible = false;                   
                }
            }
            else
            {               
                geoSoundScrollPanel.Controls[i].IsVisible = visible; ;
            }
        }
        geoSoundScrollPanel.Reset();
    }

    /// <summary>
    /// With the filter on, the shared-with-me list is requested whatever the current channel is.
    /// </summary>
    private void ReloadScrollPanelData()
    {
        clearScrollPanel(this.geoSoundScrollPanel);

        if (this.sharedWithMeFilter == false)
        {
            this.loadData();
        }
        else
        {
            userGeoSound.listSharedGeoSoundWithMe(ref navigControl, null, bindUserGeoSound);
        }
    }

    public void ToggleSharedWithMe()
    {
        if (this.sharedWithMeFilter == true)
        {
            this.sharedWithMeFilter = false;
        }
        else
        {
            this.sharedWithMeFilter = true;
        }

        ReloadScrollPanelData();
    }

    /// <summary>
    /// Only more than two characters are sent as a server search; "ab" clears the search. Either
    /// way the list reloads from the server.
    /// </summary>
    public void SearchFor(dfControl control, string value)
    {
        this.searchFor = value;

        if (this.searchFor.Length > 2)
        {
            navigControl.searchfor = this.searchFor;
            ReloadScrollPanelData();
        }
        else
        {
            navigControl.searchfor = String.Empty;
            ReloadScrollPanelData();
        }
    }

    private void FindLocationOnTheMap(dfControl control)
    {
        
        // The event control is a child of the row, and the row holds the sound data.
        CDataMonoGeoSound geoSoundData = control.Parent.GetComponent<CDataMonoGeoSound>();
        GameObject.Find("IxnoTor").GetComponent<CLocation>().JumpToPosition(geoSoundData.longitude, geoSoundData.latitude);

        ClosePanel(null);
        IxnoTor.Instance.GetComponent<CLocation>().MoveUserManually();

        // Invoke calls setMarkerDirty by name one second later, so renaming that method breaks the
        // delayed refresh.
        Invoke("setMarkerDirty",1f);
       
    }

    public void setMarkerDirty()
    {
        IxnoTor.Instance.GetComponent<CGuiGeoSound>().MarkerDirty = true;
    }

    private void OpenGeoSoundPanel(dfControl control)
    {
        IxnoTor.Instance.GetComponent<CGuiGeoSound>().OpenGeoSoundPanel(control, OpenGeoSoundPanelDelegate);
    }

    /// <summary>
    /// After the edit panel returns, the matching row is found by doi and redrawn. If no row
    /// matches, UpdateGeoSoundControl does nothing.
    /// </summary>
    private void OpenGeoSoundPanelDelegate(CDataGeoSound geoSound)
    {
        UpdateGeoSoundControl(SearchGeoSoundControl(geoSoundScrollPanel, geoSound.doi), geoSound);
    }

    private void ToggleFavorites(dfControl control)
    {
        
        CDataMonoGeoSound geoSoundData = control.Parent.GetComponent<CDataMonoGeoSound>();

        // Controls whose parent has no sound data are ignored.
        if (geoSoundData != null)
        {
            dfCheckbox cb = (dfCheckbox)control;

            if (cb.IsChecked == false)
            {
                CUserFavorites.Instance.deleteUserFavorites(geoSoundData.favoriteDoi, geoSoundData.doi, ToggleFavoritesDelegate);
            }
            else
            {
                CUserFavorites.Instance.createUserFavorites(geoSoundData.doi, ToggleFavoritesDelegate);
            }
        }
    }

    private void ToggleFavoritesDelegate(Dictionary<string, object> j)
    {
        // Both favourite error flags are checked, shown and so reset after any reply, so a past
        // failure does not block a later toggle.
        guiError.CheckAndDisplayError("createUserFavorites");
        guiError.CheckAndDisplayError("deleteUserFavorites");
    }

    private void DeleteGeoSound(bool flagDisplayConfPanel, dfControl control)
    {
        // Looked up before the branch, but used only when the delete is actually performed.
        CDataMonoGeoSound geoSoundData = control.Parent.GetComponent<CDataMonoGeoSound>();

        if (flagDisplayConfPanel == true)
        {
            CGuiConfirmation ConfPanel = IxnoTor.Instance.GetComponent<CGuiConfirmation>();
            ConfPanel.OpenConfirmationPanel(MessageID.MESS_deletegeosound, control, DeleteGeoSound);
        }
        else if (geoSoundData != null)
        {
            CGeoSound.Instance.deleteGeoSound(geoSoundData.doi, DeleteGeoSoundDelegate);
            // The row is removed at once without waiting for the server reply; on an error only
            // the error panel is shown.
            geoSoundScrollPanel.RemoveControl(control.Parent);
        }
    }

    private void DeleteGeoSoundDelegate(string action, Dictionary<string, object> j)
    {
        if (guiError.CheckAndDisplayError(action) == false)
        {
            IxnoTor.Instance.GetComponent<CGuiGeoSound>().MarkerDirty = true;
        }
    }

    public void CreateGeoSound()
    {
        this.CloseGeoSoundListPanel();
        IxnoTor.Instance.GetComponent<CGuiGeoSound>().CreateGeoSound();
    }

    /// <summary>
    /// Each opening starts on page 1 with 20 items per page, sorted by creation date, with an empty
    /// search.
    /// </summary>
    public void OpenGeoSoundListPanel()
    {
        clearScrollPanel(this.geoSoundScrollPanel);

        searchFor = String.Empty;
        this.mainPanel.Find<dfTextbox>("SearchFor").Text = String.Empty;

        navigControl.itemperpage = 20;
        navigControl.page = 1;
        navigControl.orderby = "geosound_creationdate";

        navigPanel.enabled = false;

        this.navigControl.searchfor = String.Empty;

        this.loadData();

        ((dfButton)mainPanel.Find("CreateButton")).enabled = CUser.Instance.IsConnected;
        ((dfCheckbox)mainPanel.Find("SharedWithMe")).enabled = CUser.Instance.IsConnected;
        ((dfLabel)mainPanel.Find("SharedWithMeLabel")).enabled = CUser.Instance.IsConnected;

        CDataChannel channel = CChannel.Instance.CurrentChannel;

        ((dfButton)mainPanel.Find("AddButton")).enabled = false;
        // The Add button starts disabled. It is enabled only for a pro user on a real channel
        // whose hasRights reply has status 1.
        if ((channel.doi != "Public") && (channel.doi != "Private") && (CUser.Instance.isUserPro))
        {
            CChannel.Instance.hasRights(channel.doi, hasRightsDelegate);
        }

        this.OpenPanel();
    }

    public void hasRightsDelegate(Dictionary<string, object> j)
    {
        if (CError.Instance.IsError("hasRights") == false)
        {
            // The status may arrive in any numeric form, so it is converted before comparing with
            // 1.
            if (Convert.ToInt32(j["status"]) == 1)
            {
                ((dfButton)mainPanel.Find("AddButton")).enabled = true;
            }
        }
    }

    public void CloseGeoSoundListPanel()
    {
        // Rows stay visible while the panel closes and are cleared one second later by a named
        // Invoke.
        Invoke("doPanelCleanUp", 1f);

        this.ClosePanel(null);
    }

    void doPanelCleanUp()
    {
        clearScrollPanel(this.geoSoundScrollPanel);
    }

  
    /// <summary>
    /// Re-initialises the row's data component and labels from the updated sound, using the same
    /// author fallback as bindUserResources.
    /// </summary>
    private void UpdateGeoSoundControl(dfControl control, CDataGeoSound geoSound)
    {
        if (control != null)
        {
            control.GetComponent<CDataMonoGeoSound>().Init<CDataGeoSound, CDataMonoGeoSound>(geoSound);
            control.Find<dfLabel>("GeoLabel").Text = geoSound.title;
            control.Find<dfLabel>("GeoAuthor").Text = (geoSound.author.Length > 0) ? geoSound.author : geoSound.owner;

            control.Find<dfCheckbox>("FavoritesCheckbox").IsChecked = (String.IsNullOrEmpty(geoSound.favoriteDoi) == false) ? true : false;

        }
    }

 }

}
