/*
 * Shows the user's favourites in a scroll panel, twenty per page. DispatchEvent handles only
 * events addressed to this class by name. Open resets paging to page 1 and requests that page from
 * CUserFavorites, NextPage and PreviousPage step within the page count last reported, and
 * DeleteFavorites drops a row. Each listing clears the panel first; bindUserFavorites, the
 * request's callback, then copies the reply's paging into navigControl and builds one row per
 * geosound from FavoritesListElementPrefab. Init must run before any event, since it finds the
 * panels and creates navigControl.
 */
using System.Collections.Generic;
using EVENTS;
using UnityEngine;

namespace IXNOTOR
{
/// <summary>
/// Paged list of the user's favourites, where entries can be opened or removed.
/// </summary>
public class CGuiUserFavoritesList : CGuiDialog
{
    /// <summary>
    /// Each copy of this template is cast to dfPanel and must hold labels named GeoLabel and
    /// GeoAuthor, because bindUserFavorites looks them up by name.
    /// </summary>
    public dfControl FavoritesListElementPrefab;

    private dfScrollPanel favoritesScrollPanel;

    public override void Init()
    {
        // Maps the child controls named CloseButton and Title to their LabelID entries, keyed by
        // this panel's name, with French as the starting language.
        currentLanguage[goPanel.name] = Language.fr;
        ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
        ListDfButtons[goPanel.name]["CloseButton"] = LabelID.CLOSE;
        ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
        ListDfLabels[goPanel.name]["Title"] = LabelID.FAVORITES;

        dfPanel mainPanel = goPanel.GetComponent<dfPanel>();
        favoritesScrollPanel = mainPanel.Find<dfScrollPanel>("FavoritesScrollPanel");
        navigPanel = mainPanel.Find<dfPanel>("Navig");
        nextPage = navigPanel.Find<dfSprite>("NextPage");
        previousPage = navigPanel.Find<dfSprite>("PreviousPage");
        navigControl = new CNavigControl();
    }

    public override void DispatchEvent(GameEvent e)
    {
        // Events meant for other dialogs are ignored: target must equal this class's short type
        // name.
        if (e.target != GetType().Name)
            return;

        switch (e.gameEvent)
        {
            case GameEventType.Open:
                // Every Open starts over at page 1 with 20 items per page and no ordering,
                // whatever page was shown before.
                navigControl.itemperpage = 20;
                navigControl.page = 1;
                navigControl.orderby = string.Empty;
                // Rows are added by the bindUserFavorites callback, not by this call.
                ListFavorites();
                OpenPanel();
                break;
            case GameEventType.Close:
                ClosePanel(null);
                break;
            case GameEventType.NextPage:
                // nbpage is the page count copied from the last reply in bindUserFavorites, so
                // paging stays within what that reply reported.
                if (navigControl.page < navigControl.nbpage)
                {
                    navigControl.page++;
                    ListFavorites();
                }
                break;
            case GameEventType.PreviousPage:
                if (navigControl.page > 1)
                {
                    navigControl.page--;
                    ListFavorites();
                }
                break;
            case GameEventType.OpenGeoSoundPanel:
                IxnoTor.Instance.GetComponent<CGuiGeoSound>().OpenGeoSoundPanel(e.control, null);
                break;
            case GameEventType.DeleteFavorites:
                // The clicked control sits inside a row that carries the CDataMonoGeoSound added
                // in bindUserFavorites; a parent without one deletes nothing.
                CDataMonoGeoSound geosound = e.control.Parent.GetComponent<CDataMonoGeoSound>();
                if (geosound != null)
                {
                    // The row is removed at once, without reloading the page, so the paging counts
                    // stay as last reported until the next listing.
                    CUserFavorites.Instance.deleteUserFavorites(geosound.favoriteDoi, geosound.doi, DeleteFavoritesDelegate);
                    favoritesScrollPanel.RemoveControl(e.control.Parent);
                }
                break;
        }
    }

    private void ListFavorites()
    {
        clearScrollPanel(favoritesScrollPanel);
        CUserFavorites.Instance.listUserFavorites(bindUserFavorites, navigControl);
    }

    private void bindUserFavorites(string action, List<CDataGeoSound> geoSounds, CNavigControlInfo controlInfo)
    {
        // On an error for this action nothing is bound, and the panel stays as ListFavorites
        // cleared it.
        if (guiError.CheckAndDisplayError(action))
            return;

        navigControl.nbitem = controlInfo.nbitem;
        navigControl.nbpage = NbPage = controlInfo.nbpage;
        navigControl.currentpage = CurrentPage = controlInfo.currentpage;
        UpdateNavigControl();

        int i = 0;
        foreach (var geoSound in geoSounds)
        {
            dfPanel row = UnityEngine.Object.Instantiate(FavoritesListElementPrefab) as dfPanel;
            row.gameObject.AddComponent<CDataMonoGeoSound>().Init<CDataGeoSound, CDataMonoGeoSound>(geoSound);
            favoritesScrollPanel.AddControl(row);
            row.ZOrder = i++;
            // Each row spans the scroll panel's inner width, its width less the horizontal
            // padding.
            row.Width = favoritesScrollPanel.Width - favoritesScrollPanel.ScrollPadding.horizontal;
            row.Find<dfLabel>("GeoLabel").Text = geoSound.title;
            row.Find<dfLabel>("GeoAuthor").Text = geoSound.author.Length > 0 ? geoSound.author : geoSound.owner;
        }
        favoritesScrollPanel.Reset();
    }

    /// <summary>
    /// Only shows any error recorded for deleteUserFavorites; the json reply is not read.
    /// </summary>
    private void DeleteFavoritesDelegate(Dictionary<string, object> json)
    {
        guiError.CheckAndDisplayError("deleteUserFavorites");
    }
}

}
