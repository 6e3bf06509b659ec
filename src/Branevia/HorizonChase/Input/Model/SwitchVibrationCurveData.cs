/*
 * A VibrationCurve plus the Switch vibration channel it belongs to.
 */
using System;

namespace Branevia.HorizonChase.Input.Model
{
    [Serializable]
    public class SwitchVibrationCurveData : VibrationCurve
    {
        public ESwitchVibrationChannel Channel;
    }
}
