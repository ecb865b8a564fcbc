/*
 * Lists the user's history of geosounds in a paged dialog. Opening resets paging to page 1 and
 * asks CUserHistory for a page. Each reply updates the paging state and fills the scroll panel
 * with one row per geosound, each row carrying a copy of its data in a CDataMonoGeoSound
 * component. Row actions read that component from the clicked control's parent to delete an entry,
 * toggle a favorite, open the detail panel or jump to the map. Clearing empties the list only once
 * the server reports no error.
 */
using System;
using System.Collections.Generic;
using IXNOTOR;
using EVENTS;
using UnityEngine;

namespace IXNOTOR
{
public class CGuiUserHistoryList : CGuiDialog
{
    /*
       ____ _____ _____ _____ ______ _____  _____ 
      / ____|  ___|_   _|_   _|  ____|  __ \/ ____|
     | |  __| |__   | |   | | | |__  | |__) | (___  
     | | |_ |  __|  | |   | | |  __| |  _  / \___ \ 
     | |__| | |___ _| |_ _| |_| |____| | \ \ ____) |
      \_____|_____|_____|_____|______|_|  \_\_____/ 

    */

    public dfControl HistoryListElementPrefab;
    public int MaxHistory = 20;

    private dfPanel mainPanel;
    private dfScrollPanel historyScrollPanel;
    private CUserHistory userHistory;
	
    private void InitLocalization()
    {
        currentLanguage[goPanel.name] = Language.fr;
        ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
        ListDfButtons[goPanel.name]["CloseButton"] = LabelID.CLOSE;
        ListDfButtons[goPanel.name]["ClearButton"] = LabelID.CLEAR;

        ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
        ListDfLabels[goPanel.name]["Title"] = LabelID.HISTORY;
    }

    /// <summary>
    /// Looks up the panel's controls once and fills the base class's navigation fields. Every
    /// handler uses these, so Init must run before events arrive.
    /// </summary>
    public override void Init()
    {
        InitLocalization();

        userHistory = CUserHistory.Instance;
        mainPanel = goPanel.GetComponent<dfPanel>();
        historyScrollPanel = mainPanel.Find<dfScrollPanel>("HistoryScrollPanel");

        navigPanel = mainPanel.Find<dfPanel>("Navig");
        nextPage = navigPanel.Find<dfSprite>("NextPage");
        previousPage = navigPanel.Find<dfSprite>("PreviousPage");

        navigControl = new CNavigControl();
    }

    /// <summary>
    /// Events for other targets are ignored. The plain favorites toggle and delete events do
    /// nothing here; only ToggleHistoryFavorites acts.
    /// </summary>
    public override void DispatchEvent(GameEvent e)
    {

        if (e.target == GetType().Name)
        {

            switch (e.gameEvent)
            {
                case GameEventType.OpenGeoSoundPanel:
                    OpenGeoSoundPanel(e.control);
                    break;
                case GameEventType.ToggleFavorites:
                    break;
                case GameEventType.DeleteFavorites:
                    break;
                case GameEventType.ToggleHistoryFavorites:
                    ToggleHistoryFavorites(e.control);
                    break;
                default:
                    break;
            }

            switch (e.gameEvent)
            {
                case GameEventType.Open:
                    OpenUserHistoryListPanel();
                    break;
                case GameEventType.Close:
                    CloseUserHistoryListPanel();
                    break;
                case GameEventType.NextPage:
                    NextPage();
                    break;
                case GameEventType.PreviousPage:
                    PreviousPage();
                    break;

                case GameEventType.DeleteHistory:
                    DeleteHistory(e.control);
                    break;
                case GameEventType.ClearHistory:
                    ClearHistory();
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
    /// Pages count from 1. With nbpage 3, pages 1 and 2 move forward and reload, while page 3 only
    /// disables the next sprite. The list is cleared before the request, so the reply fills an
    /// empty panel.
    /// </summary>
    public void NextPage()
    {
        if (navigControl.page < navigControl.nbpage)
        {
            navigControl.page++;

            clearScrollPanel(historyScrollPanel);
            userHistory.listUserHistory(new GeoSoundResultDelegate(bindUserHistory), navigControl);
        }
        else
        {
            nextPage.enabled = false;
        }
    }

    public void PreviousPage()
    {
        // Page 1 is the first page, so previous stops there.
        if (navigControl.page > 1)
        {
            navigControl.page--;
            clearScrollPanel(historyScrollPanel);
            userHistory.listUserHistory(new GeoSoundResultDelegate(bindUserHistory), navigControl);
        }
        else
        {
            previousPage.enabled = false;
        }

    }


    /// <summary>
    /// A null scroll panel binds nothing. Rows are added in list order with ZOrder 0, 1, 2 and so
    /// on, and stretched to the panel width minus its horizontal padding. The scroll position is
    /// reset once all rows are in.
    /// </summary>
    private void bindUserResources(ref List<CDataGeoSound> geoSounds, ref dfScrollPanel scrollPanel, dfControl prefab, bool editmode, bool ownermode)
    {

        if (scrollPanel != null)
        {
            int i = 0;

            foreach (var geoSound in geoSounds)
            {
                dfPanel row = UnityEngine.Object.Instantiate(prefab) as dfPanel;
                row.gameObject.AddComponent<CDataMonoGeoSound>().Init<CDataGeoSound, CDataMonoGeoSound>(geoSound);

                scrollPanel.AddControl(row);
                row.ZOrder = i++;
                row.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;

            

                // A non-empty history date prefixes the title as "date - title"; an empty date
                // leaves only the title.
                var detailGeoLabel = (geoSound.history_creationdate != string.Empty) ? geoSound.history_creationdate + " - " : string.Empty;

                row.Find<dfLabel>("GeoLabel").Text = detailGeoLabel + geoSound.title;
                // An empty author falls back to the owner.
                row.Find<dfLabel>("GeoAuthor").Text = geoSound.author.Length > 0 ? geoSound.author : geoSound.owner;


                var deleteGeosound = row.Find<dfButton>("DeleteGeoSound");
                // Rows without a delete button skip this step. Otherwise the button is enabled
                // only when CUserRights counts the user as the owner.
                if (deleteGeosound != null)
                {
                    if (!CUserRights.IsOwner(geoSound))
                    {
                        deleteGeosound.Disable();
                    }
                    else
                    {
                        deleteGeosound.Enable();
                    }
                }

                dfCheckbox favoriteCheckbox = row.Find<dfCheckbox>("FavoritesCheckbox");
                if (favoriteCheckbox != null)
                {
                    // ignoreEvents is on only while IsChecked is set from favoriteDoi, then turned
                    // back off, so that filling the row from data is kept apart from user clicks.
                    favoriteCheckbox.GetComponent<CButton>().ignoreEvents = true;
                    favoriteCheckbox.IsChecked = !string.IsNullOrEmpty(geoSound.favoriteDoi);
                    favoriteCheckbox.GetComponent<CButton>().ignoreEvents = false;
                }

            }

            scrollPanel.Reset();
        }

    }


    /// <summary>
    /// Stops after showing an error. Otherwise the reply's item count, page count and current page
    /// are copied into navigControl and into the base NbPage and CurrentPage before the navigation
    /// is redrawn, and then the rows are bound.
    /// </summary>
    private void bindUserHistory(string action, List<CDataGeoSound> geoSounds, CNavigControlInfo controlInfo)
    {
        if (guiError.CheckAndDisplayError(action))
            return;

        navigControl.nbitem = controlInfo.nbitem;
        navigControl.nbpage = NbPage = controlInfo.nbpage;
        navigControl.currentpage = CurrentPage = controlInfo.currentpage;
        UpdateNavigControl();

        bindUserResources(ref geoSounds, ref historyScrollPanel, HistoryListElementPrefab, true, true);
    }

    /// <summary>
    /// The map jump goes through the CLocation on the IxnoTor object. The list then closes, and
    /// setMarkerDirty is invoked by name about one second later, so it must keep that exact name.
    /// </summary>
    private void FindLocationOnTheMap(dfControl control)
    {
        CDataMonoGeoSound geosound = control.Parent.GetComponent<CDataMonoGeoSound>();
        GameObject.Find("IxnoTor").GetComponent<CLocation>().JumpToPosition(geosound.longitude, geosound.latitude);
        CloseUserHistoryListPanel();
        Invoke("setMarkerDirty", 1f);
    }

    public void setMarkerDirty()
    {
        IxnoTor.Instance.GetComponent<CGuiGeoSound>().MarkerDirty = true;
    }

    /// <summary>
    /// The checkbox already shows its new state when this runs. Unchecked deletes the favorite by
    /// its favoriteDoi, and checked creates one for the geosound. Controls whose parent lacks the
    /// geosound component are ignored.
    /// </summary>
    private void ToggleHistoryFavorites(dfControl control)
    {
        CDataMonoGeoSound geosound = control.Parent.GetComponent<CDataMonoGeoSound>();
        if (geosound != null)
        {
            dfCheckbox checkbox = (dfCheckbox)control;
            if (!checkbox.IsChecked)
            {
                CUserFavorites.Instance.deleteUserFavorites(geosound.favoriteDoi, geosound.doi, new UserFavoritesActionDelegate(ToggleHistoryFavoritesDelegate));
            }
            else
            {
                CUserFavorites.Instance.createUserFavorites(geosound.doi, new UserFavoritesActionDelegate(ToggleHistoryFavoritesDelegate));
            }
        }
    }

    /// <summary>
    /// Both actions share this callback, so both error states are checked and shown.
    /// </summary>
    private void ToggleHistoryFavoritesDelegate(Dictionary<string, object> json)
    {
        guiError.CheckAndDisplayError("createUserFavorites");
        guiError.CheckAndDisplayError("deleteUserFavorites");
    }
	
    /// <summary>
    /// The row is removed from the list right away, without waiting for the server's reply; the
    /// reply only shows an error if there is one.
    /// </summary>
    private void DeleteHistory(dfControl control)
    {
        CDataMonoGeoSound geosound = control.Parent.GetComponent<CDataMonoGeoSound>();
        if (geosound != null)
        {
            userHistory.deleteUserHistory(geosound.historyDoi, geosound.doi, new UserHistoryActionDelegate(DeleteHistoryDelegate));
            historyScrollPanel.RemoveControl(control.Parent);
        }
    }

    private void DeleteHistoryDelegate(Dictionary<string, object> json)
    {
        if (!guiError.CheckAndDisplayError("deleteUserHistory"))
        {
            
        }
    }

    private void ClearHistory()
    {
        userHistory.clearUserHistory(new UserHistoryActionDelegate(ClearHistoryDelegate));
    }

    /// <summary>
    /// The rows and paging are reset only after the server reports no error; on failure the rows
    /// stay.
    /// </summary>
    private void ClearHistoryDelegate(Dictionary<string, object> json)
    {
        if (!guiError.CheckAndDisplayError("clearUserHistory"))
        {
            clearScrollPanel(historyScrollPanel);
		    ResetNavigControl();
        }
    }

    /// <summary>
    /// Opens the detail panel through CGuiGeoSound. When that panel hands back the loaded geosound,
    /// the matching row is refreshed.
    /// </summary>
    private void OpenGeoSoundPanel(dfControl control)
    {
        IxnoTor.Instance.GetComponent<CGuiGeoSound>().OpenGeoSoundPanel(control, new GeoSoundPanelDelegate(OpenGeoSoundPanelDelegate));
    }

    void OpenGeoSoundPanelDelegate(CDataGeoSound geoSound)
    {
        dfControl focusElement = SearchHistoryControl(historyScrollPanel, geoSound.doi);
        UpdateHistoryControl(focusElement, geoSound);
    }

    /// <summary>
    /// Paging restarts at page 1 with 20 items and no ordering. The navigation panel stays disabled
    /// until the reply's UpdateNavigControl runs, and the panel opens without waiting for that
    /// reply.
    /// </summary>
    public void OpenUserHistoryListPanel()
    {
        clearScrollPanel(historyScrollPanel);
        navigControl.itemperpage = 20;
        navigControl.page = 1;
        navigControl.orderby = string.Empty;
		navigPanel.enabled = false;
        userHistory.listUserHistory(new GeoSoundResultDelegate(bindUserHistory), navigControl);
        OpenPanel();
    }

    public void CloseUserHistoryListPanel()
    {
        ClosePanel(null);
    }

    /// <summary>
    /// A linear search that returns the first row whose geosound doi matches, or null when none
    /// does.
    /// </summary>
    private dfControl SearchHistoryControl(dfScrollPanel scrollPanel, string doi)
    {
        for (int i = 0; i < scrollPanel.Controls.Count; i++)
        {
            CDataMonoGeoSound geosound = historyScrollPanel.Controls[i].GetComponent<CDataMonoGeoSound>();
            if (geosound.doi == doi)
            {
                return historyScrollPanel.Controls[i];
            }
        }

        return null;
    }

    /// <summary>
    /// A null control, such as when no row matches, is skipped. Otherwise the row's data copy and
    /// label are rebuilt with the same date prefix that binding uses.
    /// </summary>
    private void UpdateHistoryControl(dfControl control, CDataGeoSound geoSound)
    {
        if (control != null)
        {
            control.GetComponent<CDataMonoGeoSound>().Init<CDataGeoSound, CDataMonoGeoSound>(geoSound);
            var detailGeoLabel = (geoSound.history_creationdate != string.Empty) ? geoSound.history_creationdate + " - " : string.Empty;
            control.Find<dfLabel>("GeoLabel").Text = detailGeoLabel + geoSound.title;
        }
    }
}

}
