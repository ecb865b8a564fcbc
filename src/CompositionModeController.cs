/*
 * Opens and closes the composition panel by playing its tweens named "Show" or "Hide", and records
 * the state in _open for IsOpen. Start must run before the other methods: it collapses the panel
 * to height 0, caches the CLocation found on the object named "IxnoTor", looks up the two panel
 * buttons and labels AddGeoSound. Opening also disables the import button, enables AddGeoSound
 * only for a connected user, moves the user manually and hides this object's own button; closing
 * shows that button again.
 */
using UnityEngine;
using IXNOTOR;

public class CompositionModeController : MonoBehaviour {
    CLocation _location;

    public dfControl _compositionModePanel;
    bool _open;
    public bool IsOpen { get { return _open; } }   

    public AngleMenu[] angleMenus;

    dfButton importSDScene;
    dfButton addGeoSound;

	void Start () {

        _open = false;
        _location = GameObject.Find("IxnoTor").GetComponent<CLocation>();
	    _compositionModePanel.Height = 0;
        importSDScene = _compositionModePanel.Find<dfButton>("ImportSDScene"); 
        addGeoSound = _compositionModePanel.Find<dfButton>("AddGeoSound");
        
        if (addGeoSound != null)
        {
            addGeoSound.Text = CTextResources.Instance.getLabel(IXNOTOR.LabelID.CREATEGEOSOUND);
        }
	}

    public void StartCompositionMode()
    {                
        importSDScene.enabled = false;
        addGeoSound.enabled = CUser.Instance.IsConnected;

        // Plays every tween component on the panel whose name is "Show"; tweens with other names
        // are left alone.
        foreach (dfTweenComponentBase tween in _compositionModePanel.GetComponents<dfTweenComponentBase>())
            if (tween.TweenName == "Show")
                tween.Play();

        // Raises the panel's draw order while composition mode is open.
        _compositionModePanel.ZOrder = 48;

        _location.MoveUserManually();

		// Masque le bouton du menu composition dans le mode composition
		GetComponent<dfButton> ().Opacity = 0;

        _open = true;
		
    
    }

    public void StopCompositionMode()
    {                       

		foreach (dfTweenComponentBase tween in _compositionModePanel.GetComponents<dfTweenComponentBase>())
			if (tween.TweenName == "Hide")
				tween.Play();

		//Affiche le bouton du menu composition
		GetComponent<dfButton>().Opacity = 1;
		_open = false;

    }       
}
