/*
 * Runs a confirmation dialog that calls back when the user validates. A caller opens it with a
 * message ID, and with either a plain callback or a control that is handed back to the callback.
 * The message text is written into the ConfirmationContent label and the callback is stored. A
 * Validate event closes the panel and invokes the stored callback, while a Close event only closes
 * it.
 */
using UnityEngine;
using EVENTS;
using System.Collections.Generic;

namespace IXNOTOR
{
public class CGuiConfirmation : CGuiDialog
{
    /*
       ____ _____ _____ _____ ______ _____  _____ 
      / ____|  ___|_   _|_   _|  ____|  __ \/ ____|
     | |  __| |__   | |   | | | |__  | |__) | (___  
     | | |_ |  __|  | |   | | |  __| |  _  / \___ \ 
     | |__| | |___ _| |_ _| |_| |____| | \ \ ____) |
      \_____|_____|_____|_____|______|_|  \_\_____/ 

    */

    private object confCallBack = null;
	/// <summary>
	/// Set only by the control overload. The plain overload resets it to null, so a control from an
	/// earlier opening is not passed again.
	/// </summary>
	private dfControl confCallBackParameter = null;
	private GameEventType buttonHit;
	
	public CGuiConfirmation()
    {
    }

    private void InitLocalization()
    {
        currentLanguage[goPanel.name] = Language.fr;
        ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
        ListDfButtons[goPanel.name]["ValidateButton"] = LabelID.VALIDATE;
        ListDfButtons[goPanel.name]["CancelButton"] = LabelID.CANCEL;

        ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
        ListDfLabels[goPanel.name]["Title"] = LabelID.CONFIRMATIONTITLE;
    }

    public override void Init()
    {
        InitLocalization();
    }

	/// <summary>
	/// Both branches close through ClosePanel; only Validate goes on to run the stored callback.
	/// </summary>
	public override void DispatchEvent(GameEvent e) {

		if (e.target == GetType ().Name) {
			switch (e.gameEvent) {
			case GameEventType.Close:
					buttonHit = GameEventType.Close;
					ClosePanel(null);
				break;
				
			case GameEventType.Validate:
					buttonHit = GameEventType.Validate;
					CloseAndValidatePanel();
				break;
				
			default:
				break;
			}
		}
	}

    public void OpenConfirmationPanel(MessageID message, ConfirmationDelegate callBack)
    {
        string labelMessage = CMessage.getMessage(message);
		dfPanel panel = goPanel.GetComponent<dfPanel>();

		panel.Find<dfLabel>("ConfirmationContent").Text = labelMessage;
	
		// The callback is stored only when OpenPanel reports success, but the message label is
		// updated either way.
		if (OpenPanel())
		{
            confCallBack = callBack;
			confCallBackParameter = null;
		}
    }

    /// <summary>
    /// Same flow as the other overload, except the control is kept and passed back on validation.
    /// </summary>
    public void OpenConfirmationPanel(MessageID message, dfControl control, ConfirmationControlDelegate callBack)
    {
        string labelMessage = CMessage.getMessage(message);
		dfPanel panel = goPanel.GetComponent<dfPanel>();

		panel.Find<dfLabel>("ConfirmationContent").Text = labelMessage;
	
		if (OpenPanel())
		{
            confCallBack = callBack;
			confCallBackParameter = control;
		}
    }

	private void CloseAndValidatePanel() {
		ClosePanel(null);
		if (confCallBack != null) {
            // The overload is chosen by the stored delegate's type, so a control destroyed since the
            // panel opened still reaches the control callback.
            if (confCallBack is ConfirmationControlDelegate)
            {
                ((ConfirmationControlDelegate)confCallBack)(false, confCallBackParameter);
            }
            else
            {
                ((ConfirmationDelegate)confCallBack)(false);
            }
		}
	}
}

}
