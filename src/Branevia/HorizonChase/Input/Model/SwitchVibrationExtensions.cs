/*
 * Classifies Switch vibration channels by frequency band and by the side they act on.
 * Action-relative channels are resolved against the side where the haptic action happens.
 */
namespace Branevia.HorizonChase.Input.Model
{
    public static class SwitchVibrationExtensions
    {
        /// <summary>
        /// Five channels count as high frequency, and any other value returns false.
        /// </summary>
        public static bool IsHighFrequency(this ESwitchVibrationChannel channel)
        {
            switch (channel)
            {
                case ESwitchVibrationChannel.CenterHighFrequency:
                case ESwitchVibrationChannel.ActionSideHighFrequency:
                case ESwitchVibrationChannel.ActionOppositeSideHighFrequency:
                case ESwitchVibrationChannel.LeftHighFrequency:
                case ESwitchVibrationChannel.RightHighFrequency:
                    return true;
            }

            return false;
        }

        public static bool IsCenter(this ESwitchVibrationChannel channel)
        {
            switch (channel)
            {
                case ESwitchVibrationChannel.CenterHighFrequency:
                case ESwitchVibrationChannel.CenterLowFrequency:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Left and Right swap. Center, or any other value, stays Center.
        /// </summary>
        public static EHapticFeedbackSide GetOpposite(this EHapticFeedbackSide side)
        {
            switch (side)
            {
                case EHapticFeedbackSide.Left:
                    return EHapticFeedbackSide.Right;
                
                case EHapticFeedbackSide.Right:
                    return EHapticFeedbackSide.Left;
            }

            return EHapticFeedbackSide.Center;
        }

        /// <summary>
        /// Fixed left and right channels return their own side, action-side channels return
        /// actionSide, and opposite-side channels return its opposite. Example:
        /// ActionOppositeSideHighFrequency with actionSide Left gives Right, and with the default
        /// Center gives Center. The center channels fall through to Center.
        /// </summary>
        public static EHapticFeedbackSide GetSide(this ESwitchVibrationChannel channel, 
            EHapticFeedbackSide actionSide = EHapticFeedbackSide.Center)
        {
            switch (channel)
            {
                case ESwitchVibrationChannel.LeftLowFrequency:
                case ESwitchVibrationChannel.LeftHighFrequency:
                    return EHapticFeedbackSide.Left;

                case ESwitchVibrationChannel.RightLowFrequency:
                case ESwitchVibrationChannel.RightHighFrequency:
                    return EHapticFeedbackSide.Right;

                case ESwitchVibrationChannel.ActionSideLowFrequency:
                case ESwitchVibrationChannel.ActionSideHighFrequency:
                    return actionSide;

                case ESwitchVibrationChannel.ActionOppositeSideLowFrequency:
                case ESwitchVibrationChannel.ActionOppositeSideHighFrequency:
                    return actionSide.GetOpposite();
            }

            return EHapticFeedbackSide.Center;
        }
    }
}
