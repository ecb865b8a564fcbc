/*
 * Waiting dialog whose progress bar mirrors the web download progress while the panel is active.
 */
using UnityEngine;
using EVENTS;

namespace IXNOTOR
{
	public class CWaitingPanel : CGuiDialog
	{
		/// <summary>
		/// Both open methods dereference this, and so does Update while the panel is active.
		/// </summary>
		public dfProgressBar slider = null;

		#region implemented abstract members of CGuiPanel

		public override void Init ()
		{
		}
		#endregion
	
		public CWaitingPanel SetWaitingMessage(string message)
		{
			var panel = goPanel.GetComponent<dfPanel>();
			panel.Find<dfLabel>("Label").Text = message;
			return this;
		}


		void Update()
		{
			// wwwProgress is scaled by 100, so 0.25 shows as 25 on the bar.
			if(this.goPanel.activeInHierarchy && WebController.Instance != null)
				this.slider.Value = WebController.Instance.wwwProgress * 100;
		}

		public override void DispatchEvent(GameEvent e)
		{
			if(e.target == GetType().Name )
			{
				switch(e.gameEvent)
				{
					case GameEventType.Open:
						OpenWaitingPanel();
						break;

					case GameEventType.Close:
						ClosePanel(null);
						break;
				}
			}
		}

		public void OpenWaitingPanel(bool showProgress)
		{
			this.slider.Value = 0;
			// False disables the bar; the parameterless overload, used by the Open event, always
			// enables it.
			this.slider.enabled = showProgress;
			OpenPanel();
		}

		public void OpenWaitingPanel()
		{
			this.slider.Value = 0;
			this.slider.enabled = true;
			OpenPanel();
		}
	}
}
