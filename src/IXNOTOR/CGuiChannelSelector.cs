/*
 * Runs the channel list dialog: it shows the channels and lets the user switch the current
 * channel, read a channel's description, and create or edit channels through a second panel.
 * OpenChannelSelectorPanel clears the list and asks CChannel for channels; bindListChannel then
 * builds one row per channel through bindChannels and createChannelEntry. Clicks come back as
 * GameEvents through DispatchEvent and are routed to selection, info display or the edit panel.
 * When the dialog is opened with a select delegate it acts as a picker: it drops the Public and
 * Private rows, the edit and add buttons, and hands the chosen row to the caller.
 * SetCurrentChanel, GoToHighlightChannel and StartGpsDelegate switch channels through server
 * callbacks that apply the channel's light, zoom, marker fade and tile provider to the map.
 */
using ProjNet.CoordinateSystems.Transformations;
using ProjNet.CoordinateSystems;
using UnityEngine;
using System.Collections.Generic;
using System;
using UnitySlippyMap;
using EVENTS;

namespace IXNOTOR
{
    public class CGuiChannelSelector : CGuiDialog
    {

        /// <summary>
        /// Prefab cloned for every list row; each clone is cast to dfPanel and must contain
        /// ChannelLabel and ChannelCheckbox, and may contain EditButton and ShowInfoArea.
        /// </summary>
        public dfControl ChannelListElementPrefab;
        /// <summary>
        /// Form used both to create a new channel and to update an existing one; Init hides it, and
        /// OpenEditChannelPanel picks the mode.
        /// </summary>
        public GameObject goEditChannelPanel;

        /// <summary>
        /// Null until EndInit runs, yet the local and highlight callbacks and the create form read
        /// it, so EndInit must come first.
        /// </summary>
        Map map;
        dfPanel mainPanel;
        dfScrollPanel channelScrollPanel;
        /// <summary>
        /// Non-null only while the dialog runs as a picker; bindChannels, SelectChannel and the add
        /// button all branch on it.
        /// </summary>
        ChannelSelectDelegate channelSelectDelegate;
        ChannelCloseDelegate channelCloseDelegate;
        dfScrollPanel parentScrollPanel;
        /// <summary>
        /// Vector2.zero means no position to restore; bindChannels applies a saved value once and
        /// then resets it to zero.
        /// </summary>
        Vector2 lastScrollPanelPosition = Vector2.zero;

        /// <summary>
        /// Text buffer for the IMGUI text area drawn in OnGUI, seeded by OpenEditChannelPanel.
        /// </summary>
        string tempEditedChannelDescription;
        /// <summary>
        /// Row data of the channel being edited, or null when the form was opened to create one;
        /// UpdateChannel takes its doi.
        /// </summary>
        CDataMonoChannel editedChannel;
        string lastDisplayedChannelDoi;
        /// <summary>
        /// Doi held before SetCurrentChanel overwrites it, and written back when getChannel reports
        /// an error.
        /// </summary>
        string previousChannelDoi;
        /// <summary>
        /// Row whose description is currently shown in the Description label.
        /// </summary>
        dfPanel lastDisplayedChannelControl;

        #region [ Properties ]

        private CChannel channel
        {
            get
            { return CChannel.Instance; }
        }

        #endregion


        #region [ Localization Function ]
        /// <summary>
        /// Maps control names in this panel to label IDs and sets the panel's language to French.
        /// </summary>
        private void InitLocalization()
        {
            currentLanguage[goPanel.name] = Language.fr;

            ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
            ListDfButtons[goPanel.name]["CloseButton"] = LabelID.CLOSE;

            ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
            ListDfLabels[goPanel.name]["Title"] = LabelID.CHANNELSTITLE;
            ListDfLabels[goPanel.name]["DescriptionTitle"] = LabelID.DESCRIPTION;
            ListDfLabels[goPanel.name]["NoChannelLabel"] = LabelID.NOCHANNEL;
        }
        #endregion


        #region [ Init ]

        /// <summary>
        /// Initialization function "called by UI Manager"
        /// </summary>
        public override void Init()
        {
            InitLocalization();

            goEditChannelPanel.SetActive(false);

            // Recomputes the edit form's layout whenever the camera helper reports an orientation
            // change.
            CGuiCameraHelper.Instance.OnOrientationChanged += () =>
            {
                computeSizeAndPosition(goEditChannelPanel);
            };

            mainPanel = goPanel.GetComponent<dfPanel>();
            channelScrollPanel = mainPanel.Find<dfScrollPanel>("ChannelScrollPanel");
            // Reads CurrentChannel.doi, so CChannel must already hold a current channel when Init
            // runs.
            lastDisplayedChannelDoi = CChannel.Instance.CurrentChannel.doi;
        }

        /// <summary>
        /// Initialization function "called explicitly"
        /// </summary>
        public void EndInit()
        {
            map = Map.Instance;
        }
        #endregion

        public void SetCurrentChanel(string channelDoi)
        {
            // The doi is stored before the switch so the current channel shows the requested doi
            // while the server call is pending; a failed fetch puts the previous one back.
            previousChannelDoi = CChannel.Instance.CurrentChannel.doi;
            CChannel.Instance.CurrentChannel.doi = channelDoi;
            // "Public" and "Private" are the doi values createChannelEntry gives the two built-in
            // rows; they switch locally, and any other doi is fetched from the server.
            switch (channelDoi)
            {
                case "Public":
                    CChannel.Instance.SetCurrentChannelToPublic();
                    break;
                case "Private":
                    CChannel.Instance.SetCurrentChannelToPrivate();
                    break;
                default:
                    channel.getChannel(channelDoi, SetCurrentChannelDelegate);
                    break;
            }
        }

        /// <summary>
        /// Callback for getChannel. Only the first channel of the list is applied, and an empty
        /// list falls back to the public channel; on error the old doi is restored and no fallback
        /// happens.
        /// </summary>
        private void SetCurrentChannelDelegate(List<CDataChannel> channels)
        {
            if (!CError.Instance.IsError("getChannel"))
            {
                if (channels.Count > 0)
                {
                    // The break right after the assignment means only the list's first element is
                    // used.
                    foreach (CDataChannel currentChannel in channels)
                    {
                        CChannel.Instance.CurrentChannel = currentChannel;

                        break;
                    }
                } else {
                    CChannel.Instance.SetCurrentChannelToPublic();
                }
                // An exception while applying map settings is logged, and lastDisplayedChannelDoi
                // keeps its old value when one of these steps fails.
                try {
                    Map.Instance.MapLight.GetComponent<Light>().intensity = (float)CChannel.Instance.CurrentChannel.lightintensity;
                    Map.Instance.ZoomTo(CChannel.Instance.CurrentChannel.zoomlevel);
					Marker.FadeDuration = (float)CChannel.Instance.CurrentChannel.balisecrossfade;
                    IxnoTor.Instance.setCurrentMapTileProvider(CChannel.Instance.CurrentChannel.osmbaseurl, CChannel.Instance.CurrentChannel.osmbasetoken, CChannel.Instance.CurrentChannel.tileImageExtension);

                    lastDisplayedChannelDoi = CChannel.Instance.CurrentChannel.doi;

                } catch(Exception e){
                    Debug.LogException(e);
                }
            }
            else
            {
                CChannel.Instance.CurrentChannel.doi = previousChannelDoi;
                guiError.OpenErrorPanel("getChannel");
            }
        }

        public void GoToHighlightChannel()
        {
            channel.getApplicationHighlightChannel(GoToHighlightChannelDelegate);
        }

        /// <summary>
        /// Runs once GPS start is reported. A false status does nothing. A coordinate equal to
        /// exactly 0 counts as no fix: for example lat 48.85 and lon 0 falls back to the highlight
        /// channel. Otherwise channels near the position are listed, with 500 as the distance
        /// argument.
        /// </summary>
        private void StartGpsDelegate(bool status){
            if(status){
                LocationInfo info = Input.location.lastData;
                float lat = info.latitude;
                float lon = info.longitude;
                if(lat == 0 || lon == 0){
                    channel.getApplicationHighlightChannel(GoToHighlightChannelDelegate);
                }else{
                    CChannel.Instance.listLocalChannel(lat, lon, 500d, GoToLocalChannelDelegate);
                }
            }
        }

        /// <summary>
        /// Callback for listLocalChannel. An error or an empty list falls back to the highlight
        /// channel. Otherwise the first channel becomes current, markers are freed, the map
        /// settings are applied, and MarkerDirty is raised last.
        /// </summary>
        private void GoToLocalChannelDelegate(List<CDataChannel> channels)
        {
            if (!CError.Instance.IsError("listChannel") && channels.Count > 0)
            {
                foreach (CDataChannel currentChannel in channels)
                {

                    CChannel.Instance.CurrentChannel = currentChannel;
                    lastDisplayedChannelDoi = currentChannel.doi;
                    break;
                }
                CGuiGeoSound geoSound = IxnoTor.Instance.GetComponent<CGuiGeoSound>();
                geoSound.FreeMarkers();

                map.MapLight.GetComponent<Light>().intensity = (float)CChannel.Instance.CurrentChannel.lightintensity;
                map.ZoomTo(CChannel.Instance.CurrentChannel.zoomlevel);
                Marker.FadeDuration = (float)CChannel.Instance.CurrentChannel.balisecrossfade;
                IxnoTor.Instance.setCurrentMapTileProvider(CChannel.Instance.CurrentChannel.osmbaseurl, CChannel.Instance.CurrentChannel.osmbasetoken, CChannel.Instance.CurrentChannel.tileImageExtension);

                // A latitude of 0 counts as a channel without a position; only channels with one
                // toggle GPS here.
                if (CChannel.Instance.CurrentChannel.latitude != 0)
                {
                    CGui.loc.ToggleGPS();
                }
                geoSound.MarkerDirty = true;
            }
            else
            {
                channel.getApplicationHighlightChannel(GoToHighlightChannelDelegate);
            }
        }
        /// <summary>
        /// The error key checked here and the one the panel opens below must match what CChannel
        /// pushes. An empty list changes nothing and shows no error.
        /// </summary>
        private void GoToHighlightChannelDelegate(List<CDataChannel> channels)
        {
            if (!CError.Instance.IsError("getApplicationHighlightChannel"))
            {
                if (channels.Count > 0)
                {
                    foreach (CDataChannel currentChannel in channels)
                    {
                        CChannel.Instance.CurrentChannel = currentChannel;
                        lastDisplayedChannelDoi = currentChannel.doi;
                        break;
                    }
                    CGuiGeoSound geoSound = IxnoTor.Instance.GetComponent<CGuiGeoSound>();
                    geoSound.FreeMarkers();

                    // Copies the channel manager's isSynchro flag into the static
                    // Marker.WaitSynchro before the markers are rebuilt.
                    Marker.WaitSynchro = CChannel.Instance.isSynchro;

                    map.MapLight.GetComponent<Light>().intensity = (float)CChannel.Instance.CurrentChannel.lightintensity;
                    map.ZoomTo(CChannel.Instance.CurrentChannel.zoomlevel);
                    Marker.FadeDuration = (float)CChannel.Instance.CurrentChannel.balisecrossfade;
                    IxnoTor.Instance.setCurrentMapTileProvider(CChannel.Instance.CurrentChannel.osmbaseurl, CChannel.Instance.CurrentChannel.osmbasetoken, CChannel.Instance.CurrentChannel.tileImageExtension);

                    if (CChannel.Instance.CurrentChannel.latitude != 0)
                    {
                        // JumpToPosition takes longitude first, then latitude.
                        IxnoTor.Instance.GetComponent<CLocation>().JumpToPosition(CChannel.Instance.CurrentChannel.longitude, CChannel.Instance.CurrentChannel.latitude);
                    }

                    geoSound.MarkerDirty = true;

                    // The two application flags optionally open the left menu and this channel's
                    // detail panel once the switch is done.
                    if (CApplication.isAutoOpenLeftMenu)
                    {
                        CEvents.instance.Raise(new GameEvent(GameEventType.Open, typeof(CGuiLeftMenu).Name));
                    }
                    if (CApplication.isAutoOpenChannelPanel)
                    {
                        CGuiFlatChannel.Instance.OpenChannelPanel(CChannel.Instance.CurrentChannel);
                    }

                }
                
            }
            else
            {
                guiError.OpenErrorPanel("getApplicationHighlightChannel");
            }
        }


        #region [ GUI CALLBACK ]
        /// <summary>
        /// Handles only events whose target equals this class name. e.control is the clicked
        /// control, and its Parent is the row that carries CDataMonoChannel.
        /// </summary>
        public override void DispatchEvent(GameEvent e)
        {
            if (e.target == GetType().Name)
            {
                switch (e.gameEvent)
                {
                    case GameEventType.Open:
                        OpenChannelSelectorPanel();
                        break;
                    case GameEventType.Close:
                        CloseChannelSelectorPanel();
                        break;
                    case GameEventType.SelectChannel:
                        SelectChannel(e.control);
                        break;
                    case GameEventType.ShowChannelInfo:
                        ShowChannelInfo(e.control);
                        break;
                    case GameEventType.CreateChannel:
                        CreateChannel();
                        break;
                    case GameEventType.UpdateChannel:
                        UpdateChannel();
                        break;
                    case GameEventType.OpenEditChannel:
                        OpenEditChannelPanel(e.control);
                        break;
                    case GameEventType.CloseEditChannel:
                        CloseEditChannelPanel();
                        break;
                        
                }
            }
        }

        /// <summary>
        /// Builds a row for a built-in channel that has no server record: the data is made locally
        /// with timeline false, and its edit button is disabled.
        /// </summary>
        void createChannelEntry(string doi, string title, string description, ref dfScrollPanel scrollPanel, dfControl prefab, int rank)
        {

            dfPanel newEntry = Instantiate(prefab) as dfPanel;

            CDataChannel dataChannel = new CDataChannel();
            dataChannel.doi = doi;
            dataChannel.title = title;
            dataChannel.description = description;
            dataChannel.timeline = false;

            newEntry.gameObject.AddComponent<CDataMonoChannel>().Init<CDataChannel, CDataMonoChannel>(dataChannel);
            scrollPanel.AddControl(newEntry);
            dfSlicedSprite editButton = newEntry.Find<dfSlicedSprite>("EditButton");
            if (editButton != null)
            {
                editButton.enabled = false;
            }
                
            newEntry.ZOrder = rank;
            // The row fills the panel minus its horizontal padding: with width 400 and padding of
            // 10 on each side, the row is 380 wide.
            newEntry.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;
            newEntry.Find<dfLabel>("ChannelLabel").Text = dataChannel.title;

            dfCheckbox checkbox = newEntry.Find<dfCheckbox>("ChannelCheckbox");
            // ignoreEvents is true only while IsChecked is set from code, and it is cleared right
            // after.
            checkbox.GetComponent<CButton>().ignoreEvents = true;
            // The row matching the current channel's doi is checked, and its description fills the
            // Description label.
            if (CChannel.Instance.CurrentChannel.doi == doi)
            {
                checkbox.IsChecked = true;
                mainPanel.Find<dfLabel>("Description").Text = description;
                lastDisplayedChannelControl = newEntry;
            }
            else
            {
                checkbox.IsChecked = false;
            }
            checkbox.GetComponent<CButton>().ignoreEvents = false;
        }

        /// <summary>
        /// Fills the panel with the channel rows. In normal mode Public gets rank 1 and Private
        /// rank 2, and Private is added only for a connected user. Server channels then take ZOrder
        /// from 3 upward, so three channels get 3, 4 and 5. Does nothing when scrollPanel is null.
        /// </summary>
        private void bindChannels(ref List<CDataChannel> channels, ref dfScrollPanel scrollPanel, dfControl prefab)
        {
            if (scrollPanel != null)
            {
                if (channelSelectDelegate == null)
                {
                    createChannelEntry("Public", CLabel.getLabel(LabelID.PublicChannel), CLabel.getLabel(LabelID.PublicChannelInfo), ref scrollPanel, prefab, 1);
                    if(CUser.Instance.IsConnected)
                        createChannelEntry("Private", CLabel.getLabel(LabelID.PrivateChannel), CLabel.getLabel(LabelID.PrivateChannelInfo), ref scrollPanel, prefab, 2);
                }

                int rank = 3;
                foreach (CDataChannel dataChannel in channels)
                {

                    dfPanel newEntry = Instantiate(prefab) as dfPanel;

                    newEntry.gameObject.AddComponent<CDataMonoChannel>().Init<CDataChannel, CDataMonoChannel>(dataChannel);
                    scrollPanel.AddControl(newEntry);

                    newEntry.ZOrder = rank++;
                    newEntry.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;
                    newEntry.Find<dfLabel>("ChannelLabel").Text = dataChannel.title;

                    dfSlicedSprite editButton = newEntry.Find<dfSlicedSprite>("EditButton");
                    if (channelSelectDelegate == null)
                    {
                        if (editButton != null)
                        {
                            // The edit button is enabled only for a connected user who owns the
                            // channel, and only outside picker mode.
                            if (CUser.Instance.IsConnected == true && CUserRights.IsOwner(dataChannel))
                            {
                                editButton.enabled = true;
                            }
                            else
                            {
                                editButton.enabled = false;
                            }
                        }
                    }
                    else
                    {
                        editButton.enabled = false;
                    }

                    dfCheckbox checkbox = newEntry.Find<dfCheckbox>("ChannelCheckbox");
                    checkbox.GetComponent<CButton>().ignoreEvents = true;
                    if (CChannel.Instance.CurrentChannel.doi == dataChannel.doi)
                    {
                        checkbox.IsChecked = true;
                        mainPanel.Find<dfLabel>("Description").Text = dataChannel.description;
                        lastDisplayedChannelControl = newEntry;
                    }else {
                        checkbox.IsChecked = false;
                    }
                    checkbox.GetComponent<CButton>().ignoreEvents = false;
                }

                // Reset runs after all rows are added. The saved position is then applied to
                // channelScrollPanel, which is the panel that bindListChannel passes in.
                scrollPanel.Reset();

                if (lastScrollPanelPosition != Vector2.zero)
                {
                    channelScrollPanel.ScrollPosition = lastScrollPanelPosition;
                    lastScrollPanelPosition = Vector2.zero;
                }
            }
        }

        /// <summary>
        /// Callback for listChannel; when CheckAndDisplayError reports an error for listChannel, no
        /// rows are built.
        /// </summary>
        private void bindListChannel(List<CDataChannel> channels)
        {
            if (!guiError.CheckAndDisplayError("listChannel"))
            {
                bindChannels(ref channels, ref channelScrollPanel, ChannelListElementPrefab);
            }
        }

        #endregion

        /// <summary>
        /// While the edit form is active, draws an IMGUI TextArea over the screen rect of the
        /// BindEdit_description textbox. Each pass copies its text into that textbox, so
        /// BindEditData reads the typed text. A focused text area takes focus away from the title
        /// textbox. GameObject.Find runs on every OnGUI call, so an active object with that name
        /// must exist.
        /// </summary>
        void OnGUI()
        {
            if (goEditChannelPanel.activeInHierarchy)
            {
                dfPanel editesChannelPanel = goEditChannelPanel.GetComponent<dfPanel>();

                Transform myTextBind = GameObject.Find("BindEdit_description").transform;

                GUI.SetNextControlName("InformationTextArea");
                tempEditedChannelDescription = GUI.TextArea((myTextBind.GetComponent<dfTextbox>()).GetScreenRect(), tempEditedChannelDescription);
                myTextBind.GetComponent<dfTextbox>().Text = tempEditedChannelDescription;
                if (GUI.GetNameOfFocusedControl() == "InformationTextArea")
                {
                    editesChannelPanel.Find<dfTextbox>("BindEdit_title").Unfocus();
                }
                
            }
        }

        /// <summary>
        /// Reads the form into a fresh CDataChannel but takes the doi from editedChannel, so it
        /// needs the form to have been opened from an existing row.
        /// </summary>
        private void UpdateChannel()
        {
            dfPanel editesChannelPanel = goEditChannelPanel.GetComponent<dfPanel>();

            CDataChannel cEditedChannel = new CDataChannel();
            CData.BindEditData<CDataChannel>(ref editesChannelPanel, cEditedChannel);

            cEditedChannel.doi = editedChannel.doi;

            dfCheckbox published = editesChannelPanel.Find<dfCheckbox>("PublishedCheckbox");
            cEditedChannel.published = published.IsChecked;

			CChannel.Instance.updateChannel(cEditedChannel, updateChannelDelegate);

        }

        /// <summary>
        /// On success it keeps the scroll position, rebuilds the list from the server and closes
        /// the form; on error the form stays open.
        /// </summary>
        private void updateChannelDelegate(Dictionary<string, object> j)
        {
            if (!guiError.CheckAndDisplayError("updateChannel"))
            {
                lastScrollPanelPosition = channelScrollPanel.ScrollPosition;
                clearScrollPanel(channelScrollPanel);
                channel.listChannel(bindListChannel);
                ClosePanel(goEditChannelPanel);
            }
        }

        /// <summary>
        /// Same form read as UpdateChannel but with no doi, so the server creates a new channel.
        /// </summary>
        private void CreateChannel()
        {
            dfPanel editesChannelPanel = goEditChannelPanel.GetComponent<dfPanel>();

            CDataChannel cEditedChannel = new CDataChannel();
            CData.BindEditData<CDataChannel>(ref editesChannelPanel, cEditedChannel);

            dfCheckbox published = editesChannelPanel.Find<dfCheckbox>("PublishedCheckbox");
            cEditedChannel.published = published.IsChecked;

            CChannel.Instance.createChannel(cEditedChannel, createChannelDelegate);
        }

        private void createChannelDelegate(Dictionary<string, object> j)
        {
            if (!guiError.CheckAndDisplayError("createChannel"))
            {
                // A new channel resets the scroll position to zero, so the rebuilt list is not
                // scrolled back.
                lastScrollPanelPosition = Vector2.zero;
                clearScrollPanel(channelScrollPanel);
                channel.listChannel(bindListChannel);
                ClosePanel(goEditChannelPanel);
            }
        }

        /// <summary>
        /// The clicked control's parent row decides the mode. A row with CDataMonoChannel opens the
        /// form in update mode with that channel's data. Without one, the form opens in create
        /// mode, prefilled with the map centre. Fields are bound only when OpenPanel returns true.
        /// </summary>
        private void OpenEditChannelPanel(dfControl control)
        {
            editedChannel = control.Parent.GetComponent<CDataMonoChannel>();

            dfPanel editesChannelPanel = goEditChannelPanel.GetComponent<dfPanel>();
            if (OpenPanel(goEditChannelPanel))
            {

                dfCheckbox published = editesChannelPanel.Find<dfCheckbox>("PublishedCheckbox");

                if (editedChannel != null)
                {

                    tempEditedChannelDescription = editedChannel.description;

                    CDataMono.BindEditData<CDataMonoChannel>(editedChannel, ref editesChannelPanel);

                    published.IsChecked = editedChannel.published;

                    editesChannelPanel.Find<dfButton>("CreateButton").enabled = false;
                    editesChannelPanel.Find<dfButton>("UpdateButton").enabled = true;
                }
                else
                {
                    tempEditedChannelDescription = string.Empty;
                    CDataChannel newChannel = new CDataChannel();

                    // CenterWGS84 holds longitude at index 0 and latitude at index 1; rounding to
                    // 7 decimals turns 2.35222219 into 2.3522222.
                    double[] position = map.CenterWGS84;
                    newChannel.latitude = Math.Round(position[1],7);
                    newChannel.longitude = Math.Round(position[0],7);

                    CData.BindEditData<CDataChannel>(newChannel, ref editesChannelPanel);

                    published.IsChecked = false;

                    editesChannelPanel.Find<dfButton>("CreateButton").enabled = true;
                    editesChannelPanel.Find<dfButton>("UpdateButton").enabled = false;
                }
            }
        }
        public void CloseEditChannelPanel()
        {
            ClosePanel(goEditChannelPanel);
        }

        /// <summary>
        /// In picker mode the chosen row goes to the caller and the dialog stays open. Otherwise
        /// the row is copied into CurrentChannel, its doi is stored under the PlayerPrefs key
        /// "Channel", markers are freed and marked dirty, the map jumps to the channel if its
        /// latitude is not 0, and the dialog closes.
        /// </summary>
        private void SelectChannel(dfControl control)
        {
            CDataMonoChannel channelData = control.Parent.GetComponent<CDataMonoChannel>();
            if (channelData != null)
            {
                if (channelSelectDelegate != null)
                {
                    channelSelectDelegate(channelData);
                }
                else
                {
                    CChannel.Instance.CurrentChannel = new CDataChannel().Init<CDataMonoChannel, CDataChannel>(channelData);
                    PlayerPrefs.SetString("Channel", CChannel.Instance.CurrentChannel.doi);
                    PlayerPrefs.Save();

                    CGuiGeoSound geoSound = IxnoTor.Instance.GetComponent<CGuiGeoSound>();
                    geoSound.FreeMarkers();
                    IxnoTor.Instance.GetComponent<CLocation>().MoveUserManually();

                    if (CChannel.Instance.CurrentChannel.latitude != 0)
                    {
                        IxnoTor.Instance.GetComponent<CLocation>().JumpToPosition(CChannel.Instance.CurrentChannel.longitude, CChannel.Instance.CurrentChannel.latitude);
                    }

                    geoSound.MarkerDirty = true;

                    CloseChannelSelectorPanel();
                }
            }
        }

        /// <summary>
        /// Shows the clicked row's description and tints its ShowInfoArea white with alpha 39 out
        /// of 255.
        /// </summary>
        private void ShowChannelInfo(dfControl control)
        {
            CDataMonoChannel channelData = control.Parent.GetComponent<CDataMonoChannel>();
            if (channelData != null)
            {
                lastDisplayedChannelControl = control.Parent.GetComponent<dfPanel>();

                dfButton clickablePanel = lastDisplayedChannelControl.Find<dfButton>("ShowInfoArea");
                clickablePanel.Color = new Color32(255, 255, 255, 39);

                mainPanel.Find<dfLabel>("Description").Text = channelData.description;
            }
        }

        /// <summary>
        /// Opens in normal mode: no picker delegate and no close delegate.
        /// </summary>
        public void OpenChannelSelectorPanel()
        {
            OpenChannelSelectorPanel(null, null, null);
        }
        /// <summary>
        /// Passing a select delegate turns the dialog into a picker until the next open replaces
        /// the delegates.
        /// </summary>
        public void OpenChannelSelectorPanel(dfScrollPanel scrollPanel, ChannelSelectDelegate selectDelegate, ChannelCloseDelegate closeDelegate)
        {
            parentScrollPanel = scrollPanel;
            channelSelectDelegate = selectDelegate;
            channelCloseDelegate = closeDelegate;

            // Clears the list before the asynchronous fetch so that entries are not duplicated
            // when the panel is opened again; a cleanup still pending from a close is cancelled.
            CancelInvoke("doPanelCleanUp");
            doPanelCleanUp();

            channel.listChannel(bindListChannel);

            OpenPanel();


            dfButton addButton = mainPanel.Find<dfButton>("AddButton");
            // The add button is available only to pro users and only outside picker mode.
            if (channelSelectDelegate == null) {
                addButton.enabled = CUser.Instance.isUserPro;
            } else {
                addButton.enabled = false;
            }
        }

        /// <summary>
        /// The caller's close delegate, if any, runs before the close is scheduled.
        /// </summary>
        public void CloseChannelSelectorPanel()
        {
            if (channelCloseDelegate != null)
            {
                channelCloseDelegate();
            }
            // The list is cleared one second later so it stays visible during the close animation;
            // reopening within that second cancels it.
            Invoke("doPanelCleanUp", 1.0f);
            ClosePanel(null);
        }
        /// <summary>
        /// Shared by open and delayed close: empties the rows and the Description label.
        /// </summary>
        private void doPanelCleanUp(){
            clearScrollPanel(channelScrollPanel);
            mainPanel.Find<dfLabel>("Description").Text = string.Empty;
        }
    }
}
