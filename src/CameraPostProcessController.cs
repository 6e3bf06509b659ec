/*
 * Switches retro rendering from the user's profile. It toggles the retro camera object, the retro
 * post-process behaviour and the noise-tile UI, and it picks a Stylizer dithering pattern by
 * screen height. The static entry points act through _instance, which Start sets, so they need a
 * started instance. RefreshConfigurations uses the loaded profile when it is ready. Otherwise it
 * waits for the platform's default user and loads that user's profile. It runs at Start, again
 * once the profile is ready, and after leaving any OPTIONS view.
 */
using System.Collections;
using System.Linq;
using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.Input.Model;
using Branevia.UI.Base;
using Minofen.Dithering;
using com.branevia.retroracers.model.item.game.extras;
using com.branevia.retroracers.model.item.player.extras;
using UnityEngine;

public class CameraPostProcessController : MonoBehaviour
{
    public GameObject RetroModeCamera;
    public UISetNoiseTile UISetNoiseTileBehaviour;
    public MonoBehaviour RetroModePostProcess;

    public Pattern PatternForFullHd;
    public Pattern PatternFor4k;

    private static CameraPostProcessController _instance;
    private Stylizer _stylizer;

    private IEnumerator Start()
    {
        _instance = this;
        RefreshConfigurations();

        // This second refresh reapplies the setting once the profile has loaded.
        yield return new WaitUntil(() => UserProfilePersistence.Instance.UserProfileReady);

        RefreshConfigurations();
    }

    void OnEnable()
    {
        _stylizer = GetComponent<Stylizer>();
        UIManager.Instance.OnAfterViewStateChange += OnAfterViewStateChange;
    }

    void OnDisable()
    {
        UIManager.Instance.OnAfterViewStateChange -= OnAfterViewStateChange;
    }

    private void OnAfterViewStateChange(string from, string to, int layer, object context)
    {
        if (from.StartsWith("OPTIONS"))
        {
            RefreshConfigurations();
        }
    }

    /// <summary>
    /// The Stylizer pattern is updated only when enabling; disabling leaves the last pattern in
    /// place.
    /// </summary>
    public static void ToggleRetroEnabled(bool enabled)
    {
        _instance.RetroModeCamera.SetActive(enabled);
        _instance.RetroModePostProcess.enabled = enabled;
        _instance.UISetNoiseTileBehaviour.retroMode = enabled;
        _instance.UISetNoiseTileBehaviour.RefreshScreenSize();

        if (enabled)
        {
            // A height of 1080 selects the Full HD pattern, and 2160 selects the 4K one.
            _instance._stylizer.Pattern = Screen.height < 1100? _instance.PatternForFullHd : _instance.PatternFor4k;
        }
    }

    private static void ToggleRetroFromProfile(UserProfile profile)
    {
        if (profile == null || profile.ExtraUnlockables == null)
        {
            return;
        }

        // A profile without a retro entry counts as retro off.
        var retroExtra = profile.ExtraUnlockables.FirstOrDefault(extra => extra.BaseGameItemId == ExtraUnlockable.RetroMode);
        ToggleRetroEnabled(retroExtra != null && retroExtra.IsEnabled);
    }

    private static IEnumerator LoadDefaultConfigurationRoutine()
    {
        yield return new WaitUntil(() => InputHandler.Instance.Platform.DefaultUser != null);

        UserProfilePersistence.Instance.LoadProfileForUser(InputHandler.Instance.Platform.DefaultUser, (IInputUser user, UserProfile profile) =>
        {
            ToggleRetroFromProfile(profile);
        });
    }

    public static void RefreshConfigurations()
    {
        if (UserProfilePersistence.Instance.UserProfileReady)
        {
            bool retroEnabled = UserProfilePersistence.Instance.IsExtraUnlockableEnabled(ExtraUnlockable.RetroMode);
            ToggleRetroEnabled(retroEnabled);
        }
        else
        {
            // Stopping first leaves a single waiting routine after repeated refreshes. This also
            // stops any other coroutine running on this component.
            _instance.StopAllCoroutines();
            _instance.StartCoroutine(LoadDefaultConfigurationRoutine());
        }
    }
}
