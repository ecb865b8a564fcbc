/*
 * Shows a pick list of geosounds in a dialog and hands each chosen row to a caller's delegate. An
 * opening method first stores the caller's scroll panel and delegates, sets the mode flags and
 * clears the list. It then asks CGeoSound for sounds, and the reply goes to bindUserGeoSound,
 * which copies the paging figures and builds one row per sound. Row clicks come back as
 * SelectGeoSound events, which remove the row and report it. The normal open keeps only owned
 * sounds not already in the caller's panel; the pending open keeps every sound and accepts each
 * chosen share.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IXNOTOR
{
		public class CGuiGeoSoundSelector : CGuiDialog
		{
				public dfControl GeoSoundsListElementPrefab;
				private dfPanel mainPanel;
				private dfScrollPanel geoSoundScrollPanel;
				private CGeoSound userGeoSound;
				private GeoSoundSelectDelegate geoSoundSelectDelegate;
				private GeoSoundCloseDelegate geoSoundCloseDelegate;
				
				/// <summary>
				/// When true, sounds whose doi already has a row in parentScrollPanel are left out
				/// of the list.
				/// </summary>
				private bool uniqueMode;
				/// <summary>
				/// When true, only sounds the current user owns are listed.
				/// </summary>
				private bool ownerMode;
				/// <summary>
				/// When true, selecting a row also sends an accept request for that shared sound.
				/// </summary>
				private bool pendingMode;
				/// <summary>
				/// The caller's list, checked in unique mode; when null, that check is skipped.
				/// </summary>
				private dfScrollPanel parentScrollPanel;
				
		/// <summary>
		/// Keys must match the control names inside the panel, or those controls get no label text.
		/// </summary>
		private void InitLocalization () {
			currentLanguage[goPanel.name] = Language.fr;
			
			ListDfButtons[goPanel.name] = new Dictionary<string, LabelID> ();
			
			ListDfButtons[goPanel.name]["CloseButton"]	= LabelID.CLOSE;
			
			
			ListDfLabels[goPanel.name]	= new Dictionary<string, LabelID> ();
			
			ListDfLabels[goPanel.name]["Title"] 		= LabelID.SOUNDSTITLE;

		}
				
				public override void Init ()
				{
						InitLocalization ();
						userGeoSound = CGeoSound.Instance;
						mainPanel = goPanel.GetComponent<dfPanel> ();
						geoSoundScrollPanel = mainPanel.Find<dfScrollPanel> ("GeoSoundsScrollPanel");
						uniqueMode = ownerMode = true;
						pendingMode = false;
						navigControl = new CNavigControl();
				}
				
				//-----------------------------------------------------------
				// Event and delegate
				//-----------------------------------------------------------
				public override void DispatchEvent (EVENTS.GameEvent e)
				{
						// Dispatch event waiting it's my target
						if (e.target == this.GetType ().Name)
								switch (e.gameEvent) {
								// An Open event passes no parent panel or delegates, so a
								// selection only removes its row.
								case EVENTS.GameEventType.Open:
										OpenGeoSoundSelectorPanel ();
										break;
								case EVENTS.GameEventType.Close:
										CloseGeoSoundSelectorPanel ();
										break;

								// e.control is the clicked element inside a row, not the row
								// itself.
								case EVENTS.GameEventType.SelectGeoSound:
										SelectGeoSound (e.control);
										break;
								}
				}




				//Fill up a GeoSounds list
				private void bindUserResources (ref List<CDataGeoSound> geoSounds, ref dfScrollPanel scrollPanel, dfControl prefab, bool editmode, bool ownermode)
				{
						if (scrollPanel != null) {
								foreach (CDataGeoSound geoSound in geoSounds) {
										// Filtering follows the ownerMode and uniqueMode fields
										// set when the panel was opened.
										if (ownerMode && !CUserRights.IsOwner (geoSound)) {
												continue;
										}
										if (parentScrollPanel != null) {
												// Example: if the caller's panel already shows a
												// sound with doi X, sound X gets no row here.
												if (uniqueMode && (SearchGeoSoundControl (parentScrollPanel, geoSound.doi) != null)) {
														continue;
												}
										}
										dfPanel geoSoundInfo = (Instantiate (prefab)) as dfPanel;
										// SelectGeoSound later finds the sound through this
										// component on the row.
										geoSoundInfo.gameObject.AddComponent<CDataMonoGeoSound> ().Init (geoSound);
										scrollPanel.AddControl (geoSoundInfo);
										// Width is set after AddControl so the row spans the panel
										// minus its horizontal scroll padding.
										geoSoundInfo.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;
										geoSoundInfo.Find<dfLabel> ("GeoLabel").Text = geoSound.title;
								}
								scrollPanel.Reset ();
						}
				}
				
				private void bindUserGeoSound (string action, List<CDataGeoSound> geoSounds, CNavigControlInfo controlInfo)
				{
						if (!guiError.CheckAndDisplayError (action)) {
								// Paging figures from the reply are kept in navigControl; rows are
								// only appended, so the opening method must clear the list first.
								navigControl.nbitem = controlInfo.nbitem;
								navigControl.nbpage = controlInfo.nbpage;
								navigControl.currentpage  = controlInfo.currentpage;
								bindUserResources (ref geoSounds, ref geoSoundScrollPanel, GeoSoundsListElementPrefab, true, true);
						}
				}
				
				private void bindPendingSharedGeoSoundWithMe (string action, List<CDataGeoSound> geoSounds, CNavigControlInfo controlInfo)
				{
						if (!guiError.CheckAndDisplayError (action)) {
								navigControl.nbitem = controlInfo.nbitem;
								navigControl.nbpage = controlInfo.nbpage;
								navigControl.currentpage  = controlInfo.currentpage;
								bindUserResources (ref geoSounds, ref geoSoundScrollPanel, GeoSoundsListElementPrefab, false, false);
						}
				}

				private void SelectGeoSound (dfControl control)
				{
						// The clicked control sits inside the row, so the row is its parent; a
						// parent without the data component is ignored.
						CDataMonoGeoSound monoGeoSound = control.Parent.GetComponent<CDataMonoGeoSound> ();
						if (monoGeoSound != null) {
								// With the row removed first, the same sound cannot be chosen
								// twice while the dialog stays open.
								geoSoundScrollPanel.RemoveControl (control.Parent);
								if (geoSoundSelectDelegate != null) {
										geoSoundSelectDelegate (monoGeoSound);
								}
								if (pendingMode)
										userGeoSound.acceptSharedGeoSound (monoGeoSound.doi, acceptSharedGeoSoundDelegate);

						}
				}
				
				/// <summary>
				/// Only reports a failed accept; the row is already gone either way.
				/// </summary>
				private void acceptSharedGeoSoundDelegate (string action, Dictionary<string, object> j)
				{
						if (!guiError.CheckAndDisplayError (action)) {						
						}
				}

				
				public void OpenGeoSoundSelectorPanel ()
				{
						OpenGeoSoundSelectorPanel (null, null, null);
				}

				public void OpenGeoSoundSelectorPanel (dfScrollPanel scrollPanel, GeoSoundSelectDelegate selectDelegate, GeoSoundCloseDelegate closeDelegate)
				{
						parentScrollPanel = scrollPanel;
						geoSoundSelectDelegate = selectDelegate;
						geoSoundCloseDelegate = closeDelegate;
						clearScrollPanel (geoSoundScrollPanel);
						// Only page one is requested, holding up to 80 sounds ordered by creation
						// date.
						navigControl.itemperpage = 80;
						navigControl.page = 1;
						navigControl.orderby = "geosound_creationdate";						
						uniqueMode = ownerMode = true;
						pendingMode = false;
						// The reply arrives later in bindUserGeoSound.
						userGeoSound.listUserGeoSound (ref navigControl, null,bindUserGeoSound);
						OpenPanel ();
				}

				public void OpenPendingSharedGeoSoundSelectorPanel ()
				{
						// Pending mode lists the shares waiting for this user, with no parent
						// filter and no select delegate.
						parentScrollPanel = null;
						geoSoundSelectDelegate = null;
						clearScrollPanel (geoSoundScrollPanel);
						uniqueMode = ownerMode = false;
						pendingMode = true;						
						userGeoSound.listPendingSharedGeoSoundWithMe (bindUserGeoSound);
						OpenPanel ();
				}
				
				public void CloseGeoSoundSelectorPanel ()
				{
						// The close delegate runs before the panel closes.
						if (geoSoundCloseDelegate != null) {
								geoSoundCloseDelegate ();
						}
						ClosePanel (null);
				}

		}
}
