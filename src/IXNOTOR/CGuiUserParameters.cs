/*
 * Dialog that shows the user's quotas and two on/off settings, and saves those settings back. An
 * Open event clears the scroll panel, opens the dialog and fetches the parameters from
 * CUserParameters. bindPanelData then adds rows in a fixed order and names the two checkboxes so
 * that UpdateUserParameters can find them on a Save event. Only those two flags are sent; on
 * success the dialog closes, and on failure the error panel opens. LoadCurrentUserParameters is a
 * separate path that only caches the fetched values in CUserParameters.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using IXNOTOR;
using EVENTS;

namespace IXNOTOR {
	public class CGuiUserParameters : CGuiDialog {

		public dfControl ItemValuePrefab;
		public dfControl ItemValueExtraPrefab;
		public dfControl ItemCheckBoxPrefab;

		private dfScrollPanel scrollPanel;
		private dfPanel mainPanel;
		private UserParametersDelegate callBackLoadCurrentParameters;

		/// <summary>
		/// The caller's callback is kept in a single field, so a later call made before the reply
		/// arrives replaces it.
		/// </summary>
		public void LoadCurrentUserParameters(UserParametersDelegate callback) {
			callBackLoadCurrentParameters = callback;
			CUserParameters.Instance.getUserParameters(LoadCurrentUserParametersDelegate);
		}
		
		private void LoadCurrentUserParametersDelegate(CDataUserParameters parameters) {
			// On success the fetched values become the shared current parameters, which
			// CUserParameters.IsLocation and IsHistory read.
			if (!CError.Instance.IsError("getUserParameters")) {
				CUserParameters.Instance.CurrentUserParameters = parameters;
				if (callBackLoadCurrentParameters != null)
					callBackLoadCurrentParameters();
			}
			else
				guiError.OpenErrorPanel("getUserParameters");
		}

		private void InitLocalization() {
			// This dialog's localization is keyed by the panel's name, fixed to French, and starts
			// with empty button and label maps.
			currentLanguage [goPanel.name] = Language.fr;
			ListDfButtons [goPanel.name] = new Dictionary<string, LabelID>();
			ListDfLabels [goPanel.name] = new Dictionary<string, LabelID>();
		}

		
		public override void Init()
		{
			InitLocalization();
			mainPanel = goPanel.GetComponent<dfPanel>();
			scrollPanel = mainPanel.Find<dfScrollPanel>("ParametersScrollPanel");
		}

		public override void DispatchEvent(GameEvent e) {
			// Events are matched against the runtime type's name, so a subclass only receives
			// events addressed to its own name.
			if(e.target == this.GetType().Name) {
				switch(e.gameEvent) {
				case GameEventType.Save:
					UpdateUserParameters();
					break;
					
				case GameEventType.Open:
					OpenUserParametersPanel();
					break;
					
				case GameEventType.Close:
					CloseUserParametersPanel();
					break;
				}
				
			}
		}

		/// <summary>
		/// rank is advanced by reference, so successive rows get z-orders 0, 1, 2 and so on. The
		/// width subtracts the horizontal scroll padding so each row fits inside it.
		/// </summary>
		private void createItemValue(LabelID item, int value, ref int rank) {
			dfPanel panel = UnityEngine.Object.Instantiate(ItemValuePrefab) as dfPanel;
			scrollPanel.AddControl (panel);
			panel.ZOrder = rank ++;
			panel.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;	
			panel.Find<dfLabel> ("Item").Text = CTextResources.Instance.getLabel (item);
			panel.Find<dfLabel> ("Value").Text = value.ToString();
		}

		private void createExtraItemValue(LabelID item, int value, LabelID xitem, int xvalue, ref int rank) {
			dfPanel panel = UnityEngine.Object.Instantiate(ItemValueExtraPrefab) as dfPanel;
			scrollPanel.AddControl (panel);
			panel.ZOrder = rank ++;
			panel.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;	
			panel.Find<dfLabel> ("Item").Text = CTextResources.Instance.getLabel (item);
			panel.Find<dfLabel> ("Value").Text = value.ToString();
			panel.Find<dfLabel> ("ExtraItem").Text = CTextResources.Instance.getLabel (xitem);
			panel.Find<dfLabel> ("ExtraValue").Text = xvalue.ToString();
		}

		private void createItemCheckBox(LabelID item, bool value, ref int rank, string name) {
			dfPanel panel = UnityEngine.Object.Instantiate(ItemCheckBoxPrefab) as dfPanel;
			scrollPanel.AddControl (panel);
			panel.ZOrder = rank ++;
			panel.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;	
			panel.Find<dfLabel> ("Item").Text = CTextResources.Instance.getLabel (item);
			dfCheckbox checkbox = panel.Find <dfCheckbox> ("Checkbox");
			checkbox.IsChecked = value;
			// The checkbox takes the given name so UpdateUserParameters can look it up by that
			// name; the two strings must match exactly.
			checkbox.name = name;
		}
		
		private void bindPanelData(CDataUserParameters parameters) {
			int rank = 0;
			// A failed fetch shows its error instead of binding the defaults.
			if (CError.Instance.IsError("getUserParameters")) {
				guiError.OpenErrorPanel("getUserParameters");
				return;
			}
			// If Init has not yet set the scroll panel, no rows are built. Otherwise the five rows
			// get z-orders 0 to 4 in this order.
			if (scrollPanel != null) {			
				createExtraItemValue (LabelID.maxSoundDuration, parameters.maxSoundDuration, LabelID.totalSoundDuration, parameters.totalSoundDuration, ref rank);
				createExtraItemValue (LabelID.maxChannel, parameters.maxChannel, LabelID.totalChannel, parameters.totalChannel, ref rank);
				createExtraItemValue (LabelID.maxContact, parameters.maxContact, LabelID.totalContact, parameters.totalContact, ref rank);
				createItemCheckBox (LabelID.HISTORYONOFF, parameters.historyOnOff, ref rank, "historyOnOff");
				createItemCheckBox (LabelID.LOCATIONONOFF, parameters.locationOnOff, ref rank, "locationOnOff");
			}
		}
		
		public void UpdateUserParameters()
		{
			// The other fields keep their defaults, because updateUserParameters sends only the
			// two flags.
			CDataUserParameters updatedParameters = new CDataUserParameters();
			dfCheckbox checkbox;
			checkbox = mainPanel.Find<dfCheckbox> ("historyOnOff");
			updatedParameters.historyOnOff = checkbox.IsChecked;
			checkbox = mainPanel.Find<dfCheckbox> ("locationOnOff");
			updatedParameters.locationOnOff = checkbox.IsChecked;
			CUserParameters.Instance.updateUserParameters(updatedParameters, UpdateUserParametersDelegate);
		}
		
		private void UpdateUserParametersDelegate(Dictionary<string, object> j) {
			if (CError.Instance.IsError("updateUserParameters")) {
				guiError.OpenErrorPanel("updateUserParameters");
				return;
			}
			CloseUserParametersPanel();
		}

		public void OpenUserParametersPanel() {
			// Rows from the previous opening are removed first, since bindPanelData only adds rows
			// and never replaces them.
			clearScrollPanel(scrollPanel);
			if (OpenPanel()) {
				CUserParameters.Instance.getUserParameters(bindPanelData);
			}
		}
		
		public void CloseUserParametersPanel() {
			ClosePanel();
		}
	}
}
