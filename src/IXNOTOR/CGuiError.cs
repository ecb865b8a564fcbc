using System.Collections.Generic;

namespace IXNOTOR
{
	/// <summary>
	/// Error box on the IxnoTor object: CGuiInformationMessage's panel shape, titled ERRORTITLE.
	/// </summary>
	public class CGuiError : CGuiDialog
	{
		public override void Init ()
		{
			currentLanguage[goPanel.name] = Language.fr;
			ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfButtons[goPanel.name]["CloseButton"] = LabelID.CLOSE;
			ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfLabels[goPanel.name]["Title"] = LabelID.ERRORTITLE;
		}

		/// <summary>
		/// True when the action failed; its error is then shown.
		/// </summary>
		public bool CheckAndDisplayError(string action)
		{
			if (!CError.Instance.IsError(action))
				return false;
			OpenErrorPanel(action);
			return true;
		}

		public void OpenErrorPanel(string action)
		{
			OpenWithText(CError.Instance.getErrorMessage(action));
		}

		public void DisplayError(ErrorID error)
		{
			OpenWithText(CTextResources.Instance.getError(error));
		}

		public void DisplayError(string errorName)
		{
			OpenWithText(CTextResources.Instance.getError(errorName));
		}

		private void OpenWithText(string text)
		{
			goPanel.GetComponent<dfPanel>().Find<dfLabel>("InformationMessageContent").Text = text;
			OpenPanel();
		}
	}
}
