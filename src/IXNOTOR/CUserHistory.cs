/*
 * Sends the user's history requests to the web service and routes the replies back to callers. The
 * create, delete and clear requests each store the caller's callback under their action name and
 * share one reply handler. That handler records any JSON error, then calls and removes the
 * callback. Listing goes through CGeoSound's list call on the history service instead and never
 * touches the callback table.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IXNOTOR
{
public class CUserHistory : CWebInterface
{
    private WebController webController;
    private volatile static CUserHistory _instance;
    private static object _lock = new object();
    /// <summary>
    /// One slot per action name. A second request of the same action before the first reply
    /// replaces the earlier callback, and the viewed and played requests share the
    /// createUserHistory slot.
    /// </summary>
    private Dictionary<string, UserHistoryActionDelegate> callBacksAction;
    private string wlDoi = SettingsManager.GetValue(Settings.WL_DOI);
	
    /// <summary>
    /// Created lazily behind a double-checked lock, so only the first access constructs the object.
    /// </summary>
    public static CUserHistory Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new CUserHistory();
                    }
                    _instance.Init();
                }
            }
            return _instance;
        }

    }

	private CUserHistory ()
	{
	}

    private void Init()
    {
        webController = WebController.Instance;
        callBacksAction = new Dictionary<string, UserHistoryActionDelegate>();
    }
	
    /// <summary>
    /// A reply with a failing JSON status is pushed to CError under the action name, and the
    /// callback is still called afterwards. Callers therefore check that error state themselves, as
    /// the history list does with CheckAndDisplayError. The callback is removed after one call.
    /// </summary>
    public void genericActionDelegate(WebRequest webRequest, string returnedString)
    {
        Dictionary<string, object> j = MiniJSON.Json.Deserialize(returnedString) as Dictionary<string, object>;
        if (checkJsonErrorStatus(ref j))
        {
        }
        else
        {
            CError.Instance.PushJSonError(returnedString, webRequest.actionName);
        }
        if (callBacksAction.ContainsKey(webRequest.actionName))
        {
            callBacksAction[webRequest.actionName](j);
            callBacksAction.Remove(webRequest.actionName);
        }
    }

    /// <summary>
    /// Marks the geosound as viewed for the current application. createUserHistoryPlayed differs
    /// only in sending played instead.
    /// </summary>
    public void createUserHistoryViewed(string geosounddoi, UserHistoryActionDelegate callBack)
    {
        callBacksAction["createUserHistory"] = callBack;
        WebRequest request = new WebRequest("createUserHistory", this);
        request.addParameter("geosounddoi", geosounddoi);
        request.addParameter("control[viewed]", 1);
        request.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);
        request.delegateFunction = genericActionDelegate;
        webController.historyRequest(request);
    }

    public void createUserHistoryPlayed(string geosounddoi, UserHistoryActionDelegate callBack)
    {
        callBacksAction["createUserHistory"] = callBack;
        WebRequest request = new WebRequest("createUserHistory", this);
        request.addParameter("geosounddoi", geosounddoi);
        request.addParameter("control[played]", 1);
        request.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);
        request.delegateFunction = genericActionDelegate;
        webController.historyRequest(request);
    }

    public void deleteUserHistory(string historydoi, string geosounddoi, UserHistoryActionDelegate callBack)
    {
        callBacksAction["deleteUserHistory"] = callBack;
        WebRequest request = new WebRequest("deleteUserHistory", this);
        request.addParameter("historydoi", historydoi);
        request.addParameter("geosounddoi", geosounddoi);
        request.delegateFunction = genericActionDelegate;
        webController.historyRequest(request);
    }

    public void clearUserHistory(UserHistoryActionDelegate callBack)
    {
        callBacksAction["clearUserHistory"] = callBack;
        WebRequest request = new WebRequest("clearUserHistory", this);
        request.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);
        request.delegateFunction = genericActionDelegate;
        webController.historyRequest(request);
    }

    /// <summary>
    /// Paging values come straight from the caller's navigControl. The reply reaches the callback
    /// through CGeoSound, not through genericActionDelegate.
    /// </summary>
    public void listUserHistory(GeoSoundResultDelegate callBack, CNavigControl navigControl)
    {
        WebRequest request = new WebRequest("listUserHistory", this);
        request.addParameter("control[itemperpage]", navigControl.itemperpage);
        request.addParameter("control[page]", navigControl.page);
        request.addParameter("control[orderby]", navigControl.orderby);
        request.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);

        CGeoSound.Instance.ListGeoSound(WebController.Services.history, request, callBack);
    }
}

}
