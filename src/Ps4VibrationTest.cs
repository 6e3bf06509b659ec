using UnityEngine;
using UnityEngine.UI;

public class Ps4VibrationTest : MonoBehaviour
{
    public Text Label;
    public AnimationCurve PulseCurve;
    private string _format;
    private int _currentSmallValue;
    private int _currentBigValue;
    private float _smallExactValue;
    private float _bigExactValue;
    private float _pulseTimer;
    private float _pulseDuration;
    private bool _smallPulse;
    private bool _bigPulse;

    private void Start()
    {
        // The label's initial text is the format string, with {0} as the small value and {1} as
        // the big one.
        _format = Label.text;
        // The pulse length is the time of the last key. The curve needs at least one key, or this
        // index is out of range.
        _pulseDuration = PulseCurve.keys[PulseCurve.keys.Length - 1].time;
    }

    private void UpdateAxis(ref int value, ref float exact, float input)
    {
        // Full deflection changes the value by 60 per second, clamped to 0..255. The unrounded
        // value is kept between frames, so small steps add up. If the value was set
        // elsewhere (by a pulse), the stored value starts again from it.
        if (Mathf.RoundToInt(exact) != value)
        {
            exact = value;
        }
        exact = Mathf.Clamp(exact + (input * 60) * Time.deltaTime, 0, 255);
        value = Mathf.RoundToInt(exact);
    }

    private void UpdatePulse(out int value)
    {
        _pulseTimer += Time.deltaTime;
        if (_pulseTimer > _pulseDuration)
        {
            _smallPulse = _bigPulse = false;
            value = 0;
            return;
        }
        // Curve values from 0 to 1 map to 0..255. While a pulse runs, it overwrites the
        // axis-driven value.
        value = Mathf.RoundToInt(255 * PulseCurve.Evaluate(_pulseTimer));
    }

    void Update()
    {
        float vibrationSmallValue = Input.GetAxis("joystick 1 analog 5");
        float vibrationLargeValue = Input.GetAxis("joystick 1 analog 6");
        
        UpdateAxis(ref _currentSmallValue, ref _smallExactValue, vibrationSmallValue);
        UpdateAxis(ref _currentBigValue, ref _bigExactValue, vibrationLargeValue);

        // If both buttons go down in the same frame, only the small pulse starts.
        if (Input.GetKeyDown(KeyCode.Joystick1Button0) || Input.GetKeyDown(KeyCode.X))
        {
            _smallPulse = true;
            _pulseTimer = 0;
        }
        else if (Input.GetKeyDown(KeyCode.Joystick1Button1) || Input.GetKeyDown(KeyCode.O))
        {
            _bigPulse = true;
            _pulseTimer = 0;
        }

        // Small takes precedence, so a big pulse already running is paused while a small one
        // plays.
        if (_smallPulse)
        {
            UpdatePulse(out _currentSmallValue);
        }
        else if (_bigPulse)
        {
            UpdatePulse(out _currentBigValue);
        }
        
        Label.text = string.Format(_format, _currentSmallValue, _currentBigValue);
    }
}
