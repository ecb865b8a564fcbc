/*
 * Registers the help panel's localization: for the panel named by goPanel it sets English as the
 * current language and maps the close button, the header title and the rich-text help content to
 * their label IDs.
 */
using UnityEngine;
using System.Collections.Generic;
using EVENTS;

namespace IXNOTOR
{
	public class CGuiHelp : CGuiDialog
	{
		#region implemented abstract members of CGuiPanel		
		private void InitLocalization()
		{
			this.currentLanguage[goPanel.name] = Language.en;
			
			this.ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
			this.ListDfButtons[goPanel.name]["CloseWindow"] = LabelID.BACK;
			
			this.ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
			this.ListDfLabels[goPanel.name]["HeaderTitle"] = LabelID.HELP_PANELTITLE;
			
			this.ListDfRichLabels[goPanel.name] = new Dictionary<string, LabelID>();
			this.ListDfRichLabels[goPanel.name]["HelpContent"] = LabelID.HELP_CONTENT;
		}
		
		public override void Init ()
		{
			InitLocalization();
		}
		#endregion
	}
}
