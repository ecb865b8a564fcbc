/*
 * Shows the user's geo sounds, favorites, history, contacts and sound courses in five scroll
 * panels of one dialog, and handles the buttons on their rows. DispatchEvent takes only events
 * whose target matches this class's type name and sends each one to a handler.
 * OpenUserResourcesPanel gives each list a fresh CNavigControl and asks each data singleton to
 * list its items. Each request passes a bind callback that checks for an error and then rebuilds
 * the matching panel, one prefab row per item. Row handlers find the item through the data
 * component on the row, send a create or delete request, and often remove the row at once; their
 * callbacks then re-list the other panels that show the same items. Init must run first, because
 * it resolves the scroll panels that every other method uses.
 */
namespace IXNOTOR
{
    using UnityEngine;
    using System.Collections.Generic;

    public class CGuiUserResources : CGuiDialog
    {
        public int MaxHistory = 100;

        /// <summary>
        /// Row templates, one for each list. The binders cast each instantiated copy to dfPanel and
        /// use the result directly, so each prefab needs a dfPanel at its root and must hold the
        /// child names the binders look up.
        /// </summary>
        public dfControl GeoSoundsListElementPrefab;
        public dfControl FavoritesListElementPrefab;
        public dfControl HistoryListElementPrefab;
        public dfControl ContactsListElementPrefab;
        public dfControl SoundCoursesListElementPrefab;

        /// <summary>
        /// Filled in Init by child name. The binders skip a null scroll panel, but the delete
        /// handlers call RemoveControl on these fields directly.
        /// </summary>
        dfPanel resourcesPanel;
        dfScrollPanel geoSoundScrollPanel;
        dfScrollPanel favoritesScrollPanel;
        dfScrollPanel historyScrollPanel;
        dfScrollPanel contactsScrollPanel;
        dfScrollPanel soundCourseScrollPanel;

        // Last navigtion control result
        public CNavigControl  geoSoundControl;
        /// <summary>
        /// These are replaced with new instances in Init and again on every OpenUserResourcesPanel
        /// call, so any state a list call keeps in them starts fresh each time the dialog opens.
        /// geoSoundControl and geoSoundCourseControl are passed by ref, so the callee may replace
        /// them.
        /// </summary>
        public CNavigControl  geoFavoritesControl;
        public CNavigControl  geoHistoryControl;
        public CNavigControl  geoSoundCourseControl;
        public CNavigControl  geoContactControl;

        /// <summary>
        /// Resolves the dialog's root dfPanel from goPanel, then its five scroll panels by child
        /// name. The names here must match the panel hierarchy.
        /// </summary>
        public override void Init()
        {
            /* look for the main panel */
            resourcesPanel = goPanel.GetComponent<dfPanel>();
            
            geoSoundScrollPanel = resourcesPanel.Find<dfScrollPanel>("GeoSoundsScrollPanel");
            favoritesScrollPanel = resourcesPanel.Find<dfScrollPanel>("FavoritesScrollPanel");
            historyScrollPanel = resourcesPanel.Find<dfScrollPanel>("HistoryScrollPanel");
            contactsScrollPanel = resourcesPanel.Find<dfScrollPanel>("ContactsScrollPanel");
            soundCourseScrollPanel = resourcesPanel.Find<dfScrollPanel>("SoundCoursesScrollPanel");
        
            // Create Control
            geoSoundControl = new CNavigControl();
            geoFavoritesControl = new CNavigControl();
            geoHistoryControl = new CNavigControl();
            geoSoundCourseControl = new CNavigControl();
            geoContactControl = new CNavigControl();
        }
        
        public override void DispatchEvent(EVENTS.GameEvent e)
        {
            // The comparison uses the runtime type name, so events aimed at other dialogs are
            // ignored. Event types that no case names fall through with no effect.
            if (e.target == GetType().Name)
            {
                switch (e.gameEvent)
                {
                    case EVENTS.GameEventType.Open:
                        OpenUserResourcesPanel();
                        break;

                    case EVENTS.GameEventType.Close:
                        ClosePanel(null);
                        break;

                    case EVENTS.GameEventType.OpenGeoSoundPanel:
                        OpenGeoSoundPanel(e.control);
                        break;

                    case EVENTS.GameEventType.ToggleFavorites:
                        ToggleFavorites(e.control);
                        break;

                    case EVENTS.GameEventType.DeleteGeoSound:
                        // Passing true opens a confirmation panel first instead of deleting at
                        // once.
                        DeleteGeoSound(true, e.control);
                        break;

                    case EVENTS.GameEventType.DeleteFavorites:
                        DeleteFavorites(e.control);
                        break;
                    
                    case EVENTS.GameEventType.ToggleHistoryFavorites:
                        ToggleHistoryFavorites(e.control);
                        break;
                    
                    case EVENTS.GameEventType.DeleteHistory:
                        DeleteHistory(e.control);
                        break;
                    
                    case EVENTS.GameEventType.DeleteContact:
                        DeleteContact(true, e.control);
                        break;
                    
                    case EVENTS.GameEventType.OpenContactPanel:
                        // Opening a contact is handed over entirely to CGuiUserContact; this
                        // dialog keeps no state for it.
                        IxnoTor.Instance.GetComponent<CGuiUserContact>().OpenUserContactPanel(e.control);
                        break;
                    
                    case EVENTS.GameEventType.OpenSoundCoursePanel:
                        OpenSoundCoursePanel(e.control);
                        break;

                    case EVENTS.GameEventType.FindLocationOnTheMap:
                        FindLocationOnTheMap(e.control);
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds a geo sound list: it clears the panel, then, if the panel exists, adds one row
        /// per item in list order and calls Reset once at the end. The bind callbacks for geo
        /// sounds, favorites and history all share this method.
        /// </summary>
        void bindUserResources(ref List<CDataGeoSound> geoSounds, ref dfScrollPanel scrollPanel, 
                               dfControl prefab, bool editmode, bool ownermode)
        {
            CGuiUserResources.clearScrollPanel(scrollPanel);
            if (scrollPanel != null)
            {                              
                foreach (CDataGeoSound g in geoSounds)
                {
                    dfPanel panel = Instantiate(prefab) as dfPanel;

                    // The data component on the row is how the event handlers later get the item
                    // back, through control.Parent, when a child button or checkbox fires.
                    panel.gameObject.AddComponent<CDataMonoGeoSound>().Init<CDataGeoSound, CDataMonoGeoSound>(g);
        
                    scrollPanel.AddControl(panel);
                    // Controls.Count is read after AddControl, so one is taken off and the first
                    // row sits at 0. With rows 40 high, the rows are placed at 0, 40, 80 and so on.
                    panel.RelativePosition = new Vector3(0,(scrollPanel.Controls.Count-1)*panel.Size.y);
                    // The row is stretched to the panel width minus the horizontal scroll padding,
                    // so it fits inside the scroll area.
                    panel.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;
                    // With history_creationdate "D" and title "T", the label reads "D - T". With
                    // an empty date it reads just "T". Entries that are not history entries would
                    // normally have no date.
                    string datePrefix = (g.history_creationdate != string.Empty) ? (g.history_creationdate + " - ") : string.Empty;
                    panel.Find<dfLabel>("GeoLabel").Text = datePrefix + g.title;
                    // Retrive the delet button
                    dfButton buttonDelete = panel.Find<dfButton>("DeleteGeoSound");
                    
                    if(buttonDelete != null)
                    {
                        // Only items for which CUserRights.IsOwner returns true keep an active
                        // delete button.
                        if (CUserRights.IsOwner(g) == false)
                            buttonDelete.Disable();
                        else
                            buttonDelete.Enable();
                    }

                    // Retrive the Favorites check button
                    dfCheckbox checkbox = panel.Find<dfCheckbox>("FavoritesCheckbox");

                    if(checkbox != null)
                    {
                        // Events on the checkbox's CButton are switched off while IsChecked is set
                        // from data and switched back on afterwards. This keeps the binding step
                        // apart from the toggle handlers. The box is checked when favoriteDoi is
                        // non-empty.
                        checkbox.GetComponent<CButton>().ignoreEvents = true;
                        checkbox.IsChecked = !string.IsNullOrEmpty(g.favoriteDoi);
                        checkbox.GetComponent<CButton>().ignoreEvents = false;
                    }
                }

                // Reset is called once, after all rows are added, rather than once per row.
                scrollPanel.Reset();
            }   
        }

        #region GEO SOUND
        /// <summary>
        /// This callback and the other list callbacks rebuild their panel only when
        /// CheckAndDisplayError reports no error for the action. On an error the panel keeps
        /// whatever rows it already had.
        /// </summary>
        void bindUserGeoSound(string action, List<CDataGeoSound> geoSounds, CNavigControlInfo controlInfo)
        {
            if (guiError.CheckAndDisplayError(action) == false)
                bindUserResources(ref geoSounds, ref geoSoundScrollPanel, GeoSoundsListElementPrefab, true, true);
        }
        #endregion
            
        #region FAVORITES
        void bindUserFavorites(string action, List<CDataGeoSound> geoSounds, CNavigControlInfo controlInfo)
        {
            if (guiError.CheckAndDisplayError(action) == false)
                bindUserResources(ref geoSounds, ref favoritesScrollPanel, FavoritesListElementPrefab, true, true);
        }
        #endregion
        #region HISTORY
        void bindUserHistory(string action, List<CDataGeoSound> geoSounds, CNavigControlInfo controlInfo)
        {
            if (guiError.CheckAndDisplayError(action) == false)
                bindUserResources(ref geoSounds, ref historyScrollPanel, HistoryListElementPrefab, true, true);
        }
        #endregion  

        #region SOUND COURSE
        /// <summary>
        /// Builds sound course rows the same way, but each row has only a title label and no
        /// buttons.
        /// </summary>
        void bindUserResources(ref List<CDataSoundCourse> soundCourses, ref dfScrollPanel scrollPanel, 
                               dfControl prefab, bool editmode, bool ownermode)
        {
            CGuiUserResources.clearScrollPanel(scrollPanel);
            if (scrollPanel != null)
            {                              
                foreach (CDataSoundCourse s in soundCourses)
                {
                    dfPanel panel = Instantiate(prefab) as dfPanel;

                    panel.gameObject.AddComponent<CDataMonoSoundCourse>().Init<CDataSoundCourse, CDataMonoSoundCourse>(s);
        
                    scrollPanel.AddControl(panel);
                    panel.RelativePosition = new Vector3(0,(scrollPanel.Controls.Count-1)*panel.Size.y);
                    panel.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;

                    panel.Find<dfLabel>("SoundCourseLabel").Text = s.title;
                }

                scrollPanel.Reset();
            }   
        }

        void bindUserSoundCourse(string action, List<CDataSoundCourse> soundCourse, CNavigControlInfo controlInfo)
        {
            if (guiError.CheckAndDisplayError(action) == false)
                bindUserResources(ref soundCourse, ref soundCourseScrollPanel, SoundCoursesListElementPrefab, true, true);
        }  
        #endregion


        #region CONTACT
        /// <summary>
        /// Builds contact rows the same way: each row shows the full name and loads the avatar into
        /// a web sprite from avatarfilename.
        /// </summary>
        void bindUserResources(ref List<CDataUser> userContacts, ref dfScrollPanel scrollPanel, 
                               dfControl prefab, bool editmode, bool ownermode)
        {
            CGuiUserResources.clearScrollPanel(scrollPanel);
            if (scrollPanel != null)
            {                              
                foreach (CDataUser contact in userContacts)
                {
                    dfPanel panel = Instantiate(prefab) as dfPanel;

                    panel.gameObject.AddComponent<CDataMonoUser>().Init<CDataUser, CDataMonoUser>(contact);
        
                    scrollPanel.AddControl(panel);
                    panel.RelativePosition = new Vector3(0,(scrollPanel.Controls.Count-1)*panel.Size.y);
                    panel.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;
                    panel.Find<dfLabel>("ContactLabel").Text = contact.fullname;   
                    panel.Find<dfWebSprite>("avatarfilename").URL = contact.avatarfilename;
                }

                scrollPanel.Reset();
            }   
        }

        /// <summary>
        /// This callback receives no action name, so it checks CError under the fixed name
        /// "listUserContact" and opens the error panel itself.
        /// </summary>
        void bindUserContact(List<CDataUser> userContacts, CNavigControlInfo controlInfo)
        {
            if (CError.Instance.IsError("listUserContact") == false)
                bindUserResources(ref userContacts, ref contactsScrollPanel, ContactsListElementPrefab, true, true);
            else
                IxnoTor.Instance.GetComponent<CGuiError>().OpenErrorPanel("listUserContact");
        }

        #endregion


        #region EVENTS

        /// <summary>
        /// Jumps the map to the row's item, passing longitude before latitude. It flags the
        /// CGuiGeoSound markers as dirty and closes this dialog.
        /// </summary>
        void FindLocationOnTheMap(dfControl control)
        {
            CDataMonoGeoSound geoSound = control.Parent.GetComponent<CDataMonoGeoSound>(); 

            GameObject.Find("IxnoTor").GetComponent<CLocation>().JumpToPosition(geoSound.longitude, geoSound.latitude);

            IxnoTor.Instance.GetComponent<CGuiGeoSound>().MarkerDirty = true;
            ClosePanel(null);
        }
        /// <summary>
        /// The delegate passed here is called back with a sound course. The delegate updates the
        /// matching row in place rather than listing all courses again.
        /// </summary>
        void OpenSoundCoursePanel(dfControl control)
        {            
            IxnoTor.Instance.GetComponent<CGuiSoundCourse>().OpenSoundCoursePanel(control, OpenSoundCoursePanelDelegate);
        }

        void OpenSoundCoursePanelDelegate(CDataSoundCourse soundCourse)
        {
            UpdateSoundCourseControl(SearchSoundCourseControl(soundCourseScrollPanel, soundCourse.doi), soundCourse);
        }

        void OpenGeoSoundPanel(dfControl control)
        {            
            IxnoTor.Instance.GetComponent<CGuiGeoSound>().OpenGeoSoundPanel(control, OpenGeoSoundPanelDelegate);
        }

        /// <summary>
        /// A geo sound can appear in the geo sound, favorites and history lists at once, so each of
        /// the three is searched by doi. UpdateGeoSoundControl ignores a null result, so lists
        /// without the item are left alone.
        /// </summary>
        void OpenGeoSoundPanelDelegate(CDataGeoSound geoSound)
        {
            // update Geo Sound Control
            UpdateGeoSoundControl(SearchGeoSoundControl(geoSoundScrollPanel, geoSound.doi), geoSound);
            UpdateGeoSoundControl(SearchGeoSoundControl(favoritesScrollPanel, geoSound.doi), geoSound);
            UpdateGeoSoundControl(SearchGeoSoundControl(historyScrollPanel, geoSound.doi), geoSound);
        }
        void ToggleFavorites(dfControl control)
        {
            CDataMonoGeoSound geoSound = control.Parent.GetComponent<CDataMonoGeoSound>(); 
            
            if (geoSound != null)
            {
                dfCheckbox checkbox = (dfCheckbox)control;
                      
                // IsChecked already holds the new state. Unchecked means the user removed the
                // favorite, so it is deleted by favoriteDoi and doi; checked means it is created
                // from the doi.
                if (checkbox.IsChecked == false)
                    CUserFavorites.Instance.deleteUserFavorites(geoSound.favoriteDoi, geoSound.doi, ToggleFavoritesDelegate);
                else
                    CUserFavorites.Instance.createUserFavorites(geoSound.doi, ToggleFavoritesDelegate);
            }
        }
        /// <summary>
        /// Re-lists history and favorites but not the geo sound list. The reply j is not read.
        /// </summary>
        void ToggleFavoritesDelegate(Dictionary<string, object> j)
        {
            CUserHistory.Instance.listUserHistory(bindUserHistory, geoHistoryControl);
            CUserFavorites.Instance.listUserFavorites(bindUserFavorites, geoFavoritesControl);
        }


        /// <summary>
        /// Works like ToggleFavorites, but its callback re-lists geo sounds and favorites instead
        /// of history and favorites.
        /// </summary>
        void ToggleHistoryFavorites(dfControl control)
        {
            CDataMonoGeoSound geoSound = control.Parent.GetComponent<CDataMonoGeoSound>(); 
            
            if (geoSound != null)
            {
                dfCheckbox checkbox = (dfCheckbox)control;
                      
                if (checkbox.IsChecked == false)
                    CUserFavorites.Instance.deleteUserFavorites(geoSound.favoriteDoi, geoSound.doi, ToggleHistoryFavoritesDelegate);
                else
                    CUserFavorites.Instance.createUserFavorites(geoSound.doi, ToggleHistoryFavoritesDelegate);
            }
        }

        void ToggleHistoryFavoritesDelegate(Dictionary<string, object> j)
        {
            CGeoSound.Instance.listUserGeoSound(ref geoSoundControl, null, bindUserGeoSound);
            CUserFavorites.Instance.listUserFavorites(bindUserFavorites, geoFavoritesControl);
        }

        /// <summary>
        /// The request is sent and the row is removed at once, without waiting for the reply.
        /// UpdateScrollPanelPosition then runs on the panel that has lost a row.
        /// </summary>
        void DeleteFavorites(dfControl control)
        {
            CDataMonoGeoSound geoSound = control.Parent.GetComponent<CDataMonoGeoSound>(); 

            if (geoSound != null)
            {
                CUserFavorites.Instance.deleteUserFavorites(geoSound.favoriteDoi, geoSound.doi, DeleteFavoritesDelegate);
                favoritesScrollPanel.RemoveControl(control.Parent);
                UpdateScrollPanelPosition(favoritesScrollPanel);
            }
        }
        /// <summary>
        /// On success it re-lists geo sounds and history, which rebuilds their favorite checkboxes
        /// from fresh favoriteDoi values. On failure it only opens the error panel, and the row
        /// already taken out of the favorites list stays removed.
        /// </summary>
        void DeleteFavoritesDelegate(Dictionary<string, object> j)
        {
            if (CError.Instance.IsError("deleteUserFavorites") == false)
            {
                CGeoSound.Instance.listUserGeoSound(ref geoSoundControl, null, bindUserGeoSound);
                
                CUserHistory.Instance.listUserHistory(bindUserHistory, geoHistoryControl);

            }
            else
            {
                IxnoTor.Instance.GetComponent<CGuiError>().OpenErrorPanel("deleteUserFavorites");
            }
        }
        
        /// <summary>
        /// Same pattern as DeleteFavorites, using historyDoi. Its callback refreshes no other list.
        /// </summary>
        void DeleteHistory(dfControl control)
        {
            CDataMonoGeoSound geoSound = control.Parent.GetComponent<CDataMonoGeoSound>(); 

            if (geoSound != null)
            {         
                CUserHistory.Instance.deleteUserHistory(geoSound.historyDoi, geoSound.doi, DeleteHistoryDelegate);
                historyScrollPanel.RemoveControl(control.Parent);
                UpdateScrollPanelPosition(historyScrollPanel);
            }
        }
        void DeleteHistoryDelegate(Dictionary<string, object> j)
        {
            guiError.CheckAndDisplayError("deleteUserHistory");
        }

        /// <summary>
        /// Passing true asks for confirmation first. The confirmed call then sends the delete for
        /// the row's user and removes the row.
        /// </summary>
        void DeleteContact(bool flagDisplayConfPanel, dfControl control)
        {             
            // The user is read before the branch but used only on the confirmed path. On that path
            // the row is skipped if it has no CDataMonoUser.
            CDataMonoUser user = control.Parent.GetComponent<CDataMonoUser>(); 
            
            if (flagDisplayConfPanel)
            {
                CGuiConfirmation confirmPanel = IxnoTor.Instance.GetComponent<CGuiConfirmation>();
                // The method hands itself to the confirmation panel as the follow-up.
                confirmPanel.OpenConfirmationPanel(MessageID.MESS_deletecontact, control,  DeleteContact);
            }
            else
            {
                if (user != null)
                {                  
                    CUserContact.Instance.deleteUserContact(user.userdoi, DeleteContactDelegate);
                    contactsScrollPanel.RemoveControl(control.Parent);
                    UpdateScrollPanelPosition(contactsScrollPanel);
                }
            }
        }
        void DeleteContactDelegate(Dictionary<string, object> j)
        {
            guiError.CheckAndDisplayError("deleteUserContact");
        }      
        /// <summary>
        /// Uses the same two-step confirm pattern as DeleteContact. The confirmed path deletes the
        /// item by doi and removes its row from the geo sound list.
        /// </summary>
        void DeleteGeoSound(bool flagDisplayConfPanel, dfControl control)
        {             
            CDataMonoGeoSound geoSound = control.Parent.GetComponent<CDataMonoGeoSound>(); 
            
            if (flagDisplayConfPanel)
            {
                CGuiConfirmation confirmPanel = IxnoTor.Instance.GetComponent<CGuiConfirmation>();
                confirmPanel.OpenConfirmationPanel(MessageID.MESS_deletegeosound, control,  DeleteGeoSound);
            }
            else
            {
                if (geoSound != null)
                {                  
                    CGeoSound.Instance.deleteGeoSound(geoSound.doi, DeleteGeoSoundDelegate);
                    geoSoundScrollPanel.RemoveControl(control.Parent);
                    UpdateScrollPanelPosition(geoSoundScrollPanel);
                }
            }
        }

        /// <summary>
        /// On success it flags the markers and re-lists history and favorites, which may still hold
        /// rows for the deleted item. The geo sound list is not re-listed; its row was already
        /// removed in DeleteGeoSound.
        /// </summary>
        void DeleteGeoSoundDelegate(string action, Dictionary<string, object> j)
        {
            if (guiError.CheckAndDisplayError(action) == false)
            {
                // refresh the wavepoint
                IxnoTor.Instance.GetComponent<CGuiGeoSound>().MarkerDirty = true;

                // refresh all containers showing a wavepoint doi
                CUserHistory.Instance.listUserHistory(bindUserHistory, geoHistoryControl);
                CUserFavorites.Instance.listUserFavorites(bindUserFavorites, geoFavoritesControl);
            }
        }

        #endregion

        /// <summary>
        /// Each opening starts with new CNavigControl instances and sends all five list requests
        /// before OpenPanel. Every panel fills itself in its own bind callback.
        /// </summary>
        public void OpenUserResourcesPanel()
        {
            CGeoSound geoSound = CGeoSound.Instance;
            CUserHistory userHistory = CUserHistory.Instance;
            CUserFavorites userFavorites = CUserFavorites.Instance;
            CUserContact userContact = CUserContact.Instance;
            CSoundCourse soundCourse = CSoundCourse.Instance;

            geoSoundControl = new CNavigControl();
            geoFavoritesControl = new CNavigControl();
            geoHistoryControl = new CNavigControl();
            geoSoundCourseControl = new CNavigControl();
            geoContactControl = new CNavigControl();

            geoSound.listUserGeoSound(ref geoSoundControl, null, bindUserGeoSound);
            userFavorites.listUserFavorites(bindUserFavorites, geoFavoritesControl);
            userHistory.listUserHistory(bindUserHistory, geoHistoryControl);
            userContact.listUserContact(bindUserContact, geoContactControl);
            soundCourse.listSoundCourse(ref geoSoundCourseControl, bindUserSoundCourse);
            
            if (OpenPanel())             
            {
                              
            }
        }



        #region UPDATE CONTROL

        /// <summary>
        /// Scans the rows in order and returns the first whose CDataMonoSoundCourse doi equals the
        /// given doi. It returns null when none match.
        /// </summary>
        dfControl SearchSoundCourseControl(dfScrollPanel scrollPanel, string doi)
        {
            for(int i = 0; i < scrollPanel.Controls.Count; i++)
            {            
                CDataMonoSoundCourse objectData = soundCourseScrollPanel.Controls[i].GetComponent<CDataMonoSoundCourse>();
           
                if (objectData.doi == doi)
                    return soundCourseScrollPanel.Controls[i];
            }
            return null;
        }

        /// <summary>
        /// Gives the row's data component the new item and rebuilds the label with the same
        /// date-prefix rule as the binder. The checkbox and the delete button are left as they
        /// were.
        /// </summary>
        void UpdateGeoSoundControl(dfControl control, CDataGeoSound geoSound)
        {
            if (control != null)
            {
                control.GetComponent<CDataMonoGeoSound>().Init<CDataGeoSound, CDataMonoGeoSound>(geoSound);
                string datePrefix = (geoSound.history_creationdate != string.Empty) ? (geoSound.history_creationdate + " - ") : string.Empty;
                control.Find<dfLabel>("GeoLabel").Text = datePrefix + geoSound.title;
            }
        }

        /// <summary>
        /// Gives a found sound course row its new data and title. A null control, meaning no
        /// matching row, does nothing.
        /// </summary>
        void UpdateSoundCourseControl(dfControl control, CDataSoundCourse soundCourse)
        {
            if (control != null)
            {
                control.GetComponent<CDataMonoSoundCourse>().Init<CDataSoundCourse, CDataMonoSoundCourse>(soundCourse);
                control.Find<dfLabel>("SoundCourseLabel").Text = soundCourse.title;
            }
        }

        #endregion
    }
}
