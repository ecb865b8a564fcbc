/*
 * Registers the legal panel's localization in English: the close button shows the back label, and
 * the header title and legal text are plain labels, not rich-text ones.
 */
using UnityEngine;
using System.Collections.Generic;
using EVENTS;

namespace IXNOTOR
{
	public class CGuiLegalInfo : CGuiDialog
	{
		#region implemented abstract members of CGuiPanel
		
		private void InitLocalization()
		{
			this.currentLanguage[goPanel.name] = Language.en;
			
			this.ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
			this.ListDfButtons[goPanel.name]["CloseButton"] = LabelID.BACK;

			this.ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
			this.ListDfLabels[goPanel.name]["HeaderTitle"] = LabelID.LEGAL_PANELTITLE;
			this.ListDfLabels[goPanel.name]["LegalContent"] = LabelID.LEGAL_CONTENT;
		}
		
		public override void Init ()
		{
			this.InitLocalization();
		}
		#endregion
	}
}
