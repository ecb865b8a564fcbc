/*
 * Shows one information message in a dialog: the text is written into its content label before the
 * panel opens, and a Close event addressed to this class name hides it. Its localization tables
 * start in French, while the help, intro, legal and welcome panels here start in English.
 */
using UnityEngine;
using System.Collections.Generic;
using EVENTS;

namespace IXNOTOR
{
	public class CGuiInformationMessage : CGuiDialog
	{
		#region implemented abstract members of CGuiPanel		
		private void InitLocalization()
		{
			this.currentLanguage[goPanel.name] = Language.fr;
			
			this.ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
			this.ListDfButtons[goPanel.name]["CloseButton"] = LabelID.CLOSE;
			
			this.ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
			this.ListDfLabels[goPanel.name]["Title"] = LabelID.INFORMATIONSTITLE;
		}
		
		public override void Init ()
		{
			InitLocalization();
		}
		
		public override void DispatchEvent(GameEvent e)
		{
			if(e.target == this.GetType().Name)
			{
				switch(e.gameEvent)
				{
				case GameEventType.Close:
					this.ClosePanel(null);
					break;
				}
			}
		}
		
		public void OpenInformationMessagePanel(MessageID message)
		{
			// Resolves the message ID to text through CMessage and reuses the string overload.
			OpenInformationMessagePanel(CMessage.getMessage(message));
		}
		
		public void OpenInformationMessagePanel(string message)
		{
			dfPanel panel = goPanel.GetComponent<dfPanel>();
			panel.Find<dfLabel>("InformationMessageContent").Text = message;
			if(this.OpenPanel())
			{
			}
		}
		#endregion
	}
}
