/*
 * Holds the special what's-new screen on layer 1. ShowWhatIsNew opens it, and any frame outside
 * the mode selection state closes it. Confirm closes it after five frame ends and then tells the
 * mode selection screen to set up its what's-new content.
 */
using System.Collections;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Attributes;
using UnityEngine;

public class SpecialWhatIsNewViewModel : Branevia.UI.MVVM.ViewModel
{

    private void Update()
    {
        if (!UIStateManager.IsStateActive("MODE_SELECTION"))
        {
            UIStateManager.DisableLayer(1);
        }
    }

    public void Confirm()
    {
        StartCoroutine(InternalConfirm());
    }

    private IEnumerator InternalConfirm()
    {
        // wait
        for (var i = 0; i < 5; ++i)
        {
            yield return new WaitForEndOfFrame();
        }

        UIStateManager.DisableLayer(1);

        // Runs only after the layer is disabled, so the mode selection screen is set up once this
        // screen is closed.
        ModeSelectionViewModel.Instance.SetupWhatIsNew();
    }

    public static void ShowWhatIsNew()
    {
        Debug.Log("[SpecialWhatIsnewViewModel] Show Special What Is New");

        UIStateManager.ChangeState("SPECIAL_WHATS_NEW");
    }
}
