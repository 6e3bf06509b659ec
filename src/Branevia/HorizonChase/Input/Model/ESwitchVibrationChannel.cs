/*
 * Pairs a low and a high frequency channel for each side, so each low channel is even and its high
 * channel is that number plus one.
 */
namespace Branevia.HorizonChase.Input.Model
{
    public enum ESwitchVibrationChannel
    {
        CenterLowFrequency = 0,
        CenterHighFrequency = 1,

        ActionSideLowFrequency = 2,
        ActionSideHighFrequency = 3,

        ActionOppositeSideLowFrequency = 4,
        ActionOppositeSideHighFrequency = 5,

        LeftLowFrequency = 6,
        LeftHighFrequency = 7,

        RightLowFrequency = 8,
        RightHighFrequency = 9
    }
}
