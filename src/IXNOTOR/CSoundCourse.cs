/*
 * Singleton client for the sound course web service. Each public method builds a WebRequest named
 * after its action, stores the caller's callback in a dictionary under that action name, and sends
 * the request through WebController. When the reply arrives, a handler parses the JSON and reports
 * errors to CError. It then invokes the stored callback once and removes it from the dictionary.
 * Action requests hand back the raw JSON dictionary, while list requests hand back parsed course
 * objects and paging info. Geosound listings are delegated to CGeoSound, which takes the caller's
 * callback directly.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace IXNOTOR
{
	public class CSoundCourse
	{
		private static volatile CSoundCourse _instance;
		private WebController webController;
		/// <summary>
		/// Keyed by action name, so a second request for the same action before the reply arrives
		/// replaces the first callback; only the newer callback will be invoked.
		/// </summary>
		private Dictionary<string, SoundCourseResultDelegate> callBacksResult;
		private Dictionary<string, SoundCourseActionDelegate> callBacksAction;

		private CSoundCourse() {}

		private static object _lock = new object();
		
		public static CSoundCourse Instance
		{
			get
			{
				// Double-checked creation under a lock. Init creates new, empty callback
				// dictionaries, and it runs only on the path where the outer check found no
				// instance.
				if (_instance == null)
				{
					lock (_lock)
						{
							if (_instance == null)
							{
								_instance = new CSoundCourse();
							}
							_instance.Init();
						}
				}
				return _instance;
			}
		}

		private void Init()
		{
			webController = WebController.Instance;
			callBacksResult = new Dictionary<string, SoundCourseResultDelegate>();
			callBacksAction = new Dictionary<string, SoundCourseActionDelegate>();
		}

		/// <summary>
		/// Fills the given course from one JSON record and returns it. A missing key throws
		/// KeyNotFoundException.
		/// </summary>
		private CDataSoundCourse PopulateSoundCourse(ref CDataSoundCourse soundCourse, Dictionary<string, object> j)
		{
			soundCourse.doi = (string)j["soundcourse_doi"];
			soundCourse.creationdate = (string)j["soundcourse_creationdate"];
			soundCourse.title = (string)j["soundcourse_title"];
			soundCourse.description = (string)j["soundcourse_description"];
			// The picture fields are read with ToString rather than a cast. Escaped JSON slashes
			// written as backslash-slash are turned into plain slashes, so a path of the form a\/b
			// becomes a/b.
			soundCourse.picture = j["soundcourse_picture"].ToString().Replace("\\/","/");
			soundCourse.thumbpicture = j["soundcourse_thumbpicture"].ToString().Replace("\\/", "/");
			soundCourse.path = (string)j["path"];
			soundCourse.userdoi = (string)j["userdoi"];
			soundCourse.firstname = (string)j["firstname"];
			soundCourse.lastname = (string)j["lastname"];
			soundCourse.email = (string)j["email"];
			return soundCourse;
		}

		/// <summary>
		/// The JSON error status is checked before the callback runs. On failure the raw reply is
		/// pushed to CError under the action name, and the callback still receives the parsed
		/// dictionary.
		/// </summary>
		public void genericActionDelegate(WebRequest webRequest, string returnedString)
		{
			Dictionary<string, object> j = Json.Deserialize(returnedString) as Dictionary<string, object>;

			if (CWebInterface.checkJsonErrorStatus(ref j))
			{
			}
			else
			{
				CError.Instance.PushJSonError(returnedString, webRequest.actionName);
			}

			if (callBacksAction.ContainsKey(webRequest.actionName))
			{
				callBacksAction[webRequest.actionName](webRequest.actionName, j);
				callBacksAction.Remove(webRequest.actionName);
			}
		}

		// Public Functions
		// User's soundcourse

		public CDataSoundCourse CreateDefaultSoundCourseData()
		{
			CDataSoundCourse soundCourseData = new CDataSoundCourse();
			// The title carries the UTC creation time in year-month-day hour:minute:second form,
			// so new courses get different default titles. Nothing is sent to the server here.
			soundCourseData.title = "Nouveau parcours - " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
			soundCourseData.description = "Nouveau parcours";
			soundCourseData.creationdate = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
			CDataUser currentUser = CUser.Instance.CurrentUser;
			soundCourseData.userdoi = currentUser.userdoi;
			soundCourseData.firstname = currentUser.firstname;
			soundCourseData.lastname = currentUser.lastname;
			soundCourseData.email = currentUser.email;
			return soundCourseData;
		}

		public void createSoundCourse(CDataSoundCourse soundCourse, SoundCourseActionDelegate callBack)
		{
			// Only the title and description are sent; the server supplies the doi.
			callBacksAction["createSoundCourse"] = callBack;
			WebRequest request = new WebRequest("createSoundCourse", this);
			request.addParameter("data[soundcourse_title]", soundCourse.title);
			request.addParameter("data[soundcourse_description]", soundCourse.description);

			request.delegateFunction = genericActionDelegate;
			webController.soundcourseRequest(request);
			return;
		}

		public void updateSoundCourse(string soundcoursedoi, CDataSoundCourse soundCourse, SoundCourseActionDelegate callBack)
		{
			callBacksAction["updateSoundCourse"] = callBack;
			WebRequest request = new WebRequest("updateSoundCourse", this);
			request.addParameter("soundcoursedoi", soundcoursedoi);
			request.addParameter("data[soundcourse_title]", soundCourse.title);
			request.addParameter("data[soundcourse_description]", soundCourse.description);

			request.delegateFunction = genericActionDelegate;
			webController.soundcourseRequest(request);
			return;
		}

		public void deleteSoundCourse(string soundcoursedoi, SoundCourseActionDelegate callBack)
		{
			callBacksAction["deleteSoundCourse"] = callBack;
			WebRequest request = new WebRequest("deleteSoundCourse", this);
			request.addParameter("soundcoursedoi", soundcoursedoi);
			request.delegateFunction = genericActionDelegate;
			webController.soundcourseRequest(request);
			return;
		}

		public void getSoundCourse(string soundcoursedoi, SoundCourseResultDelegate callBack)
		{
			// The reply handler reads only the first entry of the "soundcourses" array, so the
			// callback gets a list with one course. On error it gets an empty list.
			callBacksResult["getSoundCourse"] = callBack;
			WebRequest request = new WebRequest("getSoundCourse", this);
			request.addParameter("soundcoursedoi", soundcoursedoi);
			request.delegateFunction = getSoundCourseDelegate;
			webController.soundcourseRequest(request);
			return;
		}

		public void getSoundCourseDelegate(WebRequest webRequest, string returnedString)
		{
			List<CDataSoundCourse> result = new List<CDataSoundCourse>();
			CNavigControlInfo controlInfo = new CNavigControlInfo();
			Dictionary<string, object> j = Json.Deserialize(returnedString) as Dictionary<string, object>;

			if (CWebInterface.checkJsonErrorStatus(ref j))
			{
				CDataSoundCourse soundCourse = new CDataSoundCourse();
				result.Add(PopulateSoundCourse(ref soundCourse, (Dictionary<string, object>)((List<object>)j["soundcourses"])[0]));
			}
			else
			{
				CError.Instance.PushJSonError(returnedString, webRequest.actionName);
			}

			if (callBacksResult.ContainsKey(webRequest.actionName))
			{
				callBacksResult[webRequest.actionName](webRequest.actionName, result, controlInfo);
				callBacksResult.Remove(webRequest.actionName);
			}
		}

		/// <summary>
		/// Lists the current user's courses. The reply is handled by the same parser as the public
		/// list, with the callback stored under its own action name.
		/// </summary>
		public void listSoundCourse(ref CNavigControl navigControl, SoundCourseResultDelegate callBack)
		{
			callBacksResult["listSoundCourse"] = callBack;
			WebRequest request = new WebRequest("listSoundCourse", this);
			request.addParameter("control[itemperpage]", navigControl.itemperpage);
			request.addParameter("control[page]", navigControl.page);
			request.addParameter("control[orderby]", navigControl.orderby);
			request.addParameter("control[searchfor]", navigControl.searchfor);

			request.delegateFunction = listSoundCourseDelegate;
			webController.soundcourseRequest(request);
			return;
		}

		// Public's soundcourse

		public void listPublicSoundCourse(ref CNavigControl navigControl, SoundCourseResultDelegate callBack)
		{
			callBacksResult["listPublicSoundCourse"] = callBack;
			WebRequest request = new WebRequest("listPublicSoundCourse", this);
			request.addParameter("control[itemperpage]", navigControl.itemperpage);
			request.addParameter("control[page]", navigControl.page);
			request.addParameter("control[orderby]", navigControl.orderby);
			request.addParameter("control[searchfor]", navigControl.searchfor);

			request.delegateFunction = listSoundCourseDelegate;
			webController.soundcourseRequest(request);
			return;
		}

		public void listSoundCourseDelegate(WebRequest webRequest, string returnedString)
		{
			List<CDataSoundCourse> result = new List<CDataSoundCourse>();
			CNavigControlInfo controlInfo = new CNavigControlInfo();
			Dictionary<string, object> j = Json.Deserialize(returnedString) as Dictionary<string, object>;

			if (CWebInterface.checkJsonErrorStatus(ref j))
			{
				// MiniJSON returns whole numbers as long, hence the cast. nbItem sets how many
				// array entries are read, and the array must hold at least that many.
				int nbItem = Mathf.FloorToInt((long)j["nbItem"]);
				for (int l = 0; l < nbItem; l++)
				{
					CDataSoundCourse soundCourse = new CDataSoundCourse();
					result.Add(PopulateSoundCourse(ref soundCourse, (Dictionary<string, object>)((List<object>)j["soundcourses"])[l]));
				}

				if (j.ContainsKey("info"))
				{
					Dictionary<string, object> info = (Dictionary<string, object>)j["info"];
					// If the "info" object or one of its keys is missing, the defaults are current
					// page 1, 0 items and 0 pages.
					controlInfo.currentpage = !info.ContainsKey("currentpage") ? 1 : Convert.ToInt32(info["currentpage"]);
					controlInfo.nbitem = !info.ContainsKey("nbitem") ? 0 : Convert.ToInt32(info["nbitem"]);
					controlInfo.nbpage = !info.ContainsKey("nbpage") ? 0 : Convert.ToInt32(info["nbpage"]);
					 
				}
			}
			else
			{
				CError.Instance.PushJSonError(returnedString, webRequest.actionName);
			}
			
			// The callback runs even on error, with an empty list and default paging info.
			if (callBacksResult.ContainsKey(webRequest.actionName))
			{
				callBacksResult[webRequest.actionName](webRequest.actionName, result, controlInfo);
				callBacksResult.Remove(webRequest.actionName);
			}
		}

		public void setSoundCoursePublished(string soundcoursedoi, int published, SoundCourseActionDelegate callBack)
		{
			callBacksAction["setSoundCoursePublished"] = callBack;
			WebRequest request = new WebRequest("setSoundCoursePublished", this);
			request.addParameter("soundcoursedoi", soundcoursedoi);
			request.addParameter("published", published);
			request.delegateFunction = genericActionDelegate;
			webController.soundcourseRequest(request);
			return;
		}

		// GeoSounds

		public void listGeoSound(string soundcoursedoi, GeoSoundResultDelegate callBack, CNavigControl navigControl)
		{
			// No callback is stored here; CGeoSound receives the callback along with the request
			// and the soundcourse service.
			WebRequest request = new WebRequest("listGeoSound", this);
			request.addParameter("control[itemperpage]", navigControl.itemperpage);
			request.addParameter("control[page]", navigControl.page);
			request.addParameter("control[orderby]", navigControl.orderby);
			request.addParameter("soundcoursedoi", soundcoursedoi);
			CGeoSound.Instance.ListGeoSound(WebController.Services.soundcourse, request, callBack);
		}

		public void getFirstGeoSound(string soundcoursedoi, GeoSoundResultDelegate callBack)
		{
			WebRequest request = new WebRequest("getFirstGeoSound", this);
			request.addParameter("soundcoursedoi", soundcoursedoi);
			CGeoSound.Instance.ListGeoSound(WebController.Services.soundcourse, request, callBack);
		}

		public void linkGeoSound(string soundcoursedoi, string geosounddoi, int geosoundrank, SoundCourseActionDelegate callBack)
		{
			callBacksAction["linkGeoSound"] = callBack;
			WebRequest request = new WebRequest("linkGeoSound", this);
			request.addParameter("soundcoursedoi", soundcoursedoi);
			request.addParameter("geosounddoi", geosounddoi);
			request.addParameter("geosoundrank", geosoundrank);
			request.delegateFunction = genericActionDelegate;
			webController.soundcourseRequest(request);
			return;
		}

		public void unlinkGeoSound(string soundcoursedoi, string geosounddoi, SoundCourseActionDelegate callBack)
		{
			callBacksAction["unlinkGeoSound"] = callBack;
			WebRequest request = new WebRequest("unlinkGeoSound", this);
			request.addParameter("soundcoursedoi", soundcoursedoi);
			request.addParameter("geosounddoi", geosounddoi);
			request.delegateFunction = genericActionDelegate;
			webController.soundcourseRequest(request);
			return;
		}

		public void updateGeoSoundOrder(string soundcoursedoi, string[] geosounddoi, SoundCourseActionDelegate callBack)
		{
			callBacksAction["updateGeoSoundOrder"] = callBack;
			WebRequest request = new WebRequest("updateGeoSoundOrder", this);
			request.addParameter("soundcoursedoi", soundcoursedoi);
			// All geosound dois are sent as one array parameter, in the new order.
			request.addParameter("geosounddoi", geosounddoi);

			request.delegateFunction = genericActionDelegate;
			webController.soundcourseRequest(request);
			return;
		}

		public void updateSoundCoursePicture(string soundcoursedoi, string pathToFile, SoundCourseActionDelegate callBack)
		{
			callBacksAction["updateSoundCoursePicture"] = callBack;
			WebRequest request = new WebRequest("updateSoundCoursePicture", this);
			request.addParameter("soundcoursedoi", soundcoursedoi);
			// Both overloads use the same action name and the "picture" field, one uploading a
			// file from a path and the other raw bytes, so they share a single callback slot.
			request.addFile("picture", pathToFile);

			request.delegateFunction = genericActionDelegate;
			webController.soundcourseRequest(request);
			return;
		}

		public void updateSoundCoursePicture(string soundcoursedoi, byte[] binarydataFile, SoundCourseActionDelegate callBack)
		{
			callBacksAction["updateSoundCoursePicture"] = callBack;
			WebRequest request = new WebRequest("updateSoundCoursePicture", this);
			request.addParameter("soundcoursedoi", soundcoursedoi);
			request.addBinaryData("picture", binarydataFile);

			request.delegateFunction = genericActionDelegate;
			webController.soundcourseRequest(request);
			return;
		}

		public void deleteSoundCoursePicture(string soundcoursedoi, SoundCourseActionDelegate callBack)
		{
			callBacksAction["deleteSoundCoursePicture"] = callBack;
			WebRequest request = new WebRequest("deleteSoundCoursePicture", this);
			request.addParameter("soundcoursedoi", soundcoursedoi);
			request.delegateFunction = genericActionDelegate;
			webController.soundcourseRequest(request);
			return;
		}
	}
}
