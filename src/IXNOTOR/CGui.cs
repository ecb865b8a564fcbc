/*
 * Gives GUI scripts shared, lazily cached handles to the IxnoTor instance, the dfGUIManager on "UI
 * Root", the "UI Camera" and the CGuiError and CLocation components on IxnoTor. Each getter
 * searches the scene only while its cache is still null. The static caches are shared by every
 * CGui subclass.
 */
using System.Collections.Generic;
using EVENTS;
using UnityEngine;

namespace IXNOTOR
{
	public class CGui : MonoBehaviour
	{
		/// <summary>
		/// Sets the text of the dfLabel named objName found through mainObj; when no label matches,
		/// the call changes nothing.
		/// </summary>
		public static void SetdfLabelText(dfControl mainObj,string objName,string value) {
			dfLabel dfl = mainObj.Find<dfLabel>(objName);
			if (dfl != null)
				dfl.Text = value;
		}
		
		// minimise access property
		static IxnoTor _ixnoTor ;	
		protected static IxnoTor ixnoTor {
			get { 
				if (_ixnoTor == null)
					_ixnoTor = IxnoTor.Instance;
				return _ixnoTor;
			}
		}

		static dfGUIManager _dfGui ;	
		/// <summary>
		/// If no GameObject named "UI Root" exists, GameObject.Find returns null and the
		/// GetComponent call throws NullReferenceException.
		/// </summary>
		protected static dfGUIManager dfGui {
			get { 
				if (_dfGui == null)
					_dfGui = GameObject.Find("UI Root").GetComponent<dfGUIManager>();	
				return _dfGui;
			}
		}


		static Camera _UICamera;
		protected static Camera UICamera {
			get {
				if (_UICamera == null)
					_UICamera = GameObject.Find("UI Camera").GetComponent<Camera>();
				return _UICamera;

			}
		}


		CGuiError _guiError;
		/// <summary>
		/// Unlike the static handles, this cache belongs to each instance, and the setter lets a
		/// caller substitute a different CGuiError.
		/// </summary>
		protected CGuiError guiError {
			get {
				if (_guiError == null)
					_guiError = IxnoTor.Instance.GetComponent<CGuiError>();
				return _guiError;
			}
			set  {
				_guiError = value;
			}
		}


		static CLocation _loc;
		protected static CLocation  loc {
			get {
				if (_loc == null)
					_loc = IxnoTor.Instance.GetComponent<CLocation>();
				return _loc;
			}
		}

		// used for language translation
		protected int reloadTextRessource = 0;

		protected Dictionary<string,Language> currentLanguage = new Dictionary<string, Language>();
		protected Dictionary<string,Dictionary<string,LabelID>> ListDfButtons = new Dictionary<string, Dictionary<string,LabelID>>();
		protected Dictionary<string,Dictionary<string,LabelID>> ListDfLabels = new Dictionary<string, Dictionary<string,LabelID>>();
		protected Dictionary<string,Dictionary<string,LabelID>> ListDfRichLabels = new Dictionary<string, Dictionary<string,LabelID>>();
	
	}
}
