using System.IO;
using System.Reflection;
using System.Text;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.Input.Platform.Pc;
using com.branevia.retroracers.model.item.game.race;
using Xunit;

/// <summary>The user profile saved under the Steam ID's folder and loaded back (SteamPersistenceProvider + PcInputPlatform).</summary>
public class ProfileTests
{
    static PcInputPlatform Platform;

    /// <summary>Behind the launch check, with no profile loaded yet (a new process).</summary>
    static UserProfilePersistence Start()
    {
        Chain.Reset();
        Platform = Chain.PassLaunchCheck();
        return UserProfilePersistence.Instance;
    }

    /// <summary>As after a restart: the profile singleton made anew and the default user's profile loaded.</summary>
    static UserProfile LoadInNewSession()
    {
        // Clearing the private singleton field makes Instance build a new object, so Load reads
        // from disk instead of reusing the profile already in memory.
        typeof(UserProfilePersistence).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        UserProfilePersistence.Instance.Load(Platform.DefaultUser);
        return UserProfilePersistence.Instance.UserProfile;
    }

    /// <summary>
    /// Each version is its own file named with a stamp between "!" marks; Load is expected to
    /// prefer the highest valid stamp.
    /// </summary>
    static void SaveVersion(int stamp, string json) =>
        Platform.SaveData(Platform.DefaultUser, "userprofile!" + stamp + "!", Encoding.UTF8.GetBytes(json), null);

    /// <summary>
    /// The folder is taken from the full path of a dummy file name, so it matches wherever the
    /// platform puts saves.
    /// </summary>
    static string SaveFolder => Path.GetDirectoryName(Path.Combine(PcInputPlatform.GetSaveRootPath(), PcInputPlatform.GetFileNameToSave(null, "x")));

    [Fact]
    public void Profile_SavedAndLoadedBack_KeepsProgressAndSettings()
    {
        var persistence = Start();
        persistence.Load(Platform.DefaultUser);
        Assert.True(persistence.UserProfileReady);
        var race = GameItemContainer.Instance.GetGameItem<Race>("san_francisco_01");
        persistence.UpdateRacePosition(race.ItemId, 1);
        persistence.GetPlayerRace(race.ItemId).CoinsCollected = 10;
        persistence.SetLastChosenCar("bliss");
        persistence.SetMusic(0.25f);
        persistence.CommitProfileImmediate();

        var loaded = LoadInNewSession();
        Assert.Equal(persistence.UserProfile.UniqueUserID, loaded.UniqueUserID);
        Assert.Equal(1, loaded.Races.Find(r => r.BaseGameItemId == race.ItemId).BestPosition);
        // Tokens are never set directly: the loaded total is the race's prize plus the 10 coins
        // collected.
        Assert.Equal(race.TokenPrize + 10, loaded.NumberOfTokens);
        Assert.Equal("bliss", loaded.LastChosenCar);
        Assert.Equal(0.25f, loaded.MusicVolume);
    }

    [Fact]
    public void Load_TakesTheNewestValidVersion_SkipsCorruptOnes_AndKeepsFifty()
    {
        Start();
        for (int stamp = 1; stamp <= 52; stamp++)
            SaveVersion(stamp, LitJson.JsonMapper.ToJson(new UserProfile { LastChosenCar = "car" + stamp }));
        // Truncated JSON with the highest stamp, so the newest valid version is 52.
        SaveVersion(53, "{\"NumberOfTokens\": ");

        Assert.Equal("car52", LoadInNewSession().LastChosenCar);
        // 53 versions were written, but only fifty remain after loading.
        Assert.Equal(50, Directory.GetFiles(SaveFolder, "*_userprofile!*").Length);
    }

    [Fact]
    public void Load_OfCorruptVersions_FallsBackToTheOldFile_ThenToANewProfile()
    {
        Start();
        SaveVersion(1, "not a profile");
        // The unstamped file is the fallback once every stamped version fails to parse.
        Platform.SaveData(Platform.DefaultUser, "userprofile", Encoding.UTF8.GetBytes(LitJson.JsonMapper.ToJson(new UserProfile { LastChosenCar = "old" })), null);
        Assert.Equal("old", LoadInNewSession().LastChosenCar);

        Platform.SaveData(Platform.DefaultUser, "userprofile", Encoding.UTF8.GetBytes("{ broken"), null);
        var loaded = LoadInNewSession();
        Assert.True(UserProfilePersistence.Instance.UserProfileReady);
        Assert.NotEqual("old", loaded.LastChosenCar);
        // With both sources broken, a new profile is created holding a single race that has never
        // been placed.
        Assert.Equal(0, Assert.Single(loaded.Races).BestPosition);
    }

    [Fact]
    public void ARaceWhoseTokensBuyACar_NamesItAsTheRacesNewCar()
    {
        RaceScene.RegisterAll();
        Play.Launch();
        // An earlier win with fuel left: 30 tokens open the next race, not yet the 40-token bliss.
        var earlier = UserProfilePersistence.Instance.GetPlayerRace("san_francisco_01");
        earlier.BestPosition = 1;
        earlier.FuelRemaining = 10;
        PlayerItemValidator.Validate();
        Assert.Null(UserProfilePersistence.Instance.GetPlayerCar("bliss"));

        StaticData.StartGameMode(EGameMode.Campaign);
        var campaign = (CampaignGameModeData)StaticData.GameModeData;
        campaign.PlayerCars[0] = "cruiser";
        LoadingManager.Instance.CacheTrack("san_francisco_02");
        Play.Race();
        // Winning here adds tokens that reach the bliss price during the finish.
        Play.Finish(1);
        Assert.NotNull(UserProfilePersistence.Instance.GetPlayerCar("bliss"));
        Assert.Equal("bliss", campaign.LastCarUnlockedId);
    }
}
