/*
 * Lays out the header bar, shows the current channel's title on every frame, and manages the
 * slide-out channel list. Opening the list sends Close to the footer, raises the map input level
 * and requests the channels; the callback then fills the scroll panel with optional
 * application-info rows and one clickable row per channel. Closing lowers the input level and
 * plays the Hide tween, and endTweening deactivates the panel once the tween length plus 0.5 s has
 * passed. While the Show or Hide tween plays, the _tweening guard makes ToggleChannelListPanel
 * ignore further calls. GameEvents whose target is this type's name can close the list or open a
 * channel panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EVENTS;

namespace IXNOTOR
{
	/// <summary>
	/// Header bar showing the current channel title, with a slide-out channel list that raises
	/// IxnoTor.MapInputLevel while it is open.
	/// </summary>
	public class CLayoutHeader : CGuiLayout
	{
		public dfLabel guiDisplayChannel;

		public dfPanel ChannelListPanel = null;
		public dfPanel ChannelListElementPrefab = null;
		
		public dfControl ApplicationInfoLogoTitlePrefab;
		public dfControl ApplicationInfoDescriptionPrefab;

		private bool channelListPanelDisplayed = false;
		/// <summary>
		/// Set true while a Show or Hide tween runs so that repeated toggles are ignored;
		/// endTweening clears it, or it is cleared at once when no tween is found.
		/// </summary>
		private bool _tweening = false;

		private dfSlicedSprite mainPanel;

		// Use this for initialization
		void Start()
		{
			// Matched by RemoveListener in OnDestroy.
			CEvents.instance.AddListener<GameEvent>(DispatchEvent);

			mainPanel = this.gameObject.GetComponent<dfSlicedSprite>();
			mainPanel.ZOrder = 49;
			// Keeps an 8 px margin on each side: a 800 px wide sprite becomes 784 px wide, placed
			// at (8, 8), with a fixed height of 48.
			mainPanel.RelativePosition = new Vector2 (8, 8);
			mainPanel.Width = mainPanel.Width - 16 ;
			mainPanel.Height = 48;
			// The list starts hidden; ToggleChannelListPanel activates it.
			ChannelListPanel.gameObject.SetActive(false);
		}

		void OnDestroy()
		{
			CEvents.instance.RemoveListener<GameEvent>(DispatchEvent);
		}
		
		/// <summary>
		/// Old rows are cleared first and the rows are added later by populateChannelListDelegate,
		/// once listChannel calls it back.
		/// </summary>
		private void populateChannelList()
		{
			dfScrollPanel scroll = ChannelListPanel.Find<dfScrollPanel>("ChannelScrollPanel");

			// clear existing content
			CGuiDialog.clearScrollPanel( scroll );

			CChannel.Instance.listChannel(populateChannelListDelegate);

		}
			
		/// <summary>
		/// Because the callback may arrive after the list was closed, it stops if the scroll panel
		/// is missing or inactive, or if an error was shown for "listChannel".
		/// </summary>
		void populateChannelListDelegate(List<CDataChannel> channels)
		{
			dfScrollPanel scroll = ChannelListPanel.Find<dfScrollPanel>("ChannelScrollPanel");

			if (scroll == null || !scroll.isActiveAndEnabled)
			{
				return;
			}

			if (IxnoTor.Instance.GetComponent<CGuiError>().CheckAndDisplayError("listChannel"))
				return;

			// Running ZOrder keeps rows in insertion order. With extra info on and three channels:
			// logo 0, description 1, channels 2 to 4.
			int orderControl = 0;

			// add applicationInfo "fixed" controls
			scroll.SuspendLayout();

			if (IxnoTor.Instance.layoutHeaderExtraInfo)
			{
				// add a Logo in the list 
				var icon = UnityEngine.Object.Instantiate(ApplicationInfoLogoTitlePrefab) as dfPanel;
				scroll.AddControl(icon);
				icon.ZOrder = orderControl++;
				// Every row fills the scroll panel's width minus its horizontal padding.
				icon.Width = scroll.Width- scroll.ScrollPadding.horizontal;
				
				// retrieve application icon menu image
				dfLabel iconLabel = icon.Find<dfLabel>("Bind_title");

				iconLabel.Text = CApplication.CurrentApplication.title;
				
				var iconMenu = icon.Find<dfWebSprite>("IconMenu");
				if (iconMenu != null)
				{
					iconMenu.enabled = true;
					var iconMenuURL = WebController.GetApplicationIconMenuURL(CApplication.CurrentApplication.doi, (int)iconMenu.Width, (int)iconMenu.Height);
					if (iconMenu.URL != iconMenuURL)
					{
						iconMenu.URL = iconMenuURL;
					}
				}

				// add a short version of Application description
				var desc = UnityEngine.Object.Instantiate(ApplicationInfoDescriptionPrefab) as dfLabel;
				scroll.AddControl(desc);
				desc.ZOrder = orderControl++;
				desc.Width = scroll.Width- scroll.ScrollPadding.horizontal;
				desc.Text = CApplication.CurrentApplication.description;
			}

			// populate with data
			foreach (var channel in channels)
			{
				dfPanel item = UnityEngine.Object.Instantiate(ChannelListElementPrefab) as dfPanel;
				// Attaches the channel data to the row so that SelectChannel can read it back from
				// the clicked control.
				item.gameObject.AddComponent<CDataMonoChannel> ().Init( channel );

				scroll.AddControl(item);
				item.ZOrder = orderControl++;
				item.Width = scroll.Width-scroll.ScrollPadding.horizontal;
				
				dfLabel title = item.Find<dfLabel>("Title");
				title.Text = channel.title;
				
				dfLabel subTitle = item.Find<dfLabel>("SubTitle");
				subTitle.Text = channel.subtitle;

				var picture = item.Find<dfWebSprite>("Picture");
				if (channel.hasPicture)
				{
					var pictureURL = WebController.GetChannelPictureURL(channel.doi, (int)picture.Width, (int)picture.Height);
					picture.URL = pictureURL;
				}
				else
				{
					// Channels without a picture show the sprite's loading image instead of
					// fetching a URL.
					picture.Texture = picture.LoadingImage;
				}

				// The prefab's binding is redirected to this component's SelectChannel. It is
				// unbound before the target changes and bound again afterwards.
				dfEventBinding evtBind = item.GetComponent<dfEventBinding>();
				evtBind.Unbind();
				evtBind.DataTarget.Component = this;
				evtBind.DataTarget.MemberName = "SelectChannel";
				evtBind.Bind();
			}

			scroll.ResumeLayout();
		}
		
		public void ToggleChannelListPanel()
		{
			if (_tweening)
			{
				return;
			}

			_tweening = true;

			dfTweenComponentBase tween;

			if (channelListPanelDisplayed)
			{
				tween = this.ChannelListPanel.GetComponents<dfTweenComponentBase>().FirstOrDefault(i => i.TweenName == "Hide");
				// Undoes the increment made when the list opened.
				IxnoTor.MapInputLevel--;
			}
			else
			{
				// Sends Close to the footer before the list slides in.
				CEvents.instance.Raise(new GameEvent(GameEventType.Close, typeof(CLayoutFooter).Name ));
				mainPanel.ZOrder = 49;
				this.ChannelListPanel.gameObject.SetActive(true);
				IxnoTor.MapInputLevel++;
				ChannelListPanel.Width = mainPanel.Width ;
				tween = this.ChannelListPanel.GetComponents<dfTweenComponentBase>().FirstOrDefault(i => i.TweenName == "Show");
				populateChannelList();
			}

			// Flipped before the tween finishes, so endTweening sees the new state.
			channelListPanelDisplayed = !channelListPanelDisplayed;

			if (tween != null)
			{
				// wait tween end to own blocks input
				Invoke("endTweening", (tween.Length + 0.5f));
				tween.Play();
			}
			else
			{
				_tweening = false;
			}
		}
		
		void endTweening()
		{
			_tweening = false;

			if (!channelListPanelDisplayed)
			{
				ChannelListPanel.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Used for Close events: it does nothing if the list is already closed, and it does not
		/// check _tweening.
		/// </summary>
		void closeChannelListPanel()
		{
			if (channelListPanelDisplayed)
			{
				var tween = this.ChannelListPanel.GetComponents<dfTweenComponentBase>().FirstOrDefault(i => i.TweenName == "Hide");
				channelListPanelDisplayed = false;
				IxnoTor.MapInputLevel--;

				if (tween != null)
				{
					// wait tween end to own blocks input
					Invoke("endTweening", (tween.Length + 0.5f));
					tween.Play();
				}
				else
				{
					_tweening = false;
				}
			}
		}

		/// <summary>
		/// Stops the footer playlist, switches channel, then toggles; because rows can only be
		/// clicked while the list is open, the toggle closes it.
		/// </summary>
		public void SelectChannel( dfControl control, dfMouseEventArgs mouseEvent  )
		{
			CDataMonoChannel channel = control.GetComponent<CDataMonoChannel>();
			CEvents.instance.Raise(new GameEvent(GameEventType.StopPlayList, typeof(CLayoutFooter).Name ));
			CChannel.Instance.SetCurrentChannel(channel, false);
			ToggleChannelListPanel();
		}
		        
		void updateChannelInfo()
		{
			if (guiDisplayChannel != null)
			{
				guiDisplayChannel.Text = CChannel.Instance.GetCurrentChannelTitle(true);
			}
		}

		/// <summary>
		/// Only events whose target equals this type's name are handled.
		/// </summary>
		public void DispatchEvent(GameEvent e)
		{
			if (e.target == this.GetType ().Name) {
				switch (e.gameEvent) {
				case GameEventType.OpenChannelPanel:
					CGuiFlatChannel.Instance.OpenChannelPanel( e.control );
					break;
				case GameEventType.Close:
					closeChannelListPanel ();
					break;
				}
			}
		}

		// Update is called once per frame
		public void Update()
		{
			// The title is refreshed from CChannel on every frame.
			updateChannelInfo();
		}

	}
}
