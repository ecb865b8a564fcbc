/*
 * Declares the callback signatures that carry results and user actions between components. Result
 * delegates receive typed lists of CData objects, several with a CNavigControlInfo alongside.
 * Action delegates receive a Dictionary<string, object> named j, and some also take an action
 * string. Select delegates carry one item, and close delegates carry nothing. Because they are
 * declared at namespace level, any class in IXNOTOR can use them.
 */
using UnityEngine;
using System.Net;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace IXNOTOR
{
	/// <summary>
	/// Passes the System.Net request together with the string it returned, so one handler can tell
	/// which of several requests produced the text.
	/// </summary>
	public delegate void WebRequestDelegate( WebRequest webRequest, string returnedString);

	/// <summary>
	/// The optional parameter defaults to null, so a caller can invoke this with no argument, and
	/// handlers must therefore accept a null list.
	/// </summary>
	public delegate void UserResultDelegate( List<CDataUser> user=null );

	public delegate void UserParametersPanelDelegate(CDataUserParameters userParameters);
	/// <summary>
	/// Uses the same null default as UserResultDelegate, so when no parameters object is given the
	/// handler receives null.
	/// </summary>
	public delegate void UserParametersResultDelegate(CDataUserParameters parameters=null);

	public delegate void UserParametersDelegate();
	public delegate void UserParametersActionDelegate(Dictionary<string, object> j);

	public delegate void UserHistoryActionDelegate(Dictionary<string, object> j);
	public delegate void UserFavoritesActionDelegate(Dictionary<string, object> j);

	public delegate void SoundCourseResultDelegate(string action, List<CDataSoundCourse> soundCourse, CNavigControlInfo controlInfo);
	public delegate void SoundCoursePanelDelegate(CDataSoundCourse soundCourse);
	public delegate void SoundCourseActionDelegate(string action, Dictionary<string, object> j);
	
	public delegate void UserContactResultDelegate(List<CDataUser> user, CNavigControlInfo controlInfo);
	public delegate void UserContactActionDelegate(Dictionary<string, object> j);

	public delegate void SoundLibraryResultDelegate(List<CDataSoundLibrary> sounds, CNavigControlInfo controlInfo);
	public delegate void SelectImageDelegate(string pathToFile);
	public delegate void SoundLibraryActionDelegate(Dictionary<string, object> j);

	public delegate void UserActionDelegate(Dictionary<string, object> j);

	public delegate void UserBasicDelegate();
	public delegate void SoundSelectDelegate(CDataMonoSoundLibrary sound);
	public delegate void LocationResultDelegate(List<CDataRemoteLocation> channel);
	public delegate void LocationActionDelegate(string action, Dictionary<string, object> j);
	public delegate void OnOrientationChangedEvent();
	public delegate void SharedGeoSoundSelectDelegate(CDataMonoGeoSound geoSound);
	public delegate void SharedGeoSoundCloseDelegate();

	public delegate void GeoSoundActionDelegate(string action, Dictionary<string, object> j);
	public delegate void GeoSoundResultDelegate(string action, List<CDataGeoSound> geoSounds, CNavigControlInfo controlInfo);
	public delegate void GeoSoundPanelDelegate(CDataGeoSound geoSound);
	public delegate void GeoSoundPictureResultDelegate(string action, List<CDataGeoSoundPicture> pictures);
	public delegate void GeoSoundPictureActionDelegate(string action, Dictionary<string, object> j);
	public delegate void GeoSoundSelectDelegate(CDataMonoGeoSound geoSound);
	public delegate void GeoSoundCloseDelegate();
	public delegate void ChannelActionDelegate(Dictionary<string, object> j);
	public delegate void ChannelResultDelegate(List<CDataChannel> channels);
	public delegate void ChannelSelectDelegate(CDataMonoChannel channel);
	public delegate void ChannelCloseDelegate();
	public delegate void ContactSelectDelegate(CDataMonoUser contact);
	public delegate void ContactCloseDelegate();
	public delegate void ConfirmationDelegate(bool flag);
	/// <summary>
	/// Works like ConfirmationDelegate but also passes the dfControl involved, which lets one
	/// handler serve several controls.
	/// </summary>
	public delegate void ConfirmationControlDelegate(bool flag, dfControl control);
	public delegate void DictionaryResultDelegate(List<CDataDictionary> entries);
	public delegate void GpsDelegate(bool ok);
}
