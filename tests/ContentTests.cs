using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.Platform.Steam;
using Branevia.HorizonChase.Telemetry.Model;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// Content updates, telemetry, extra campaigns.
public class ContentTests : IDisposable
{
    public ContentTests() => Dispose();

    /// <summary>The downloaders' results are static: a new process has none (before and after each test).</summary>
    public void Dispose()
    {
        LocalWeb.SetStatic(typeof(LocalizationUpdater), "_isLoaded", false);
        LocalWeb.SetStatic(typeof(WhatIsNewUpdater), "_image", null);
    }

    [Fact]
    public void TheUiScenesContentUpdaterWaitsForSteamThenAppliesLocalizationAndWhatIsNew()
    {
        using var web = new LocalWeb()
            .Serve("/localigation", LocalWeb.Gzip64("KEY,en\nwhat_is_new_title_steam,Fresh Tracks\n"))
            .Serve("/what_is_new_steam.jpg", LocalWeb.Png(512, 256));
        var logs = new List<string>();
        Application.LogCallback onLog = (message, stack, type) => logs.Add(message);
        Application.logMessageReceived += onLog;
        try
        {
            // The launch check refuses: no Steam, so nothing is asked for, and the season data waits for the texts.
            Chain.Start();
            PlayerLoop.RunUntil(() => PlayerLoop.QuitRequested, 600);
            Assert.Empty(web.Asked("/localigation"));
            Assert.Contains("[SeasonDataDownloadRoutine] Waiting for Localization", logs);

            Chain.PassLaunchCheck();
            Assert.True(LocalWeb.Until(WhatIsNewUpdater.IsWhatIsNewImageReady));
        }
        finally { Application.logMessageReceived -= onLog; }
        Assert.True(LocalizationUpdater.IsLocalizationLoaded());
        Assert.Contains("[SeasonDataDownloadRoutine] Localization Loading Finished", logs);

        var view = new GameObject("WHAT_IS_NEW");
        view.SetActive(false);
        var whatIsNew = view.AddComponent<WhatIsNewViewModel>();
        view.SetActive(true);
        Assert.Equal("Fresh Tracks", whatIsNew.TitleText.Value);
        Assert.Equal(512, whatIsNew.BannerImage.Value.width);
        Assert.True(WhatIsNewViewModel.IsWhatIsNewReady());
    }

    [Fact]
    public void WhatIsNewImageComesFromTheCacheUntilTheServerCopyIsNewer()
    {
        using var web = new LocalWeb().Serve("/what_is_new_steam.jpg", LocalWeb.Png(512, 256));
        Play.Launch();
        Texture2D Download()
        {
            LocalWeb.SetStatic(typeof(WhatIsNewUpdater), "_image", null);
            Branevia.Util.EventProxy.StartCoroutine(new GameObject().AddComponent<WhatIsNewUpdater>().Download());
            Assert.True(LocalWeb.Until(WhatIsNewUpdater.IsWhatIsNewImageReady));
            return WhatIsNewUpdater.GetWhatIsNewImage();
        }

        Assert.Equal(512, Download().width);
        Assert.Equal(new[] { "HEAD", "GET" }, web.Asked("/what_is_new_steam.jpg"));

        // Same Last-Modified: the saved copy is used, though the server's picture changed.
        web.Serve("/what_is_new_steam.jpg", LocalWeb.Png(1024, 512));
        Assert.Equal(512, Download().width);
        Assert.Equal(new[] { "HEAD", "GET", "HEAD" }, web.Asked("/what_is_new_steam.jpg"));

        web.LastModified = "Wed, 02 Jun 2021 10:00:00 GMT";
        Assert.Equal(1024, Download().width);
    }

    [Fact]
    public void EachRaceCompletionSubmitsOneEventWithTheRaceValues()
    {
        using var web = new LocalWeb();
        Play.Launch();
        TelemetryManager.Instance.CurrentRaceId = "kilauea_02";
        TelemetryManager.Instance.CurrentCarId = "cruiser";

        // The first finished race goes out once as its own event; the next ones as race completions.
        TelemetryManager.DispatchRaceCompleted(new RaceResultsData { PlayerPosition = 4, RaceTime = 80.5f, RaceTimesPlayed = 1 });
        TelemetryManager.DispatchRaceCompleted(new RaceResultsData { PlayerPosition = 2, CollectedCoinsRatio = 0.75f, RemainingFuelRatio = 0.25f, RaceTime = 71.25f, RaceTimesPlayed = 2, UpgradesUsed = 3 });
        Func<List<RaceCompletedEvent>> sent = () => web.Requests.Where(r => r.Path == "/Prod/events" && r.Body.Contains("kilauea_02"))
            .Select(r => JsonUtility.FromJson<RaceCompletedEvent>(r.Body)).ToList();
        Assert.True(LocalWeb.Until(() => sent().Count == 2));
        Play.Frames(30);

        // Each event is its own request, so they may arrive in either order.
        Assert.Equal(new[] { TelemetryEventType.RaceCompleted, TelemetryEventType.FirstRaceCompleted }, sent().Select(e => e.EventType).OrderBy(t => t));
        Assert.Equal(4, sent().Single(e => e.EventType == TelemetryEventType.FirstRaceCompleted).PlayerPosition);
        var race = sent().Single(e => e.EventType == TelemetryEventType.RaceCompleted);
        Assert.Equal(("kilauea_02", "cruiser", 2, 0.75f, 0.25f, 71.25f, 2, 3),
            (race.RaceId, race.CarId, race.PlayerPosition, race.RaceCoinsRatio, race.RaceRemainingFuel, race.RaceTime, race.RaceTimesPlayed, race.RaceUpgradesUsed));
        Assert.True(UserProfilePersistence.Instance.UserProfile.HasFinishedFirstRace);
    }

    [Fact]
    public void ExtraCampaignsLoadFromResourcesAndStartTheirRaces()
    {
        RaceScene.RegisterAll(); // first: the car list takes its models from the prefabs when it loads
        Play.Launch();
        // The UI scene parts an add-on campaign touches: its track strip and the retro camera effect.
        Play.Ui(root =>
        {
            Play.View(root, "EXTRA_CAMPAIGN").AddComponent<Branevia.HorizonChase.NewUI.ViewModel.ExtraCampaignTracksViewModel>();
            LiveTrialsTests.RetroCamera();
        });

        // Rookie: its cities race the season's races in order, two a cup.
        var rookie = Assert.IsType<RookieExtraCampaignData>(ExtraCampaign.RookieModeCampaign.Data);
        Assert.Equal(new[] { "santiago_01", "valparaiso_01" }, rookie.GetCitiesForCup("02_chile").Select(c => c.ExtraCampaignRace.RaceItemId));

        // Summer, as the campaign picker starts it; each race gets a save entry, not finished yet.
        StaticData.SelectGameMode(EGameMode.ExtraCampaign);
        ExtraCampaignGameModeData.SetCampaignToStart(ExtraCampaign.SummerVibesCampaign);
        StaticData.StartSelectedGameMode();
        var summer = (ExtraCampaignGameModeData)StaticData.GameModeData;
        Assert.Equal(new[] { "san_francisco_02", "sequoia_national_park_01", "death_valley", "santiago_02", "kilauea_02" }, summer.RaceList.Select(r => r.RaceItemId));
        var saved = UserProfilePersistence.Instance.UserProfile.GetExtraCampaignSaveData(ExtraCampaign.SummerVibesCampaign).RaceDataList;
        Assert.Equal(5, saved.Count(r => r.BestPosition == 99));
        Assert.True(summer.HasRaceCoins);

        summer.CurrentRaceIndex = 2;
        summer.PlayerCars[0] = "cruiser";
        summer.LoadNextRace();
        Assert.True(LocalWeb.Until(() => !LoadingManager.IsLoadingScene && RRApplication.Instance != null && RRApplication.Instance.Initialized));
        Assert.Equal("death_valley", StaticData.Race.ItemId);
        Assert.Equal("death_valley", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.True(StaticData.IsInRace);
    }

    [Fact]
    public void EveryRaceOfTheRookieSeasonFinishedEarnsTheDriversLicence()
    {
        using var logged = new Logged();
        RaceScene.RegisterAll();
        Play.Launch();
        Play.Ui(root =>
        {
            Play.View(root, "EXTRA_CAMPAIGN").AddComponent<Branevia.HorizonChase.NewUI.ViewModel.ExtraCampaignTracksViewModel>();
            LiveTrialsTests.RetroCamera();
            Play.View(root, "RESULTS");
        });
        ExtraCampaignGameModeData.SetCampaignToStart(ExtraCampaign.RookieModeCampaign);
        StaticData.StartGameMode(EGameMode.ExtraCampaign);
        var season = (ExtraCampaignGameModeData)StaticData.GameModeData;
        var rookie = (RookieExtraCampaignData)ExtraCampaign.RookieModeCampaign.Data;
        season.PlayerCars[0] = "cruiser"; // the car the car selection screen gives the mode before its races

        // Each race raced and finished in the season's order; its result is saved as the results show.
        for (int i = 0; i < season.RaceList.Count; i++)
        {
            season.CurrentRaceIndex = i;
            Assert.Equal(season.RaceList[i].RaceItemId, Play.LoadNextRace());
            Play.Until(() => RRApplication.Instance != null && RRApplication.Instance.Initialized);
            Play.Finish(3);
        }

        // All 24 finished (the licence, RookieCampaignViewModel, asks for 24).
        Assert.Equal(24, rookie.GetCompletedRacesNumber());
        logged.AssertNoException();
    }
}

/// <summary>The game's servers for a test: an HTTP listener on 127.0.0.1 that UNITY_STANDIN_WEB_BASE points every request at.</summary>
sealed class LocalWeb : IDisposable
{
    readonly HttpListener _listener = new HttpListener();
    readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
    readonly string _previousBase = Environment.GetEnvironmentVariable("UNITY_STANDIN_WEB_BASE");
    public readonly ConcurrentQueue<(string Method, string Path, string Body)> Requests = new ConcurrentQueue<(string, string, string)>();
    public string LastModified = "Tue, 01 Jun 2021 10:00:00 GMT";

    public LocalWeb()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        _listener.Start();
        Environment.SetEnvironmentVariable("UNITY_STANDIN_WEB_BASE", $"http://127.0.0.1:{port}");
        new Thread(Answer) { IsBackground = true }.Start();
    }

    public LocalWeb Serve(string path, byte[] body) { lock (_files) _files[path] = body; return this; }
    public LocalWeb Serve(string path, string text) => Serve(path, Encoding.UTF8.GetBytes(text));

    /// <summary>Methods of the requests made so far for the path.</summary>
    public string[] Asked(string path) => Requests.Where(r => r.Path == path).Select(r => r.Method).ToArray();

    /// <summary>Files with a Last-Modified date; posts are taken in; anything else is 404.</summary>
    void Answer()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext c;
            try { c = _listener.GetContext(); } catch { return; }
            try { Reply(c); }
            catch { } // a request cut off by the test's end (Dispose closes the listener): the process goes on
        }
    }

    void Reply(HttpListenerContext c)
    {
        Requests.Enqueue((c.Request.HttpMethod, c.Request.Url.AbsolutePath, new StreamReader(c.Request.InputStream).ReadToEnd()));
        byte[] data;
        lock (_files) _files.TryGetValue(c.Request.Url.AbsolutePath, out data);
        c.Response.StatusCode = data != null || c.Request.HttpMethod == "POST" ? 200 : 404;
        c.Response.Headers["Last-Modified"] = LastModified;
        data ??= new byte[0];
        c.Response.ContentLength64 = data.Length;
        if (c.Request.HttpMethod != "HEAD") c.Response.OutputStream.Write(data, 0, data.Length);
        c.Response.Close();
    }

    public void Dispose()
    {
        _listener.Close();
        Environment.SetEnvironmentVariable("UNITY_STANDIN_WEB_BASE", _previousBase);
    }

    /// <summary>Frames until the condition holds, giving the background HTTP calls time between frames.</summary>
    public static bool Until(Func<bool> condition, int maxFrames = 3000)
    {
        for (int i = 0; i < maxFrames && !condition(); i++) { PlayerLoop.Frame(); Thread.Sleep(1); }
        return condition();
    }

    /// <summary>Puts a static field or property of the game back to its start value.</summary>
    public static void SetStatic(Type type, string member, object value)
    {
        const BindingFlags all = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
        var field = type.GetField(member, all);
        if (field != null) field.SetValue(null, value); else type.GetProperty(member, all).SetValue(null, value);
    }

    /// <summary>Text as the game's CDN sends season data and localization: gzip, then base64.</summary>
    public static string Gzip64(string text)
    {
        var ms = new MemoryStream();
        using (var gz = new GZipStream(ms, CompressionLevel.Optimal)) gz.Write(Encoding.UTF8.GetBytes(text));
        return Convert.ToBase64String(ms.ToArray());
    }

    /// <summary>The head of a PNG of the given size (what the engine reads the size from).</summary>
    public static byte[] Png(int w, int h)
    {
        var png = new byte[33];
        new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52 }.CopyTo(png, 0);
        BitConverter.GetBytes(IPAddress.HostToNetworkOrder(w)).CopyTo(png, 16);
        BitConverter.GetBytes(IPAddress.HostToNetworkOrder(h)).CopyTo(png, 20);
        return png;
    }
}
