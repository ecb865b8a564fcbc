/*
 * Fetches application records from a web service and hands them to callers through delegates. A
 * lazily created singleton stores the caller's delegate under an action name, builds a WebRequest
 * carrying the current language, and sends it through WebController. When the reply arrives,
 * listApplicationDelegate parses the JSON, turns each entry into a CDataApplication via
 * PopulateApplication, then invokes and removes the delegate stored under that name. The static
 * CurrentApplication drives the is* flags.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using IXNOTOR;
using MiniJSON;

namespace IXNOTOR
{
	/// <summary>
	/// Receives the action name that produced the reply and the parsed applications; the list is
	/// empty when the reply failed the status check.
	/// </summary>
	public delegate void ApplicationResultDelegate (string resultType,List<CDataApplication> applicationEventsList);
	public delegate void ApplicationActionDelegate (Dictionary<string, object> returnedJsonData);


  	public class CApplication : CWebInterface
	{
		/// <summary>
		/// These fallbacks match what the is* properties return while CurrentApplication is null.
		/// </summary>
		private const bool default_autoopenleftmenu = true;
		private const bool default_displaypad = true;
		private const bool default_autoopenchannelpanel = false;
		private const bool default_stopsound = false;
		private static volatile CApplication _instance;
		private WebController webController;
		/// <summary>
		/// Pending callbacks are keyed by action name, so only one request per action can wait at a
		/// time: a second call made before the reply replaces the first delegate.
		/// </summary>
		private Dictionary<string,ApplicationResultDelegate> callBacksResult;
		private Dictionary<string,ApplicationActionDelegate> callBacksAction;
		private string wlDoi = SettingsManager.GetValue(Settings.WL_DOI);

		private static CDataApplication currentApplication = null;
		public static CDataApplication CurrentApplication { get { return currentApplication; } set { currentApplication = value; } }
		
		/// <summary>
		/// With no application selected, left menu and pad default to on, while the last two
		/// properties, channel panel and stop sound, default to off.
		/// </summary>
		public static bool isAutoOpenLeftMenu { get { return currentApplication == null || currentApplication.autoopenleftmenu; } }
		public static bool isDisplayPad { get { return currentApplication == null || currentApplication.displaypad; } }
		public static bool isAutoOpenChannelPanel { get { return currentApplication != null && currentApplication.autoopenchannelpanel; } }
		public static bool isStopSound { get { return currentApplication != null && currentApplication.stopsound; } }
		#region Singleton
		private CApplication()
		{
		}
		private static object _lock = new object();
		public static CApplication Instance 
		{
			get { 
				// Double-checked locking: the volatile field is read once without the lock, and
				// Init runs before the instance is published, so no thread sees null dictionaries.
				if(_instance == null) {
					lock(_lock) {
						if(_instance == null) {
							CApplication application = new CApplication();
							application.Init();
							_instance = application;
						}
					}
				}
				return _instance; 
			}
		}
		#endregion

		private void Init ()
		{
			
			webController = WebController.Instance;
			callBacksResult = new Dictionary<string,ApplicationResultDelegate>();
			callBacksAction = new Dictionary<string,ApplicationActionDelegate>();
			
		}

		/// <summary>
		/// Required keys are cast directly, so a missing key or a non-string value throws;
		/// categoryId goes through Convert because MiniJSON parses integers as long.
		/// </summary>
		private CDataApplication PopulateApplication(ref CDataApplication application, Dictionary<string,object> j){
			application.doi = (string)j["application_doi"];
			application.wlDoi = (string)j["application_wlDoi"];
			application.title = (string)j["application_title"];
			application.author = (string)j["application_author"];
			application.subtitle = (string)j["application_subtitle"];
			application.location = (string)j["application_location"];
			application.description = (string)j["application_abstract"];
			application.category = (string)j["application_category"];
			application.codecategory = (string)j["application_codecategory"];
			application.categoryId = Convert.ToUInt32(j["application_categoryId"]);

			// Les fichiers
			application.icon = getJsonPathFile ( ref j, "application_icon" );
			application.iconbackground = getJsonPathFile ( ref j, "application_iconbackground" );
			application.iconmenu = getJsonPathFile ( ref j, "application_iconmenu" );

			// Optionel
			application.displaypad = getJsonBool(ref j,"application_displaypad", default_displaypad );
			// Falls back to a literal true, the same value as the CDataApplication initializer.
			application.displaygeosoundlist = getJsonBool(ref j,"application_displaygeosoundlist", true );
			application.stopsound = getJsonBool(ref j,"application_stopsound", default_stopsound );

			application.autoopenchannelpanel = getJsonBool(ref j,"application_autoopenchannelpanel", default_autoopenchannelpanel );
			application.autoopenleftmenu = getJsonBool(ref j,"application_autoopenleftmenu", default_autoopenleftmenu );

			return application;
		}

		public void genericActionDelegate ( WebRequest webRequest, string returnedString )
		{
			Dictionary<string, object> j = MiniJSON.Json.Deserialize(returnedString) as Dictionary<string, object>;
			Debug.Log (returnedString);
			// An error reply is reported, yet the callback below still receives the parsed
			// dictionary.
			if ( checkJsonErrorStatus(ref j) ) {
			}
			else
			{
				CError.Instance.PushJSonError(returnedString,webRequest.actionName);
			}
			// on revoie le call back
			if ( callBacksAction.ContainsKey(webRequest.actionName) ){
				callBacksAction[webRequest.actionName](j);
				callBacksAction.Remove(webRequest.actionName);
			}
		}
		public void getApplication(string applicationdoi, ApplicationResultDelegate callBack)
		{
			// getApplication reuses the list parser, so the requested application arrives inside a
			// list.
			callBacksResult["getApplication"] = callBack;
			
			WebRequest w = new WebRequest("getApplication",this);
			w.addParameter("control[lang]",IxnoTor.Instance.currentLanguage.ToString());
			w.addParameter("application_doi", applicationdoi);
			
			w.delegateFunction = listApplicationDelegate;
			webController.applicationRequest(w);
		}
		public void listApplication(ApplicationResultDelegate callBack)
		{
			callBacksResult["listApplication"] = callBack;
			
			WebRequest w = new WebRequest("listApplication",this);
			w.addParameter("control[lang]",IxnoTor.Instance.currentLanguage.ToString());
			w.delegateFunction = listApplicationDelegate;
			webController.applicationRequest(w);
		}
		public void listApplicationDelegate(WebRequest webRequest,string returnedString){
			List<CDataApplication> lstApplication = new List<CDataApplication>();
			
			Dictionary<string,object> j = MiniJSON.Json.Deserialize(returnedString) as Dictionary<string,object>;
			if ( checkJsonErrorStatus(ref j) ){
				// nbItem decides how many entries of applications are read: with nbItem 2, indexes
				// 0 and 1 are parsed, and an array shorter than nbItem throws.
				int nbItem = Mathf.FloorToInt((long)j["nbItem"]);
				for ( int i = 0 ; i < nbItem ; i++ ){
					CDataApplication dataApplication = new CDataApplication();
					lstApplication.Add (PopulateApplication(ref dataApplication, (Dictionary<string,object>)((List<object>)j["applications"])[i]));
				}
			}
			else
			{
				CError.Instance.PushJSonError(returnedString,webRequest.actionName);
			}
			
			// on revoie le call back
			if ( callBacksResult.ContainsKey(webRequest.actionName) ){
				callBacksResult[webRequest.actionName](webRequest.actionName,lstApplication);
				callBacksResult.Remove(webRequest.actionName);
			}
			else
			{
				Debug.Log(webRequest.actionName + " - Not found");
			}
		}
	}
}
