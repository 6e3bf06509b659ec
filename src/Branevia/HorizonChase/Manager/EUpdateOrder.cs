/*
 * Defines byte-sized slots that fix the relative update order, spaced to leave room between
 * groups. MaxCount, at 70, is above every other value, so an array of that length can be indexed
 * by any slot.
 */
namespace Branevia.HorizonChase.Manager
{
    public enum EUpdateOrder : byte
    {
        AfterFixedUpdateStartOrder = 5,
        CurvePosition = 10,
        PerPlayerUpdateStartOrder = 15,

        ReplayRecorder = 18,

        CurveSampler = 20,
        CurveSamplerToTrack = 21,

        TrackNode = 25,

        Props = 30,
        EnemyVisibilityVerifier = 35,
        EnemyCars = 40,
        AnotherPlayerCars = 41,
        GhostCar = 42,

        Minimap = 50,

        TireBoundsNotifier = 55,
        WheelSpinner = 56,
        
        AfterLateUpdateStartOrder = 60,

        Collidable = 65,

        MaxCount = 70
    }
}
