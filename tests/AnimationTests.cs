using System;
using System.Collections.Generic;
using Branevia.HorizonChase;
using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.ViewModel;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// Issue 22: steps that the engine's animations start, through the controllers and clips of host/Animators.cs.
public class AnimationTests : IDisposable
{
    readonly List<string> _errors = new List<string>();

    public void Dispose() => Application.logMessageReceived -= OnLog;

    void OnLog(string message, string stack, LogType type)
    {
        if (type == LogType.Error || type == LogType.Exception) _errors.Add(message);
    }

    /// <summary>Behind the launch check, on the title screen, a key claims the profile; from then on what the game logs as an error is kept.</summary>
    void ToMenu()
    {
        Chain.ToTitle();
        Keys.Press(KeyCode.Return);
        PlayerLoop.Frame();
        Keys.Release(KeyCode.Return);
        Assert.True(Chain.Run(() => Chain.TopState == "PLAYERCOUNT_SELECTION", 30));
        Application.logMessageReceived += OnLog;
    }

    /// <summary>A screen of the UI scene, built inactive as the UI shows it, with the game's view model on it.</summary>
    static T Screen<T>(int layer, string state) where T : Component
    {
        var screen = StartScenes.View(GameObject.Find("UIRoot").transform, layer, state);
        screen.SetActive(false);
        return screen.AddComponent<T>();
    }

    [Fact]
    public void TheWorldTourEndingGoesOnToItsCredits()
    {
        ToMenu();
        var credits = Screen<CreditsViewModel>(UILayers.Base, "CREDITS_ENDING"); // until the host's screen holds it
        Animators.Credits(credits.gameObject);
        Scenes.Register(HorizonScene.CampaignEnding.Name, scene => // until the host's scene holds it
        {
            var ending = new GameObject("Ending", typeof(AudioSource));
            ending.SetActive(false);
            var manager = ending.AddComponent<CampaignEndingManager>();
            typeof(CampaignEndingManager).GetField("_musicAudioSource", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(manager, ending.GetComponent<AudioSource>());
            Animators.CampaignEnding(ending);
            ending.SetActive(true);
        });

        UIStateManager.GoToCampaignEnding();
        Assert.True(Chain.Run(() => Chain.TopState == "CREDITS_ENDING", 1200));
        Assert.True(credits.isActiveAndEnabled);
        Assert.Empty(_errors);
    }

    [Fact]
    public void TheCreditsEndByThemselvesAndGoBackToTheOptions()
    {
        ToMenu();
        var options = Screen<OptionsMenuViewModel>(UILayers.OptionsUnlocksDefeat, "OPTIONS_GENERAL"); // until the host's screen holds it
        var credits = Screen<CreditsViewModel>(UILayers.OptionsUnlocksDefeat, "CREDITS_MENU"); // until the host's screen holds it
        Animators.Credits(credits.gameObject);
        UIStateManager.ShowOptions();
        Chain.Frames(2);

        options.ShowCredits();
        Assert.True(Chain.Run(() => UIStateManager.GetTopActiveState() == "CREDITS_MENU", 30));
        Assert.False(Chain.Run(() => UIStateManager.GetTopActiveState() != "CREDITS_MENU", 29 * 60));
        Assert.True(Chain.Run(() => UIStateManager.GetTopActiveState() == "OPTIONS_GENERAL", 2 * 60));
        Assert.False(credits.isActiveAndEnabled);
        Assert.Empty(_errors);
    }
}
