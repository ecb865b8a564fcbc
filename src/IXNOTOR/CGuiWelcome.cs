/*
 * Runs the welcome panel, where the user picks a language before moving on. Init registers
 * localization, publishes the static instance, subscribes to game events and caches the language
 * dropdown. Picking a language loads the new text resources and, once they are ready, refreshes
 * this panel's labels; closing the panel opens the left menu.
 */
using UnityEngine;
using System.Collections;
using EVENTS;
using System.Collections.Generic;

namespace IXNOTOR
{
	public class CGuiWelcome : CGuiDialog
	{	
		static CGuiWelcome _instance;
		private dfPanel welcomePanel;
		private dfDropdown dropDown;

		public static CGuiWelcome Instance
		{
			get{ return _instance; }
			private set{}
		}

		#region implemented abstract members of CGuiPanel
		
		private void InitLocalization()
		{
			this.currentLanguage[goPanel.name] = Language.en;
			
			this.ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();

			this.ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
			this.ListDfLabels[goPanel.name]["WelcomeTitle"] = LabelID.WELCOME_PANELTITLE;
			this.ListDfLabels[goPanel.name]["WelcomeButtonText"] = LabelID.WELCOME_BUTTON;
			
			this.ListDfRichLabels[goPanel.name] = new Dictionary<string, LabelID>();
			this.ListDfRichLabels[goPanel.name]["WelcomeContent"] = LabelID.WELCOME_CONTENT;
		}
		
		public override void Init ()
		{
			this.InitLocalization();
			_instance = this;
			CEvents.instance.AddListener<GameEvent>(this.DispatchEvent);
			GestureEnabled = false;
			this.welcomePanel = goPanel.GetComponent<dfPanel>();
			this.dropDown = welcomePanel.Find<dfDropdown>("LanguageSelector");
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
					// on ouvre le menu où est affiché le texte d'intro
					CEvents.instance.Raise(new GameEvent(GameEventType.Open, "CGuiLeftMenu"));
					this.ClosePanel(null);
					break;
				}
			}
		}
		
		public void OnSelectedIndexChanged(dfControl control, int value)
		{
			// Dropdown index 0 is French and 1 is English; any other index is ignored.
			switch(value)
			{
			case 0:
				this.setLanguage(Language.fr);
				break;
			case 1:
				this.setLanguage(Language.en);
				break;
			}
		}
			
		//must be public just to be able to change his language while discovering
		public void setLanguage(Language lang)
		{
			// Selecting the language already in use does nothing, so no reload or refresh starts.
			if(IxnoTor.Instance.currentLanguage != lang)
			{
				// The assignment stores the new language on IxnoTor before the load is requested.
				CTextResources.Instance.LoadLocal(IxnoTor.Instance.currentLanguage = lang);
				StartCoroutine(waitForLocal());
			}
		}
		#endregion
		
		//wait for language to change and reload language dependent GUI elements.
		private System.Collections.IEnumerator waitForLocal()
		{
			
			// Polls every half second until CTextResources reports the language loaded; it waits
			// without limit if that never happens.
			while(!CTextResources.IsLocalReady)
			{
				yield return new WaitForSeconds(0.5f);
			}
			// These steps run only after the load completes, so the refreshed labels read the new
			// language's text.
			IxnoTor.Instance.reloadTextRessource++;
			this.updateLocalizedData(goPanel);
			CEvents.instance.Raise(new GameEvent(GameEventType.Close, "CGuiLeftMenu"));
		}
	}
}
