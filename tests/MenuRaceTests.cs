using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.NewUI.Component;
using UnityEngine;
using Xunit;

// Issue 21: the race behind the menus (LoadBackgroundRace) and the car StaticData.CarId names.
public class MenuRaceTests : System.IDisposable
{
    public void Dispose() => Play.Leave();

    [Fact]
    public void TheMenusBackgroundRaceDrivesTheCarItPickedFromThePlayersOwn()
    {
        RaceScene.RegisterAll();
        Play.Launch();
        // Placed in a menu scene in the game; the host's menu scenes don't hold it yet.
        new GameObject("BackgroundRace").AddComponent<LoadBackgroundRace>();
        Play.Until(() => RRApplication.Instance != null && RRApplication.Instance.Initialized && RRApplication.Instance.Game.TotalLaps == int.MaxValue);

        string driven = RRApplication.Instance.CarModelManager.GetPlayerCarId(0);
        Assert.NotNull(UserProfilePersistence.Instance.GetPlayerCar(driven));
        Assert.Equal(driven, StaticData.CarId);
    }
}
