/*
 * Lists shared geosounds in pages of 20 ordered by title, and lets the user act on each entry.
 * Opening the panel or turning a page clears the list and calls loadData, and the reply goes to
 * bindUserGeoSound. That callback copies the server's paging figures into navigControl, NbPage and
 * CurrentPage, refreshes the navigation controls and builds one row per sound. Row buttons arrive
 * as events whose control is a child of the row, so each action reads the sound from the parent's
 * CDataMonoGeoSound. From there it jumps to the map position, opens a contact or detail panel, or
 * accepts a pending share.
 */
using System.Collections.Generic;
using UnityEngine;



namespace IXNOTOR
{
		public class CGuiSharedGeoSound : CGuiDialog
		{

				public dfControl GeoSoundsListElementPrefab;
				private dfPanel mainPanel;
				private dfScrollPanel geoSoundScrollPanel;
				private CGeoSound userGeoSound;

				//Navigation on pages
				public void NextPage ()
				{
						// nbpage comes from the last reply. Example: with 3 pages, page 2 moves to
						// 3 and reloads; on page 3 the next sprite is disabled instead.
						if (navigControl.page < navigControl.nbpage) {		
								navigControl.page++;
								// The bind step appends rows, so the list is cleared before each
								// reload.
								clearScrollPanel (geoSoundScrollPanel);
								loadData ();
						} else {
								nextPage.enabled = false;
						}
				}

				public void PreviousPage ()
				{
						// Moves back while above the first page. Otherwise the previous sprite
						// is disabled.
						if (navigControl.page > 1) {								
								navigControl.page--;
								clearScrollPanel (geoSoundScrollPanel);
								loadData ();
						} else {
								previousPage.enabled = false;
						}
				}
				

		private void InitLocalization (){
			currentLanguage[goPanel.name] = Language.fr;
			
			ListDfButtons[goPanel.name] = new Dictionary<string, LabelID> ();
			
			ListDfButtons[goPanel.name]["CloseButton"] 			= LabelID.CLOSE;
			
			ListDfLabels[goPanel.name]	= new Dictionary<string, LabelID> ();
			
			ListDfLabels[goPanel.name]["Title"] 				= LabelID.SOUNDSTITLE;

		}
				public override void Init ()
				{
						InitLocalization ();
						userGeoSound = CGeoSound.Instance;
						mainPanel = goPanel.GetComponent<dfPanel> ();
						geoSoundScrollPanel = mainPanel.Find<dfScrollPanel> ("GeoSoundsScrollPanel");
						// The navigation panel and its sprites are looked up here; the paging
						// methods use them.
						navigPanel = mainPanel.Find<dfPanel> ("Navig");
						nextPage = navigPanel.Find<dfSprite> ("NextPage");
						previousPage = navigPanel.Find<dfSprite> ("PreviousPage");
						navigControl = new CNavigControl();
				}
				
				//-----------------------------------------------------------
				// Event and delegate

				public override void DispatchEvent (EVENTS.GameEvent e)
				{
						// Dispatch event waiting it's my target
						if (e.target == this.GetType ().Name) {
								switch (e.gameEvent) {	
								case EVENTS.GameEventType.Open:
										OpenSharedGeoSoundPanel ();
										break;
								case EVENTS.GameEventType.Close:
										CloseSharedGeoSoundPanel ();
										break;	
								case EVENTS.GameEventType.NextPage:
										NextPage ();
										break;
								case EVENTS.GameEventType.PreviousPage:
										PreviousPage ();
										break;
								case EVENTS.GameEventType.FindLocationOnTheMap:
										FindLocationOnTheMap(e.control);
										break;
								case EVENTS.GameEventType.OpenContactPanel:
										OpenContactPanel (e.control);
										break;
								case EVENTS.GameEventType.OpenGeoSoundPanel:
										OpenGeoSoundPanel (e.control);
										break;
								case EVENTS.GameEventType.AcceptSharedGeoSound:
										AcceptSharedGeoSound (e.control);
										break;
								}
						}
				}

				private void OpenGeoSoundPanel (dfControl control)
				{
						CGuiGeoSound guiGeoSound = IxnoTor.Instance.GetComponent<CGuiGeoSound> ();
						// The detail panel reports back through OpenGeoSoundPanelDelegate, so the
						// matching row can be refreshed.
						guiGeoSound.OpenGeoSoundPanel (control, OpenGeoSoundPanelDelegate);				
				}
				
				private void OpenGeoSoundPanelDelegate (CDataGeoSound geoSound)
				{
						// Finds the row by doi; if it is not on the current page,
						// UpdateGeoSoundControl receives null and does nothing.
						dfControl control = SearchGeoSoundControl (geoSoundScrollPanel, geoSound.doi);
						UpdateGeoSoundControl (control, geoSound);
				}

				
				private void FindLocationOnTheMap(dfControl control)
				{
						// The channel is switched to Private before jumping to the sound's
						// position.
						IxnoTor.Instance.GetComponent<CGuiChannelSelector> ().SetCurrentChanel("Private");
						CDataMonoGeoSound monoGeoSound =control.Parent.GetComponent<CDataMonoGeoSound> ();
						GameObject ixnotor = GameObject.Find ("IxnoTor");
						// JumpToPosition takes longitude first, then latitude.
						ixnotor.GetComponent<CLocation> ().JumpToPosition (monoGeoSound.longitude, monoGeoSound.latitude);
						ClosePanel (null);
						// setMarkerDirty runs after one second; Invoke finds it by name, so
						// renaming the method breaks this call.
						Invoke("setMarkerDirty", 1);
				}
				public void setMarkerDirty(){
					IxnoTor.Instance.GetComponent<CGuiGeoSound> ().MarkerDirty = true;
				}
				
				private void OpenContactPanel (dfControl control)
				{
						CDataMonoGeoSound monoGeoSound = control.Parent.GetComponent<CDataMonoGeoSound> ();
						// Looks up the user the sound is shared with; the result arrives in
						// OpenContactPanelDelegate.
						CUser.Instance.getUserContact (monoGeoSound.sharedwith_userdoi, OpenContactPanelDelegate);
				}
				
				private void OpenContactPanelDelegate (List<CDataUser> users)
				{
						// The error is looked up by the request name "getUserContact" rather than
						// passed in.
						if (CError.Instance.IsError ("getUserContact")) {
								IxnoTor.Instance.GetComponent<CGuiError> ().OpenErrorPanel ("getUserContact");
						} else {
								// Only the first user is opened; an empty list opens nothing.
								foreach (CDataUser user in users) {
										IxnoTor.Instance.GetComponent<CGuiUserContact> ().OpenUserContactPanel (user);
										break;
								}
						}
				}

				//Fill up a Scrollpanel
				private void bindUserResources (ref List<CDataGeoSound> geoSounds, ref dfScrollPanel scrollPanel, dfControl prefab)
				{
						if (scrollPanel != null) {
								// Rows take z-orders 0, 1, 2 and so on in reply order.
								int zorder = 0;
								foreach (CDataGeoSound geoSound in geoSounds) {
										dfPanel geoSoundInfo = (Instantiate (prefab)) as dfPanel;
										geoSoundInfo.gameObject.AddComponent<CDataMonoGeoSound> ().Init (geoSound);
										scrollPanel.AddControl (geoSoundInfo);
										geoSoundInfo.ZOrder = zorder++;
										geoSoundInfo.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;
										geoSoundInfo.Find<dfLabel> ("GeoLabel").Text = geoSound.title;
										geoSoundInfo.Find<dfLabel> ("GeoAuthor").Text = geoSound.owner;
										dfButton contactButton = geoSoundInfo.Find<dfButton> ("AddUserContactButton");

										// The add-contact button is active only for pending
										// shares.
										contactButton.enabled = geoSound.pending ? true : false;
										dfPanel widgetShared = geoSoundInfo.Find<dfPanel>("SharedWith");
										// The SharedWith panel and its recipient text show only
										// for sounds the user shared out; otherwise the panel is
										// disabled.
										if(geoSound.sharedfromme)
										{					
											widgetShared.enabled = true;
    										geoSoundInfo.Find<dfLabel>("SharedWithLabel").Text = geoSound.sharedwith;
										}
										else
											widgetShared.enabled = false;

								}
								scrollPanel.Reset ();
						}
				}
				
				//Users results callback
				private void bindUserGeoSound (string action, List<CDataGeoSound> geoSounds, CNavigControlInfo controlInfo)
				{
						if (!guiError.CheckAndDisplayError (action)) {
								navigControl.nbitem = controlInfo.nbitem;
								// The page count and current page go both into navigControl, which
								// NextPage and PreviousPage read, and into NbPage and CurrentPage,
								// before UpdateNavigControl runs.
								NbPage = navigControl.nbpage = controlInfo.nbpage;
								CurrentPage = navigControl.currentpage  = controlInfo.currentpage;
								UpdateNavigControl ();
								bindUserResources (ref geoSounds, ref geoSoundScrollPanel, GeoSoundsListElementPrefab);
						}
				}

				private void loadData ()
				{
						// navigControl supplies the page, page size, sort order and search text.
						userGeoSound.listAllSharedGeoSound (ref navigControl, bindUserGeoSound);
				}
				
				
				private void AcceptSharedGeoSound (dfControl control)
				{
						CDataMonoGeoSound monoGeoSound = control.Parent.GetComponent<CDataMonoGeoSound> ();
						if (monoGeoSound != null) {
								// The clicked button is disabled at once, before the request is
								// sent.
								control.enabled = false;
								// Every row with the same userdoi also loses its add-contact
								// button.
								updateControl (geoSoundScrollPanel, monoGeoSound.userdoi);
								userGeoSound.acceptSharedGeoSound (monoGeoSound.doi, acceptSharedGeoSoundDelegate);
						}
				}
				
				private void acceptSharedGeoSoundDelegate (string action, Dictionary<string, object> j)
				{
						// Only reports a failure; the buttons stay disabled either way.
						if (!guiError.CheckAndDisplayError (action)) {						
						}
				}

				public void OpenSharedGeoSoundPanel ()
				{
						clearScrollPanel (geoSoundScrollPanel);
						// Each open goes back to the first page of 20, ordered by title, with no
						// search text.
						navigControl.itemperpage = 20;
						navigControl.page = 1;
						navigControl.orderby = "geosound_title";						
						// The navigation panel is disabled on open; bindUserGeoSound calls
						// UpdateNavigControl once the reply arrives.
						navigPanel.enabled = false;
						navigControl.searchfor = string.Empty;
						loadData();
						OpenPanel ();
				}
				
				public void CloseSharedGeoSoundPanel ()
				{
						ClosePanel (null);
				}

				private void UpdateGeoSoundControl (dfControl control, CDataGeoSound geoSound)
				{
						if (control != null) {
								control.GetComponent<CDataMonoGeoSound> ().Init (geoSound);
								control.Find<dfLabel> ("GeoLabel").Text = geoSound.title;
								control.Find<dfLabel> ("GeoAuthor").Text = geoSound.owner;
								// The favorites box is checked when the sound has a non-empty
								// favoriteDoi.
								control.Find<dfCheckbox> ("FavoritesCheckbox").IsChecked = !string.IsNullOrEmpty(geoSound.favoriteDoi);
						}
				}

				private void updateControl (dfScrollPanel scrollPanel, string userdoi)
				{
						// Rows are matched on the userdoi of their data component, not on the
						// sound's doi.
						for (int i=0; i<scrollPanel.Controls.Count; i++) {
								CDataMonoGeoSound monoGeoSound = scrollPanel.Controls [i].GetComponent<CDataMonoGeoSound> ();
								if (monoGeoSound.userdoi == userdoi) {
										dfButton button = scrollPanel.Controls [i].Find<dfButton> ("AddUserContactButton");
										if (button != null)
												button.enabled = false;
								}
						}
				}

		}
}
