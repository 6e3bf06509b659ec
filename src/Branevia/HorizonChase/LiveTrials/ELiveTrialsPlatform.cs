/*
 * Gives each platform its own bit, so values can be combined. All sets all four bits, which is 15.
 */
using System;

namespace Branevia.HorizonChase.LiveTrials
{
    [Flags]
    public enum ELiveTrialsPlatform
    {
        PC = 1,
        PS4 = 1 << 1,
        Switch = 1 << 2,
        XboxOne = 1 << 3,
        All = PC | PS4 | Switch | XboxOne
    }
}
