/*
 * Client singleton for the favorites web service. Create, delete and clear each store the caller's
 * callback under the action name, build a WebRequest with that name and send it via
 * WebController.favoritesRequest; genericActionDelegate then parses the JSON reply, reports a
 * failed status to CError and calls and removes the callback stored under that name. Listing
 * instead goes through CGeoSound.ListGeoSound with paging taken from the given CNavigControl.
 * Since callbacks are keyed by action name, a second call of the same action before the first
 * reply replaces the first callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MiniJSON;

namespace IXNOTOR
{
    public class CUserFavorites : CWebInterface
    {
        static volatile CUserFavorites _instance;

        WebController webController;
        Dictionary<String, UserFavoritesActionDelegate> callBacksAction;
        public CNavigControl navigControl;
        string wlDoi = SettingsManager.GetValue(Settings.WL_DOI);

        private CUserFavorites() { }
        static object _lock = new object();
        public static CUserFavorites Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                            _instance = new CUserFavorites();
                        // Init runs whenever the outer check found no instance, setting up the web
                        // controller, callback table and navigation control before first use.
                        _instance.Init();
                    }
                }

                return _instance;
            }
        }
        /// <summary>
        /// Init singleton
        /// </summary>
        private void Init()
        {
            webController = WebController.Instance;

            callBacksAction = new Dictionary<String, UserFavoritesActionDelegate>();

            navigControl = new CNavigControl();
        }

        public void genericActionDelegate(WebRequest webRequest, string returnedString)
        {
            // The as cast turns a reply that is not a JSON object into null.
            Dictionary<string, object> result = Json.Deserialize(returnedString) as Dictionary<string, object>;

            if (checkJsonErrorStatus(ref result))
            {
            }
            else
            {
                CError.Instance.PushJSonError(returnedString, webRequest.actionName);
            }

            // The callback runs whether or not the status check passed, so it must inspect result
            // itself; it is removed after one use, so a later reply for the same action finds
            // none.
            if (callBacksAction.ContainsKey(webRequest.actionName))
            {
                callBacksAction[webRequest.actionName](result);
                callBacksAction.Remove(webRequest.actionName);
            }
        }

        public void createUserFavorites(string geosounddoi, UserFavoritesActionDelegate callBack)
        {
            callBacksAction["createUserFavorites"] = callBack;
            WebRequest webRequest = new WebRequest("createUserFavorites", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);
            webRequest.delegateFunction = genericActionDelegate;
            webController.favoritesRequest(webRequest);
        }

        public void deleteUserFavorites(string favoritesdoi, string geosounddoi, UserFavoritesActionDelegate callBack)
        {
            // Unlike create and clear, this request sends no control[wlDoi] parameter.
            callBacksAction["deleteUserFavorites"] = callBack;
            WebRequest webRequest = new WebRequest("deleteUserFavorites", this);
            webRequest.addParameter("favoritesdoi", favoritesdoi);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.delegateFunction = genericActionDelegate;
            webController.favoritesRequest(webRequest);
        }

        public void clearUserFavorites(UserFavoritesActionDelegate callBack)
        {
            callBacksAction["clearUserFavorites"] = callBack;
            WebRequest webRequest = new WebRequest("clearUserFavorites", this);
            webRequest.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);
            webRequest.delegateFunction = genericActionDelegate;
            webController.favoritesRequest(webRequest);
        }

        /// <summary>
        /// No callback is stored here; callBack goes to ListGeoSound with the request. The
        /// navigControl parameter hides the field of the same name.
        /// </summary>
        public void listUserFavorites(GeoSoundResultDelegate callBack, CNavigControl navigControl)
        {
            WebRequest webRequest = new WebRequest("listUserFavorites", this);

            webRequest.addParameter("control[itemperpage]", navigControl.itemperpage);
            webRequest.addParameter("control[page]", navigControl.page);
            webRequest.addParameter("control[orderby]", navigControl.orderby);
            webRequest.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);

            CGeoSound.Instance.ListGeoSound(WebController.Services.favorites, webRequest, callBack);
        }
    }
}
