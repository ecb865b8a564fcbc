/*
 * Fetches the pictures linked to a geosound document identifier from the web service and hands
 * them back as a list of picture records. listGeoSoundPicture stores the caller's callback under
 * the action name and sends the request through the shared WebController. The reply goes to
 * ListGeoSoundPictureDelegate, which parses the JSON, builds each record with
 * PopulateGeoSoundPicture and then runs and removes the stored callback. The callback table and
 * the controller are set up in Init when the singleton is first created.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using IXNOTOR;
namespace IXNOTOR
{
	public class CGeoSoundPicture:CWebInterface
	{
		// Singleton CGeoSoundPicture instance.
		private static volatile CGeoSoundPicture _instance;
		private WebController webController;	
		private static object _lock = new System.Object();		
		private Dictionary<string,GeoSoundPictureResultDelegate> callBacksResult;
		private Dictionary<string,GeoSoundPictureActionDelegate> callBacksAction;
		private CGeoSoundPicture()
		{

		}
		public static CGeoSoundPicture Instance
		{
			get
			{
				if (_instance == null)
				{
					// Init runs inside the lock, so the callback tables exist before any caller
					// receives the instance.
					lock (_lock)
					{
						if (_instance == null)
						{
							_instance = new CGeoSoundPicture();
						}
						// Initialization
						_instance.Init();
					}
				}
				
				return _instance;
			}
		}
		
		private void Init()
		{
			webController = WebController.Instance;	
			callBacksResult = new Dictionary<string,GeoSoundPictureResultDelegate>();	
			callBacksAction = new Dictionary<string,GeoSoundPictureActionDelegate>();		
		}
		
		/// <summary>
		/// The dictionary indexer throws if any of the three keys is missing, and the casts throw
		/// if a value is not a string.
		/// </summary>
		public CDataGeoSoundPicture PopulateGeoSoundPicture(ref CDataGeoSoundPicture geoSoundPicture,Dictionary<string,object> j)
		{
			geoSoundPicture.doi = (string) j["picture_doi"];
			geoSoundPicture.localname = (string) j["picture_localname"];
			geoSoundPicture.geosound_doi = (string) j["geosound_doi"];
			return geoSoundPicture;
		}
		
		public void listGeoSoundPicture(string geosounddoi, GeoSoundPictureResultDelegate callBack)
		{		
			// There is one slot per action name, so a second call made before the first reply
			// arrives replaces the earlier callback.
			callBacksResult["listGeoSoundPicture"] = callBack;
			WebRequest webRequest = new WebRequest("listGeoSoundPicture",this);
			webRequest.addParameter("geosounddoi",geosounddoi);
			webRequest.delegateFunction = ListGeoSoundPictureDelegate;
			webController.carouselpictureRequest(webRequest);
		}

		public void ListGeoSoundPictureDelegate(WebRequest webRequest,string returnedString)
		{
			List<CDataGeoSoundPicture> listGeoSoundPicture= new List<CDataGeoSoundPicture>();

			var j = MiniJSON.Json.Deserialize(returnedString) as Dictionary<string,System.Object>;
			if (checkJsonErrorStatus(ref j)){
				// MiniJSON returns whole numbers as long. With nbItem of 2, the loop reads
				// pictures[0] and pictures[1].
				int nbItem = Mathf.FloorToInt((long) j["nbItem"]);
				
				for (int i=0; i < nbItem; i++)
				{
					CDataGeoSoundPicture geoSoundPicture = new CDataGeoSoundPicture();
					listGeoSoundPicture.Add(PopulateGeoSoundPicture(ref geoSoundPicture,(Dictionary<string,object>)((List<object>)j["pictures"])[i]));
				}	
			}
			else
			{
				CError.Instance.PushJSonError(returnedString,webRequest.actionName);
			}
			// On an error reply the error is pushed and the callback still runs, with an empty
			// list. Removing the callback afterwards makes it fire once per request.
			if (callBacksResult.ContainsKey(webRequest.actionName))
			{
				callBacksResult[webRequest.actionName](webRequest.actionName,listGeoSoundPicture);
				callBacksResult.Remove(webRequest.actionName);
			}

		}
	}
}
