/*
 * Forwards UI control events to the shared CEvents bus as a GameEvent carrying eventType, target
 * and the control; clicks are always sent, check changes only while ignoreEvents is false.
 */
using UnityEngine;
using EVENTS;

public class CButton : MonoBehaviour {

    public EVENTS.GameEventType eventType;

    public string target;

    public bool ignoreEvents;

    public void OnClick(dfControl control, dfMouseEventArgs mouseEvent)
    {
        // Marks the mouse event as used before the event is raised.
        mouseEvent.Use();
        CEvents.instance.Raise(new GameEvent(eventType, target, control));

    }

    public void OnCheckChanged(dfControl control, bool value)
    {
        if (!ignoreEvents)
        {
            CEvents.instance.Raise(new GameEvent(eventType, target, control));
        }
    }
}
