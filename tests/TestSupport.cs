using System;
using System.IO;
using System.Reflection;
using Branevia.HorizonChase.Jobs;
using Branevia.HorizonChase.NewUI;
using System.Linq;
using Branevia.HorizonChase.Data;
using Branevia.UI.Base;
using InControl;
using UnityEngine.StandIn;
using Xunit;

// The engine stand-in and the game keep static state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Puts the engine stand-in and the game's session state back to a fresh start, with saves in a new temp folder.</summary>
static class Fresh
{
    public static string Start()
    {
        string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        Environment.SetEnvironmentVariable("UNITY_STANDIN_PERSISTENT_DATA_PATH", data);
        PlayerLoop.Reset();
        UnityEngine.Random.InitState(0); // the seed a new process starts with: random delays and picks repeat whatever ran before
        StaticData.Reset();
        // The globe's last picks, which a new process starts without.
        StaticData.LastSelectedCup = null;
        StaticData.LastSelectedCupAnimIndex = StaticData.LastSelectedRookieCupAnimIndex = StaticData.LastSelectedCityIndex = StaticData.LastSelectedRaceIndex = 0;
        StaticData.ETargetScreenAfterRace = StaticData.ETargetAfterRace.Next;
        StaticData.SelectedCity = StaticData.LastSelectedCity = null;
        // Frame stamps a new process starts without: the stand-in's frame count starts again at 0 after a reset.
        const BindingFlags stat = BindingFlags.NonPublic | BindingFlags.Static;
        typeof(OnRenderProxy).GetField("_lastFrameDispatched", stat).SetValue(null, -1);
        Array.Clear((int[])typeof(UIStateManager).GetField("_lastFrameSubmit", stat).GetValue(null));
        Array.Clear((int[])typeof(UIStateManager).GetField("_lastFrameCancel", stat).GetValue(null));
        typeof(AudioManager).GetProperty("Instance").SetValue(null, null); // the last test's manager is gone with its objects
        foreach (var block in new[] { "_isBlocked", "_forcedBlock" }) typeof(Branevia.HorizonChase.DisableInputStateBased).GetField(block, stat).SetValue(null, false); // a new process's input is not held
        foreach (var listener in new[] { "s_onLoadStart", "s_onLoadFinish" }) typeof(LoadingManager).GetField(listener, stat).SetValue(null, null);
        // The image loader's cache and loading routines: the last test's textures and routines went with its objects.
        ((System.Collections.IDictionary)typeof(ImageLoader).GetField("_textureCache", stat).GetValue(null)).Clear();
        foreach (var routine in new[] { "_integrationRoutine", "_bundleLoadRoutine", "_resourcesLoadRoutine" }) typeof(ImageLoader).GetField(routine, stat).SetValue(null, null);
        // The screen-state handlers of the last test's screens, which some never remove (EnduranceSelectorViewModel's).
        var stateChange = typeof(UIManager).GetField("OnAfterViewStateChange", BindingFlags.NonPublic | BindingFlags.Instance);
        var handlers = ((Delegate)stateChange.GetValue(UIManager.Instance))?.GetInvocationList().Where(h => !(h.Target is UnityEngine.Object o) || o != null).ToArray();
        stateChange.SetValue(UIManager.Instance, handlers == null ? null : Delegate.Combine(handlers));
        // The campaign ending's credits handler, which the game never removes.
        typeof(Branevia.HorizonChase.NewUI.ViewModel.CreditsViewModel).GetField("OnEndedCredits", stat).SetValue(null, null);
        // No screen open, no pad plugged in, and no last test's platform listening for pads.
        foreach (var e in new[] { "OnDeviceAttached", "OnDeviceDetached", "OnActiveDeviceChanged" }) typeof(InputManager).GetField(e, stat).SetValue(null, null);
        foreach (var device in InputManager.Devices.ToArray()) InputManager.DetachDevice(device);
        for (int layer = 0; layer < UIManager.LayerCount; layer++) UIManager.Instance.DisableLayer(layer);
        UIStateManager.ClearStack();
        return data;
    }
}
