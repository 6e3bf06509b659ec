using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using Xunit;

// The World Tour's tokens and what they unlock (PlayerItemValidator, UnlockRule).
public class CampaignTests : System.IDisposable
{
    public void Dispose() => Play.Leave();

    static UserProfilePersistence Profile => UserProfilePersistence.Instance;

    [Fact]
    public void ACityOpensOnceTheTokensReachItsCostAndNotBefore()
    {
        Play.Launch();
        // A new profile holds the first cup, its free city and that city's first race.
        Assert.NotNull(Profile.GetPlayerCity("01_san_francisco"));
        Assert.Null(Profile.GetPlayerRace("san_francisco_02"));

        // First place in san_francisco_01 is worth its 20-token prize: the next race opens, but Sequoia costs 30.
        Profile.GetPlayerRace("san_francisco_01").BestPosition = 1;
        PlayerItemValidator.Validate();
        Assert.Equal(20, Profile.UserProfile.NumberOfTokens);
        Assert.NotNull(Profile.GetPlayerRace("san_francisco_02"));
        Assert.Null(Profile.GetPlayerCity("02_sequoia_national_park"));

        // Coins count as tokens too: 20 + 10 reaches the cost.
        Profile.GetPlayerRace("san_francisco_01").CoinsCollected = 10;
        PlayerItemValidator.Validate();
        Assert.Equal(30, Profile.UserProfile.NumberOfTokens);
        Assert.NotNull(Profile.GetPlayerCity("02_sequoia_national_park"));
        Assert.NotNull(Profile.GetPlayerRace("sequoia_national_park_01"));
        Assert.Null(Profile.GetPlayerCity("03_los_angeles"));
    }

    [Fact]
    public void ValidationGrantsWhatTheUnlockTriggersSay()
    {
        Play.Launch();
        // Start-unlocked: the cruiser, the California tournament on Easy and the 12-race endurance.
        Assert.NotNull(Profile.GetPlayerCar("cruiser"));
        Assert.True(Profile.HasCupUnlockedForTournament("01_california", UserProfile.ETournamentMode.Easy));
        Assert.True(Profile.IsEnduranceUnlocked(UserProfile.EEnduranceMode.Races12));
        Assert.False(Profile.IsEnduranceUnlocked(UserProfile.EEnduranceMode.Races36));
        Assert.False(Profile.IsLiveTrialsModeUnlocked());
        Assert.Null(Profile.GetPlayerCar("bliss"));

        // 150 tokens (a win's 20 plus 130 fuel) buy the Chile cup, whose opening brings Live Trials (not the 36-race endurance);
        // the tokens also buy the 40-token bliss. Gold in the California tournament opens Chile's.
        var race = Profile.GetPlayerRace("san_francisco_01");
        race.BestPosition = 1;
        race.FuelRemaining = 130;
        Profile.UpdateBestPositionInTournament("01_california", UserProfile.ETournamentMode.Easy, 1);
        PlayerItemValidator.Validate(false);
        Assert.True(Profile.HasCupUnlocked("02_chile"));
        Assert.True(Profile.IsLiveTrialsModeUnlocked());
        Assert.False(Profile.IsEnduranceUnlocked(UserProfile.EEnduranceMode.Races36));
        Assert.NotNull(Profile.GetPlayerCar("bliss"));
        Assert.True(Profile.HasCupUnlockedForTournament("02_chile", UserProfile.ETournamentMode.Easy));
    }

    [Fact]
    public void ARaceEarnsItsPlacesTokensAndTheProfileKeepsTheBestPlace()
    {
        RaceScene.RegisterAll();
        Play.Launch();
        StaticData.StartGameMode(EGameMode.Campaign);
        var campaign = (CampaignGameModeData)StaticData.GameModeData;
        campaign.PlayerCars[0] = "cruiser";
        LoadingManager.Instance.CacheTrack("san_francisco_01");
        Play.Race();
        Play.Finish(3);

        // 3rd is worth 20 - 2 * 20 / 5 = 12 of the race's tokens; the fuel left counts too (no coins were picked up).
        var race = Profile.GetPlayerRace("san_francisco_01");
        Assert.Equal(3, race.BestPosition);
        Assert.Equal(12, campaign.FinalPositionScore);
        Assert.Equal(12 + campaign.FinalFuelScore, Profile.UserProfile.NumberOfTokens);
        Assert.NotNull(Profile.GetPlayerRace("san_francisco_02"));

        // Raced again for 7th: no tokens, nothing lost; the best place is what the next launch finds.
        int tokens = Profile.UserProfile.NumberOfTokens;
        Play.Race();
        Play.Finish(7);
        Assert.Equal(tokens, Profile.UserProfile.NumberOfTokens);
        Play.Frames(1);
        Play.Launch(keepSaves: true);
        Assert.Equal(3, Profile.GetPlayerRace("san_francisco_01").BestPosition);
    }
}
