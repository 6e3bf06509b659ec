using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.NewUI.Component;
using UnityEngine;
using Xunit;

// The race behind the menus (LoadBackgroundRace) and the car StaticData.CarId names.
public class MenuRaceTests : System.IDisposable
{
    public void Dispose() => Play.Leave();

    [Fact]
    public void TheMenusBackgroundRaceDrivesTheCarItPickedFromThePlayersOwn()
    {
        using var web = new LocalWeb(); // the UI scene's downloads
        Play.LaunchToMenu();
        var exceptions = Play.Exceptions(() =>
        {
            // Placed in a menu scene in the game. The host's scenes don't hold it: which scene is not known, and the scenes the title
            // loads come before a profile owns the cars and races its Start picks from.
            new GameObject("BackgroundRace").AddComponent<LoadBackgroundRace>();
            Play.Until(() => RRApplication.Instance != null && RRApplication.Instance.Initialized && RRApplication.Instance.Game.TotalLaps == int.MaxValue);
        });
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));

        string driven = RRApplication.Instance.CarModelManager.GetPlayerCarId(0);
        Assert.NotNull(UserProfilePersistence.Instance.GetPlayerCar(driven));
        Assert.Equal(driven, StaticData.CarId);
    }
}
