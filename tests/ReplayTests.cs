using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input.Platform.Pc;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.Utilities;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.HorizonChase.Replay;
using Branevia.HorizonChase.Replay.Platform;
using Branevia.HorizonChase.Replay.Platform.Local;
using Branevia.HorizonChase.Replay.Serializer;
using Branevia.HorizonChase.Replay.Util;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Xunit.Abstractions;

// Replays recorded in a race, saved to the local replay file and to Steam, read back as ghosts.
public class ReplayTests
{
    readonly ITestOutputHelper _out;
    public ReplayTests(ITestOutputHelper output) { _out = output; }

    const string Track = "san_francisco_01";
    const float RaceTime = 83f, Step = 1f / 30f, MaxSpeed = 60f, MaxLateralSpeed = 4f;

    // A car's run as ReplayManager records it: distance along the track, lateral offset, animation and nitro changes.
    static List<ReplaySample> Drive()
    {
        var samples = new List<ReplaySample>();
        float distance = 0, speed = 0;
        for (float t = Step; t <= RaceTime; t += Step)
        {
            bool nitro = t % 20 > 15;
            float target = t % 11 < 8 ? MaxSpeed * (nitro ? 1f : 0.85f) : MaxSpeed * 0.5f; // brakes for a bend every 11 s
            speed = Mathf.MoveTowards(speed, target, 12f * Step);
            distance += speed * Step;
            samples.Add(new ReplaySample
            {
                Time = t, Distance = distance, XOffset = 3.5f * Mathf.Sin(t * MaxLateralSpeed / 3.5f),
                AnimationState = new EventTimeStamp(t, t % 11 < 8 ? 1 : 3), NitroAnimation = new EventTimeStamp(t, nitro ? 1 : 0)
            });
        }
        return samples;
    }

    static AnimationCurve Curve(IReplaySerializationStrategy recording, string name) =>
        (AnimationCurve)typeof(CompressedReplaySerializer).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(recording);

    // The compressor's bound on a curve, from CompressedReplaySerializer's constants: its fit tolerance, half a step of the 14-bit
    // key values over their range, how far the car moves in half a step of the 10-bit key times, and the slope lost to the
    // 8-bit tangent angles (2*pi/255 apart) over the longest gap between keys (a Hermite segment strays gap * slope error / 4).
    static float Bound(AnimationCurve keys, float tolerance, float range, float speed, float finish)
    {
        float q = 2 * Mathf.PI / 255, slopeError = 0;
        for (int k = 0; k * q < Mathf.PI / 2 && Mathf.Tan(k * q) < speed; k++)
        {
            float low = Mathf.Tan(k * q), mid = Mathf.Tan((k + 0.5f) * q), high = Mathf.Tan((k + 1) * q);
            slopeError = Math.Max(slopeError, Math.Max(Math.Min(mid, speed) - low, mid < speed ? high - mid : 0));
        }
        float gap = Enumerable.Range(1, keys.length - 1).Max(i => keys[i].time - keys[i - 1].time);
        return tolerance + range / 16383 / 2 + speed * finish / 1023 / 2 + gap * slopeError / 4;
    }

    [Fact]
    public void RaceSavedToTheReplayFileComesBackAsTheSameGhost()
    {
        var user = Online.Launch();
        var local = new SaveDataReplayPlatform();
        var combined = new CombinedReplayPlatform(local);
        combined.Initialize();

        var samples = Drive();
        IReplaySerializationStrategy recording = ReplaySerializerFactory.GetSerializer();
        foreach (var sample in samples) recording.AddSample(sample);
        float finish = samples[samples.Count - 1].Time;
        byte[] data = recording.Serialize(finish);
        _out.WriteLine($"{samples.Count} samples -> {data.Length} bytes");
        // As ReplayManager.SaveReplay: the run becomes the user's local best, then goes to every platform.
        LocalReplayCache.UpdateCachedData(user, Track, new LocalReplayTrackData { TrackId = Track, CarId = "bliss", Time = finish, ReplayData = data });
        // A slower run afterwards leaves the local best as it is.
        LocalReplayCache.UpdateCachedData(user, Track, new LocalReplayTrackData { TrackId = Track, CarId = "cruiser", Time = finish + 1, ReplayData = new byte[] { 3, 0, 0, 0 } });
        combined.SaveReplay(Track, new ReplayMetadata(user) { CarId = "bliss", TotalTime = finish }, data);
        string file = System.IO.Path.Combine(Application.persistentDataPath, PcInputPlatform.GetFileNameToSave(user, "replay_data"));
        Online.Frames(() => System.IO.File.Exists(file));

        // Next session: the users and their replay file are loaded again.
        var again = Online.Launch(keepSaves: true);
        Assert.NotSame(user, again);
        combined = new CombinedReplayPlatform(new SaveDataReplayPlatform());
        combined.Initialize();
        List<ReplayMetadata> listed = null;
        combined.GetMetadata(EOnlineUserFilter.Global, Track, 1, 5, result => listed = result);
        Online.Frames(() => listed != null);
        var entry = Assert.Single(listed);
        Assert.Equal((again.Name, "bliss", finish, 1), (entry.UserName, entry.CarId, entry.TotalTime, entry.PositionAtLeaderboard));

        byte[] read = null;
        Assert.True(combined.GetReplayData(Track, entry.PlatformUser, bytes => read = bytes));
        var ghost = ScriptableObject.CreateInstance<ReplayPlayer>();
        Assert.True(ghost.Load(read, entry.TotalTime));

        // What the player races is what was saved: the file keeps the recorded bytes.
        Assert.Equal(data, read);
        float alongBound = Bound(Curve(recording, "_positionCurve"), 0.35f, 10024f, MaxSpeed, finish);
        float acrossBound = Bound(Curve(recording, "_offsetCurve"), 1.3f, 22f, MaxLateralSpeed, finish);
        float worstAlong = 0, worstAcross = 0;
        foreach (var sample in samples)
        {
            var played = ghost.GetSample(sample.Time);
            worstAlong = Math.Max(worstAlong, Math.Abs(played.Distance - sample.Distance));
            worstAcross = Math.Max(worstAcross, Math.Abs(played.XOffset - sample.XOffset));
        }
        _out.WriteLine($"worst along {worstAlong} (bound {alongBound}), across {worstAcross} (bound {acrossBound})");
        Assert.InRange(worstAlong, 0, alongBound);
        Assert.InRange(worstAcross, 0, acrossBound);
    }

    [Fact]
    public void LegacyReplayReaderReadsWhatItsWriterWroteAndNothingElse()
    {
        // The test program is the application here: it turns on BinaryFormatter as the game project's build setting asks.
        AppContext.SetSwitch("System.Runtime.Serialization.EnableUnsafeBinaryFormatterSerialization", true);
        var samples = Drive();
        var writer = new ReplaySerializer();
        writer.SetCarId("bliss");
        writer.SetTotalTime(RaceTime);
        foreach (var sample in samples) writer.AddSample(sample);
        byte[] bytes = writer.Serialize(RaceTime);

        var reader = new ReplaySerializer();
        Assert.True(reader.Deserialize(bytes, RaceTime));
        Assert.Equal(("bliss", RaceTime), (reader.GetCarId(), reader.GetTotalTime()));
        // Every sample reads back as written; reading ends with the last one loaded.
        foreach (var sample in samples.Take(samples.Count - 1))
        {
            Assert.True(reader.ReadNextSample(sample.Time, out var read));
            Assert.Equal((sample.Distance, sample.XOffset, sample.AnimationState.EventId, sample.NitroAnimation.EventId),
                (read.Distance, read.XOffset, read.AnimationState.EventId, read.NitroAnimation.EventId));
        }
        Assert.False(reader.ReadNextSample(samples[samples.Count - 1].Time, out _));

        // A file holding other types than the replay's is refused.
        var stream = new System.IO.MemoryStream();
        new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, new System.Collections.ArrayList { "not a replay" });
        Assert.Throws<System.Runtime.Serialization.SerializationException>(() => ReplaySerializer.GetDeserialize(stream.ToArray()));
    }

    [Fact]
    public void RaceGhostGoesToSteamAsALeaderboardEntryAndComesBack()
    {
        var user = Online.LaunchThroughSteam();
        var game = Online.LoadRace(Track, "bliss");
        Online.Finish(game);
        // ReplayManager kept the run as the local best and handed it to Steam (SteamReplayPlatform through the factory's platform).
        var local = LocalReplayCache.GetCachedData(user, Track);
        Assert.Equal(game.PlayerCar.LapTimes.TotalTime, local.Time, 3);

        for (int i = 0; i < 10; i++) Online.Frame(); // Steam answers the upload's calls
        // A slower run of the track is offered too: Steam keeps the best time, with its replay.
        ReplayManager.Platform.SaveReplay(Track, new ReplayMetadata(user) { CarId = "cruiser", TotalTime = local.Time + 5 }, new byte[] { 3, 0, 0, 0 });
        for (int i = 0; i < 10; i++) Online.Frame();
        Assert.True(Steamworks.SteamRemoteStorage.FileExists(Track + ".rpdata")); // the best run's shared copy kept, not written over

        List<ReplayMetadata> listed = null;
        ReplayManager.Platform.GetMetadata(EOnlineUserFilter.Global, Track, 1, 5, result => listed = result);
        Online.Frames(() => listed != null);
        var entry = Assert.Single(listed);
        Assert.Equal((true, 1, "Player", "bliss", user), (entry.IsOnline, entry.PositionAtLeaderboard, entry.UserName, entry.CarId, entry.LocalUser));
        Assert.Equal(local.Time, entry.TotalTime, 3);

        byte[] ghost = null;
        Assert.True(ReplayManager.Platform.GetReplayData(Track, entry.PlatformUser, bytes => ghost = bytes));
        Online.Frames(() => ghost != null);
        Assert.Equal(local.ReplayData, ghost);
    }

    [Fact]
    public void OnlineBoardAfterARaceWithoutAGhostRanksTheRace()
    {
        using var web = new LocalWeb(); // the UI scene's downloads
        // A new process holds no replay platform nor cached runs yet.
        ((System.Collections.IDictionary)typeof(LocalReplayCache).GetField("_cachedUserData", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        typeof(ReplayManager).GetField("_platform", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Play.LaunchToMenu();
        var platform = (PcInputPlatform)InputHandler.Instance.Platform;
        var exceptions = Play.Exceptions(() =>
        {
            // Signed in to Steam, a World Tour race driven to the finish without a ghost: the HUD shows the campaign's results.
            platform.LoginDefaultUser();
            Online.Frames(() => ((PcInputUser)platform.DefaultUser).SteamId != 0);
            Online.Finish(Online.LoadRace(Track, "bliss"));
            Assert.False(StaticData.HasReplayData);
            Online.Frames(() => UIStateManager.IsStateActive("RESULTS_CAMPAIGN"));
            var board = UnityEngine.Object.FindObjectOfType<ResultsOnlineViewModel>();
            Online.Frames(() => !board.IsLoading.Value);
            var row = Assert.Single(board.GetComponentsInChildren<GhostSelectionButton>(), b => b.name != "ghost");
            Assert.Equal(("1", platform.DefaultUser.Name), (row.Position.text, row.Name.text));
        });
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions.Distinct()));
    }
}
