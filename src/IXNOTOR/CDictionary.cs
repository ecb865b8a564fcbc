/*
 * Fetches localized dictionary entries (labels, errors and messages) for a language from the web
 * service and hands them back through a one-shot callback. Each Load method stores the caller's
 * callback under its action name, sends a request through the shared WebController and routes the
 * reply to LoadDictionaryDelegate. That delegate parses the JSON into CDataDictionary entries,
 * invokes the stored callback and removes it. Callbacks are keyed only by action name, so a second
 * call for the same action before its reply arrives replaces the first callback.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using IXNOTOR;

namespace IXNOTOR {
	public class CDataDictionary : CData {
		public string ident;
		public string context;
		public Language lang;
		public string str;
	}
	public class CDictionary:CWebInterface
	{
		// singleton pattern
		private static object _lock = new object();
		private string wlDoi = SettingsManager.GetValue(Settings.WL_DOI);
		
		private static volatile CDictionary _instance;
		private WebController webController;
		private Dictionary<string, DictionaryResultDelegate> callBacksResult;

		public static CDictionary Instance
		{
			get
			{
				if(_instance == null)
				{
					lock(_lock)
					{
						if(_instance == null)
						{
							// Init runs before the instance is published, so a thread that passes
							// the unlocked null check never receives an object whose controller
							// and callback table are still unset.
							CDictionary dictionary = new CDictionary();
							dictionary.Init();
							_instance = dictionary;
						}
					}
				}
				return _instance;
			}
		}
		
		private CDictionary() {}
		
		private void Init() {
			webController = WebController.Instance;
			callBacksResult = new Dictionary<string, DictionaryResultDelegate>();
		}

		/// <summary>
		/// Fills the given entry in place and returns that same object. A missing key or a value of
		/// another type throws. The language is parsed ignoring case, so "FR" yields Language.fr.
		/// </summary>
		public CDataDictionary PopulateDictionary(ref CDataDictionary dictEntry, Dictionary<string, object> j) {
			dictEntry.ident = (string)j["ident"];
			dictEntry.context = (string)j["context"];
			dictEntry.lang = (Language) System.Enum.Parse(typeof(Language), (string)j["lang"], true);
			dictEntry.str = (string)j["str"];
			return dictEntry;
		}

		public void LoadLabel(Language lang, DictionaryResultDelegate callBack) {
			callBacksResult["listDictionaryLabel"] = callBack;
			WebRequest webRequest = new WebRequest("listDictionaryLabel", this);
			webRequest.addParameter("control[lang]", lang.ToString());
			webRequest.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);
			webRequest.delegateFunction = LoadDictionaryDelegate;
			webController.dictionaryRequest(webRequest);
		}

		public void LoadError(Language lang, DictionaryResultDelegate callBack) {
			callBacksResult["listDictionaryError"] = callBack;
			WebRequest webRequest = new WebRequest("listDictionaryError", this);
			webRequest.addParameter("control[lang]", lang.ToString());
			webRequest.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);
			webRequest.delegateFunction = LoadDictionaryDelegate;
			webController.dictionaryRequest(webRequest);
		}

		public void LoadMessage(Language lang, DictionaryResultDelegate callBack) {
			callBacksResult["listDictionaryMessage"] = callBack;
			WebRequest webRequest = new WebRequest("listDictionaryMessage", this);
			webRequest.addParameter("control[lang]", lang.ToString());
			webRequest.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);
			webRequest.delegateFunction = LoadDictionaryDelegate;
			webController.dictionaryRequest(webRequest);
		}

		public void LoadDictionaryDelegate(WebRequest webRequest, string returnedString) {
			List<CDataDictionary> lstResults = new List<CDataDictionary>();
			Dictionary<string, object> j = MiniJSON.Json.Deserialize(returnedString) as Dictionary<string, object>;
			if (checkJsonErrorStatus (ref j)) {
				// A reply with nbItem 2 reads items[0] and items[1]. On an error status the error
				// is recorded and the list stays empty.
				int nbItem = Mathf.FloorToInt ((long)j ["nbItem"]);
				for (int i = 0; i < nbItem; i++) {
					CDataDictionary dictEntry = new CDataDictionary();
					lstResults.Add(PopulateDictionary (ref dictEntry, (Dictionary<string, object>)((List<object>)j ["items"]) [i]));
				}
			}
			else
				CError.Instance.PushJSonError(returnedString, webRequest.actionName);
			// The callback runs even after an error and then receives an empty list. It is removed
			// afterwards, so it fires at most once per request.
			if (callBacksResult.ContainsKey (webRequest.actionName)) {
				callBacksResult [webRequest.actionName] (lstResults);
				callBacksResult.Remove(webRequest.actionName);
			}
		}

	}
}
