/*
 * Shows a detail panel for a single channel and keeps that channel for the Facebook share event.
 * Init stores the component as a static Instance, so Instance stays null until Init runs. The
 * panel can be opened from a clicked row, from a CDataChannel or from a CDataMonoChannel; the mono
 * form is copied into a CDataChannel first. populateChannelPanel binds the fields, sets the title,
 * resets the scroll and loads the picture sized to its sprite.
 */
using UnityEngine;
using System.Collections.Generic;
using EVENTS;

namespace IXNOTOR
{
    public class CGuiFlatChannel : CGuiDialog
    {
        /// <summary>
        /// For easier access
        /// </summary>
        static private CGuiFlatChannel _instance = null;
        /// <summary>
        /// The setter is empty, so only Init assigns _instance.
        /// </summary>
        static public CGuiFlatChannel Instance
        {
            get { return _instance; }
            private set { }
        }

        /// <summary>
        /// The main panel
        /// </summary>
        private dfPanel panel;

        /// <summary>
        /// Last channel shown; the share event reads it, and it is null before the first open.
        /// </summary>
        private CDataChannel currentChannel;

        #region [ Localization Function ]
        private void InitLocalization()
        {
            currentLanguage[goPanel.name] = Language.fr;

            ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
            ListDfButtons[goPanel.name]["CloseWindow"] = LabelID.BACK;

            ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
            ListDfLabels[goPanel.name]["HeaderTitle"] = LabelID.CHANNEL;
        }
        #endregion

        #region [ Init ]
        public override void Init()
        {
            InitLocalization();
            _instance = this;

            panel = goPanel.GetComponent<dfPanel>();
        }

        #endregion


        public override void DispatchEvent(GameEvent e)
        {
            if (e.target == GetType().Name)
            {
                switch (e.gameEvent)
                {
                    case GameEventType.Open:
                        OpenChannelPanel(e.control);
                        break;
                    case GameEventType.Close:
                        CloseChannelPanel();
                        break;
                    case GameEventType.ShareOnFaceBook:
                        // Trigger Facebook sharing of current channel
                        CSocialSharer.ShareChannelOnFacebook(this.currentChannel);
                        break;

                }
            }
        }

        private void populateChannelPanel(CDataChannel channel)
        {
            this.currentChannel = channel;

            CData.BindData<CDataChannel>(channel, ref panel);

            dfLabel headerTitle = panel.Find<dfLabel>("HeaderTitle");
            headerTitle.Text = channel.title;

            dfScrollPanel scrollPanel = panel.Find<dfScrollPanel>("Scroll Panel");
            scrollPanel.Reset();

            dfWebSprite myWebSprite = panel.Find<dfWebSprite>("Bind_picture");
           
            // A channel with a picture requests a URL sized to the sprite's width and height; one
            // without a picture shows the sprite's loading image.
            if (channel.hasPicture)
            {
                string url = WebController.GetChannelPictureURL(channel.doi, (int)myWebSprite.Width, (int)myWebSprite.Height);
                myWebSprite.URL = url;
            }else{
                myWebSprite.Texture = myWebSprite.LoadingImage;
            }
        }

        private void populateChannelPanel(CDataMonoChannel channel)
        {
            CDataChannel channelData = new CDataChannel().Init<CDataMonoChannel, CDataChannel>(channel);
            populateChannelPanel(channelData);
        }

        public void OpenChannelPanel(dfControl control)
        {
            // A row without CDataMonoChannel yields null, and the overload called next then opens
            // nothing.
            CDataMonoChannel channelData = control.Parent.GetComponent<CDataMonoChannel>();
            OpenChannelPanel(channelData);
        }
        public void OpenChannelPanel(CDataChannel data)
        {
            // A null channel leaves the panel closed.
            if (data != null)
            {
                OpenPanel();
                populateChannelPanel(data);
            }
        }

        public void OpenChannelPanel(CDataMonoChannel data)
        {
            if (data != null)
            {
                OpenPanel();
                populateChannelPanel(data);
            }
        }
        public void CloseChannelPanel()
        {
            ClosePanel(null);
        }
    }
}
