/*
 * Turns one or more analog axes into a press signal that fires on first deflection and then
 * repeats every RepeatTime seconds while held.
 */
using UnityEngine;

namespace Branevia.HorizonChase.Input {
    public class RepeatableDirectionControl
{
    private readonly InControl.OneAxisInputControl[] _controls;

    public float RepeatTime = 0.3f;
    public float AnalogDeadZone = 0.3f;

    public RepeatableDirectionControl(params InControl.OneAxisInputControl[] controls)
    {
        _controls = controls;
    }

    private float _lastTime;

    private bool _wasPressed;

    public bool WasPressed
    {
        get
        {
            // Evaluated at most once per frame, so every read within a frame returns the same
            // result.
            if (_lastFrameUpdate != Time.frameCount)

            {
                _lastFrameUpdate = Time.frameCount;
                UpdateState();
            }
            return _wasPressed;
        }
    }

    private int _lastFrameUpdate;

    private void UpdateState()
    {
        bool isDirectionPressed = false;
        for (int i = 0; i < _controls.Length; i++)
        {
            if (_controls[i].Value > AnalogDeadZone)
            {
                isDirectionPressed = true; break;
            }
        }

        _wasPressed = false;
        // Uses unscaled time so repeats continue when timescale is 0. Releasing resets _lastTime,
        // so the next press fires at once; a RepeatTime of 0 or less disables firing.
        if (isDirectionPressed && RepeatTime > 0f && Time.unscaledTime - _lastTime > RepeatTime)
        {
            _lastTime = Time.unscaledTime;
            _wasPressed = true;
        }
        if (!isDirectionPressed)
        {
            _lastTime = 0f;
        }
    }
}
}
