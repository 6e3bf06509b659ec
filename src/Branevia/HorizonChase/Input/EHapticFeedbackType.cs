/*
 * Lists haptic feedback triggers grouped by tens: track surface in the 10s, nitro and start in the
 * 20s, pickups in the 30s and collisions in the 40s.
 */
namespace Branevia.HorizonChase.Input
{
    public enum EHapticFeedbackType
    {
        /// <summary>
        /// None takes 0 implicitly, so an unset value means no feedback. A new trigger fits its
        /// group's free numbers, such as 33 for another pickup.
        /// </summary>
        None,

        OutsideTrack                    = 10,
        OnCurb                          = 11,

        NitroUsed                       = 20,
        NitroEmpty                      = 21,
        PerfectStartSuccess             = 22,
        PerfectStartFail                = 23,
        NitroCoinBoost                  = 24,

        FuelPickup                      = 30,
        NitroPickup                     = 31,
        CoinPickup                      = 32,

        CollisionProp                   = 40,
        CollisionCarFront               = 41,
        CollisionCarBack                = 42,
        CollisionCarLateral             = 43
    }
}
