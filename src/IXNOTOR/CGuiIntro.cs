/*
 * Drives the intro panel, which switches its text between an on-site GPS mode and a map mode. Init
 * must run first: it registers localization, publishes the instance, caches the content label and
 * both mode buttons, and subscribes to game events. Events addressed to this class name then open
 * or close the panel or flip the mode, which restyles both buttons and swaps the text.
 */
using UnityEngine;
using System.Collections.Generic;
using EVENTS;

namespace IXNOTOR
{
	public class CGuiIntro : CGuiDialog
	{
		#region implemented abstract members of CGuiPanel
		/// <summary>
		/// Set by Init; Instance returns null until then, and its setter ignores assignments.
		/// </summary>
		static CGuiIntro _instance;
		private dfRichTextLabel introContent;
		private dfLabel gpsButton;
		private dfLabel mapButton;
		
		private Color white = new Color(1f, 1f, 1f);
		private Color black = new Color(0f, 0f, 0f);
		
		public static CGuiIntro Instance
		{
			get{ return _instance; }
			private set{}
		}
		
		private void InitLocalization()
		{
			this.currentLanguage[goPanel.name] = Language.en;

			this.ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
						
			this.ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
			this.ListDfLabels[goPanel.name]["IntroTitle"] = LabelID.INTRO_PANELTITLE;
			
			this.ListDfRichLabels[goPanel.name] = new Dictionary<string, LabelID>();
			this.ListDfRichLabels[goPanel.name]["IntroContent"] = LabelID.INTRO_CONTENT_FROMHOME;
		}
		
		private bool isGPSMode = false;
		/// <summary>
		/// The buttons act as a toggle: the selected one gets the "on" sprite and black text, the
		/// other the "off" sprite and white text.
		/// </summary>
		private void setGPSMode(bool gpsMode)
		{			
			if(gpsMode)
			{
				this.gpsButton.BackgroundSprite = "bouton-left-on";
				this.gpsButton.Color = this.black;
				this.mapButton.BackgroundSprite = "bouton-right-off";		
				this.mapButton.Color = this.white;
				this.introContent.Text = CTextResources.Instance.getLabel(LabelID.INTRO_CONTENT_INSITU);
			}
			else
			{
				this.gpsButton.BackgroundSprite = "bouton-left-off";
				this.gpsButton.Color = this.white;
				this.mapButton.BackgroundSprite = "bouton-right-on";	
				this.mapButton.Color = this.black;
			
				this.introContent.Text = CTextResources.Instance.getLabel(LabelID.INTRO_CONTENT_FROMHOME);
			}
			this.isGPSMode = gpsMode;
		}
		
		public override void Init ()
		{
			this.InitLocalization();
			_instance = this;
			this.GestureEnabled = false;
			//init intro content
			dfPanel panel = goPanel.GetComponent<dfPanel>();
			introContent = panel.Find<dfRichTextLabel>("IntroContent");

			gpsButton = panel.Find<dfLabel>("SetGpsMode");
			mapButton = panel.Find<dfLabel>("SetMapMode");
			
			// Without this subscription the Open, Close and mode events below never reach the
			// panel.
			CEvents.instance.AddListener<GameEvent>(this.DispatchEvent);
		}
		
		public void DispatchEvent(GameEvent e)
		{
			if(e.target == this.GetType().Name)
			{
				switch(e.gameEvent)
				{
				case GameEventType.Open:
					this.OpenPanel();
					break;
				case GameEventType.Close:
					this.ClosePanel(null);
					break;
				case GameEventType.SetGPSMode:
					this.setGPSMode(true);
					break;
				case GameEventType.SetMapMode:
					this.setGPSMode(false);
					break;
				
				}
			}
		}
		
		#endregion
	}
}
