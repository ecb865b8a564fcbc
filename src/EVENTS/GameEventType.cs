/*
 * Names the GUI actions a GameEvent carries in its gameEvent field. A dialog such as
 * CGuiUserFavoritesList switches on it only after matching the event's target to its own class
 * name, so shared values like Open, Close, NextPage and PreviousPage serve many dialogs.
 */
namespace EVENTS
{
	/// <summary>
	/// Members have no explicit values, so each one's number is its position in the list; inserting
	/// or reordering a member renumbers every later one wherever numbers rather than names are
	/// kept.
	/// </summary>
	public enum GameEventType
	{
		AcceptSharedGeoSound, BrowseLibrary, BrowseMicrophone, BrowseSound, CheckGeoSoundSoundCloudResource, ClearHistory,
		Close, CloseEditChannel, CloseGeoSoundPanel, CloseGeoSoundSoundCloudResource, CloseGeoSoundSoundResource, CloseGeoSoundTDPanel,
		CloseLostPasswordPanel, CloseSoundCoursePanel, CloseSoundCourseTDPanel, CloseUserAccountLPPanel, CloseUserAccountNPSE, CloseUserNewAccountPanel,
		CloseUserNewBasicAccountPanel, CloseUserNewPremiumAccountPanel, CreateChannel, CreateGeoSound, CreateSoundCourse,
		DeleteContact, DeleteFavorites, DeleteGeoSound, DeleteHistory, DeleteSoundCourse,
		EditAvatar, EditGeoPicture, EditSoundCoursePicture, FindLocationOnTheMap, LinkGeoSound, Login,
		Logout, NextPage, Open, OpenChannelPanel, OpenContactPanel, OpenContactSelector,
		OpenEditChannel, OpenGeoSoundPanel, OpenGeoSoundSelector, OpenGeoSoundSoundCloudResource, OpenGeoSoundSoundResource, OpenGeoSoundTDPanel,
		OpenLostPasswordPanel, OpenSoundCoursePanel, OpenSoundCourseTDPanel, OpenUserAccountLPPanel, OpenUserAccountNPSE, OpenUserNewAccountPanel,
		OpenUserNewBasicAccountPanel, OpenUserNewPremiumAccountPanel, PlayListNextGeoSound, PreviousPage, RefreshNavigationPanel,
		Save, SelectApplication, SelectChannel, SelectContact, SelectGeoSound,
		SelectGeoSoundFromMap, SelectSound, SendLostPassword, SetGPSMode, SetMapMode, ShareGeoSound,
		ShareOnFaceBook, ShowChannelInfo, StartPlayList, StopPlayList, ToggleCreateCacheMode, ToggleFavorites,
		ToggleHistoryFavorites, ToggleMute, ToggleOfflineMode, TogglePlayChannel, TogglePublished, ToggleSound,
		UnlinkGeoSound, UpdateChannel, UpdateGeoSoundOrder, UpdateGeoSoundSoundCloudResource, UpdateGeoSoundSoundResource, UpdateGeoSoundTD,
		UpdateSoundCourseTD, UpdateUserAccountLP, UpdateUserAccountNPSE, UpdateUserNewAccount, Validate, closeZoom,
		hideNavigationPad, openZoom, showNavigationPad
	}
}
