/*
 * Stacks a set of menu buttons vertically. At Start each button whose name is a label ID gets its
 * text from CLabel, and each enabled button is moved to initY with its Show tween retargeted so
 * enabled buttons end DeltaY apart from FirstPosition. Escape calls toggleMenu while _open is
 * true.
 */
using UnityEngine;
using IXNOTOR;

namespace IXNOTOR
{
public class AngleMenu : MonoBehaviour {

    public dfControl menuButton;
    public dfControl[] buttons;
    public float initY;
    bool _open;
    public bool IsOpen { get { return _open; } }
    bool _tweening;
    public float FirstPosition = 40;
    public float DeltaY = 40;
    public AngleMenu[] otherMenus;

    CompositionModeController _compositionModeController;
    
    Language currentLanguage;
    void Start()
    {
        _open = false;
        _tweening = false;

        // Finds the composition controller by the scene object name "CompositionModeOnButton".
        _compositionModeController = GameObject.Find("CompositionModeOnButton").GetComponent <CompositionModeController>();
        int enabledIndex = 0;
        // enabledIndex counts enabled buttons only, so disabled ones leave no gap: with FirstPosition 40 and
        // DeltaY 40, the third enabled button's Show tween ends at y 120.
        for (int i = 0; i < buttons.Length; i++)
        {
            // The cast requires every button whose name is a label ID to be a dfButton.
            if (CLabel.isLabel(buttons[i].name))
                ((dfButton)buttons[i]).Text = CLabel.getLabel(buttons[i].name);

            if (buttons[i].IsEnabled)
            {
                // Disabled buttons keep both their position and their tween targets.
                buttons[i].Position = new Vector3(buttons[i].Position.x, initY, buttons[i].Position.z);
                foreach (dfTweenVector3 tween in buttons[i].GetComponents<dfTweenVector3>())
                    if (tween.TweenName == "Show")
                        tween.EndValue = new Vector3(tween.EndValue.x, FirstPosition + DeltaY * enabledIndex, 0);

                enabledIndex++;
            }
        }
    }


    void Update()
    {
        if (_open && Input.GetKeyDown(KeyCode.Escape))
            toggleMenu();
    }

    public void toggleMenu()
    {        
    }
    /// <summary>
    /// Only clears _tweening.
    /// </summary>
    void TweeningDidFinishPlaying()
    {            
        _tweening = false;
    }
}
}
