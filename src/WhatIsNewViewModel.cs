/*
 * Fills the what's-new layer's title, description, bottom text and banner when it is enabled,
 * using localization keys with a platform suffix. ShowWhatIsNew switches to WHAT_IS_NEW only after
 * localization has loaded and the banner image is ready, and IsWhatIsNewReady makes the same two
 * checks. Layer 1 is disabled either on Confirm or as soon as MODE_SELECTION stops being active.
 */
using System.Collections;
using Branevia.UI.MVVM;
using UnityEngine;
using Branevia.HorizonChase.NewUI;
using static Branevia.HorizonChase.NewUI.UIStateManager;

public class WhatIsNewViewModel : ViewModel
{
    public PropertyBinding<string> TitleText;
    public PropertyBinding<string> DescriptionText;
    public PropertyBinding<string> BottomText;
    public PropertyBinding<Texture2D> BannerImage;

    private void OnEnable () {
        var platformTag = ConditionalHelper.ReturnByStandalonePlat(
            steam: "_steam",
            discord: "_discord",
            epic: "_epic");

        // The store tag is one of the candidates next to the console suffixes, and the chosen
        // suffix is appended to each key. Example: "what_is_new_title" with "_steam" becomes
        // "what_is_new_title_steam".
        var platformLocTag = ConditionalHelper.ReturnByDefine(platformTag, "_ps4", "_switch", "_xboxone");

        TitleText.Value = TextLocalization.Localize($"what_is_new_title{platformLocTag}");
        DescriptionText.Value = TextLocalization.Localize($"what_is_new_desc{platformLocTag}");
        BottomText.Value = TextLocalization.Localize($"what_is_new_bottom_text{platformLocTag}");
        
        // When the image is not ready, BannerImage keeps whatever value it had before.
        if (WhatIsNewUpdater.IsWhatIsNewImageReady())
        {
            BannerImage.Value = WhatIsNewUpdater.GetWhatIsNewImage();
        }
    }

    private void Update()
    {
        // Close this layer if someone else took its place(unhandled interruption, like a controller disconnect box, diplomatic restriction etc)
        if (!IsStateActive("MODE_SELECTION"))
         {
             DisableLayer(1);
         }
    }

    public void Confirm ()
    {
        StartCoroutine (InternalConfirm ());
    }

    /// <summary>
    /// Five end-of-frame waits delay the close by about five frames after Confirm.
    /// </summary>
    private IEnumerator InternalConfirm () {
        for (var i = 0 ; i < 5 ; ++i)
        {
            yield return new WaitForEndOfFrame ();
        }
        DisableLayer(1);     
    }


    public static void ShowWhatIsNew()
    {
        Debug.Log("[WhatIsnewViewModel] Show What Is New");

        if (!LocalizationUpdater.IsLocalizationLoaded())
            return;

        if (!WhatIsNewUpdater.IsWhatIsNewImageReady())
            return;

        ChangeState("WHAT_IS_NEW");
    }

    public static bool IsWhatIsNewReady()
    {
        if (!LocalizationUpdater.IsLocalizationLoaded())
            return false;

        if (!WhatIsNewUpdater.IsWhatIsNewImageReady())
            return false;

        return true;
    }
}
