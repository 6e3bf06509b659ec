using System;
using System.Text;
using UnityEngine;

/// <summary>
/// This is a test scene. Holding Cross, Circle or Square runs an effect, Triangle steps through the
/// LEDs, and axes and buttons are logged every frame.
/// </summary>
public class LogiWheelTest : MonoBehaviour
{
    int _bumpyRoadEffect;
    int _springEffect;
    int _icyRoadEffect;
    LogiWheel.ELedId _ledState;
    bool _wheelAttached;
    ulong _lastButtonState;
    readonly StringBuilder _pressedButtons = new StringBuilder();

    void DownloadBumpyRoadEffect()
    {
        LogiForceEffect effect = new LogiForceEffect
        {
            Type = 4,
            Duration = uint.MaxValue,
            Periodic = new LogiPeriodicForceParams
            {
                Magnitude = 100,
                Period = 100,
                Direction = 90
            }
        };
        LogiWheel.DownloadForceEffect(ref _bumpyRoadEffect, ref effect);
    }

    void DownloadSpringEffect()
    {
        LogiForceEffect effect = new LogiForceEffect
        {
            Type = 7,
            Duration = uint.MaxValue,
            Condition = new LogiConditionForceParams
            {
                CoefficientPos = 200,
                CoefficientNeg = 200,
                SaturationNeg = 255,
                SaturationPos = 255
            }
        };
        LogiWheel.DownloadForceEffect(ref _springEffect, ref effect);
    }

    void DownloadIcyRoadEffect()
    {
        LogiForceEffect effect = new LogiForceEffect
        {
            Type = 7,
            Duration = uint.MaxValue,
            Condition = new LogiConditionForceParams
            {
                CoefficientPos = -64,
                CoefficientNeg = -64,
                SaturationNeg = 255,
                SaturationPos = 255
            }
        };
        LogiWheel.DownloadForceEffect(ref _icyRoadEffect, ref effect);
    }

    void Start()
    {
        LogiWheel.EErrorCode result = LogiWheel.Init(LogiWheel.LibVersion);

        if (result != LogiWheel.EErrorCode.Success)
        {
            Debug.LogErrorFormat("Fail: LogiWheel.Init {0}", result);
            // Removing the component stops Update from running against an uninitialised library.
            Destroy(this);
        }
    }

    void Update()
    {
        LogiWheelData data = new LogiWheelData();

        // A failed read counts as the wheel being detached.
        if (LogiWheel.ReadState(ref data) == LogiWheel.EErrorCode.Success)
        {
            if (!_wheelAttached)
            {
                Debug.Log("LogiWheel: Supported wheel attached");
                _wheelAttached = true;
                // Effects are downloaded again on every attach, overwriting the stored ids.
                DownloadBumpyRoadEffect();
                DownloadIcyRoadEffect();
                DownloadSpringEffect();
            }
            ProcessWheelData(ref data);
        }
        else
        {
            if (_wheelAttached)
            {
                Debug.Log("LogiWheel: Supported wheel detached");
                _wheelAttached = false;
            }
        }
    }

    bool CheckButtonPressed(ref LogiWheelData wheelData, LogiWheel.EStandardButton button)
    {
        // A press is an edge against the previous frame. For example, with Cross (0x4000) set now
        // and clear last frame, this is true for one frame only.
        return (wheelData.Buttons & (ulong)button) > 0 && (_lastButtonState & (ulong)button) == 0;
    }

    bool CheckButtonReleased(ref LogiWheelData wheelData, LogiWheel.EStandardButton button)
    {
        return (wheelData.Buttons & (ulong)button) == 0 && (_lastButtonState & (ulong)button) > 0;
    }

    void UpdateEffect(ref LogiWheelData wheelData, int effectId, LogiWheel.EStandardButton button)
    {
        if (CheckButtonPressed(ref wheelData, button))
        {
            LogiWheel.StartForceEffect(effectId);
        }
        else if (CheckButtonReleased(ref wheelData, button))
        {
            LogiWheel.StopForceEffect(effectId);
        }
    }

    void LogFormat(string fmt, params object[] args)
    {
        // Console.WriteLine is the .Net way to write to the Editor log.
        // Debug.LogFormat calls Debug.Log which shows a stack trace in the editor when using the in-editor console
        // https://docs.unity3d.com/ScriptReference/StackTraceLogType.html - Used for the log message itself, exceptions, and system messages are always full.
        System.Console.WriteLine(fmt, args);
    }

    void ProcessWheelData(ref LogiWheelData wheelData)
    {
        // X4 prints at least four hex digits per axis.
        LogFormat("W:0x{0:X4} A:0x{1:X4} B:0x{2:X4} C:0x{3:X4}",
            wheelData.SteeringWheel,
            wheelData.AcceleratorPedal,
            wheelData.BrakePedal,
            wheelData.ClutchPedal);

        // The builder is reused each frame, so it is cleared instead of reallocated.
        _pressedButtons.Length = 0;
        // GetValues also yields Intercepted, so that bit is listed when set.
        foreach (LogiWheel.EStandardButton val in Enum.GetValues(typeof(LogiWheel.EStandardButton)))
        {
            if ((wheelData.Buttons & (ulong)val) > 0)
            {
                _pressedButtons.AppendFormat(" {0}", val);
            }
        }

        foreach (LogiWheel.EAdditionalButton val in Enum.GetValues(typeof(LogiWheel.EAdditionalButton)))
        {
            if ((wheelData.AdditionalButtons & (ulong)val) > 0)
            {
                _pressedButtons.AppendFormat(" {0}", val);
            }
        }

        LogFormat("Pressed buttons: {0}", _pressedButtons);

        UpdateEffect(ref wheelData, _bumpyRoadEffect, LogiWheel.EStandardButton.Cross);
        UpdateEffect(ref wheelData, _springEffect, LogiWheel.EStandardButton.Circle);
        UpdateEffect(ref wheelData, _icyRoadEffect, LogiWheel.EStandardButton.Square);

        if (CheckButtonPressed(ref wheelData, LogiWheel.EStandardButton.Triangle))
        {
            // The lit LED moves up one bit per press. Starting from None, 0 << 1 is 0, which wraps
            // to Green1. Red 0x10 shifts to 0x20, which is above All and also wraps.
            _ledState = (LogiWheel.ELedId)((byte)_ledState << 1);

            // loop round if we hit the end
            if ((byte)_ledState == (byte)LogiWheel.ELedId.None || (byte)_ledState > (byte)LogiWheel.ELedId.All)
            {
                _ledState = LogiWheel.ELedId.Green1;
            }

            LogiWheel.SetRpmLeds(_ledState);
        }

        // This must run last, so the press and release checks above compare against the previous
        // frame.
        _lastButtonState = wheelData.Buttons;
    }
}
