/*
 * Drives controller rumble for up to four players from a hidden singleton created by Init. Trigger
 * looks up a vibration by type, preferring a one-shot pulse curve and otherwise a constant fade.
 * It hands that to the player's PlayerVibrationHelper, which keeps one MotorVibrationHelper per
 * motor. Each frame Update advances every helper and sends the small and big motor values to the
 * player's input user. It forces zero while paused, after the player's race has ended, or when
 * rumble is off in the profile. Without Init no component exists to run Update, so triggered
 * vibrations are never sent.
 */
using System;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Data;
using UnityEngine;

namespace Branevia.HorizonChase.Input {
    public class HapticFeedback : MonoBehaviour
    {
        /// <summary>
        /// Indexed by playerId, so an id outside 0 to 3 makes Trigger throw. Entries are created
        /// lazily on the first Trigger.
        /// </summary>
        private static readonly PlayerVibrationHelper[] _players = new PlayerVibrationHelper[4];

        private static HapticFeedback _instance;

        public static void Init()
        {
            if (_instance == null)
            {
                _instance = new GameObject("~HapticFeedback").AddComponent<HapticFeedback>();
            }
        }

        public static void Stop(int playerId, EHapticFeedbackType feedbackType)
        {

        }

        public static void Trigger(int playerId, EHapticFeedbackType feedbackType, EHapticFeedbackSide side = EHapticFeedbackSide.Center)
        {
            if (_players[playerId] == null)
            {
                _players[playerId] = new PlayerVibrationHelper();
            }

            VibrationPulseData pulse = PadVibrationData.GetVibrationCurve(feedbackType);
            if (pulse != null)
            {
                _players[playerId].Pulse(pulse.SmallMotor, pulse.BigMotor);
            }
            else
            {
                ConstantVibrationData constant = PadVibrationData.GetConstantVibration(feedbackType);
                if (constant != null)
                {
                    _players[playerId].FadeToValue(constant.SmallMotor, constant.BigMotor, constant.FadeTime);
                }
            }
        }  

        void OnDisable()
        {
            for (int i = 0; i < _players.Length; i++)
            {
                if (_players[i] == null) continue;
                _players[i].Reset();

                if (i < InputHandler.Instance.Players.Count)
                {
                    InputHandler.Instance.Players[i].User.SetVibration(0, 0);
                }
            }
        }

        private void Update()
        {
            for (int i = 0; i < _players.Length; i++)
            {
                if (_players[i] == null) continue;
                // Pausing clears all pulse and fade state, so effects do not resume after unpause.
                if (TimeManager.isPaused)
                {
                    _players[i].Reset();
                }

                // Helpers for players that are not connected keep their state but are neither
                // advanced nor sent.
                if (i < 0 || i >= InputHandler.Instance.Players.Count) continue;
                IInputUser input = InputHandler.Instance.Players[i].User;

                float small, big;

                // Here the helper is skipped, not reset, so apart from pausing, a running pulse or
                // fade is frozen rather than cleared.
                if (TimeManager.isPaused || StaticData.CurrentRaceData.PlayerData[i].HasRaceEnded || !UserProfilePersistence.Instance.GetRumble(input))
                {
                    small = big = 0f;
                }
                else
                {
                    _players[i].Update(out small, out big);
                }

                input.SetVibration(small, big);
            }
        }

        class MotorVibrationHelper
        {
            public float CurrentValue { get; private set; }

            private float _pulseTimer;
            private float _pulseDuration;
            private bool _pulse;
            private float _maxForce;
            private AnimationCurve _curve;

            private bool _fade;
            private float _targetValue;
            private float _fadeSpeed;

            private int _lastFrameConstantUpdated;

            public void Pulse(VibrationCurve curve)
            {
                // A null curve leaves this motor untouched, so a pulse can drive one motor while
                // the other keeps its current effect.
                if (curve == null) return;
                CurrentValue = 0f;
                _pulse = true;
                _fade = false;
                _targetValue = 0f;
                _pulseTimer = 0f;
                _pulseDuration = curve.Duration;
                _maxForce = curve.MaxForce;
                _curve = curve.Curve;
            }

            public void FadeToValue(float value, float fadeTime)
            {
                // A running pulse takes priority and blocks constant vibrations until it ends.
                if (_pulse) return;
                // A new fade starts from 0. Refreshing a running fade keeps its current value.
                if (!_fade) CurrentValue = 0;
                _fade = true;
                _targetValue = value;
                // Speed is in full-scale units per second: a fade time of 0.5 gives 2 per second,
                // so reaching 1 from 0 takes 0.5 seconds. Fade times up to 0.01 are treated as
                // instant.
                _fadeSpeed = fadeTime > 0.01f ? 1f / fadeTime : 9999f;
                _lastFrameConstantUpdated = Time.frameCount;
            }

            public void Update()
            {
                if (_pulse)
                {
                    _pulseTimer += Time.deltaTime;
                    if (_pulseTimer > _pulseDuration)
                    {
                        CurrentValue = 0;
                        _pulse = false;
                    }
                    else
                    {
                        // The curve is evaluated at the seconds since the pulse started, scaled by
                        // MaxForce, then kept within 0 to 1.
                        CurrentValue = Mathf.Clamp01(_maxForce * _curve.Evaluate(_pulseTimer));
                    }
                }
                else if (_fade)
                {
                    // Constant vibrations must be re-sent by Trigger every frame. At frame 100, a
                    // last refresh at 97 or earlier sets the target to 0 so the motor fades out,
                    // while a refresh at 98 still holds.
                    if (_lastFrameConstantUpdated < Time.frameCount - 2)
                    {
                        _targetValue = 0f;
                    }

                    CurrentValue = Mathf.MoveTowards(CurrentValue, _targetValue, _fadeSpeed * Time.deltaTime);

                    // Below 0.01 the fade counts as finished and the motor is fully released.
                    if (_targetValue < 0.01f && CurrentValue < 0.01f)
                    {
                        _targetValue = CurrentValue = 0f;
                        _fade = false;
                    }
                }
            }

            public void Reset()
            {
                _pulse = false;
                _fade = false;

                CurrentValue = 0;
                _targetValue = 0;
            }


        }

        class PlayerVibrationHelper
        {
            readonly MotorVibrationHelper _smallMotor = new MotorVibrationHelper();
            readonly MotorVibrationHelper _bigMotor = new MotorVibrationHelper();

            public void Reset()
            {
                _smallMotor.Reset();
                _bigMotor.Reset();
            }

            public void FadeToValue(float smallMotor, float bigMotor, float fadeTime)
            {
                _smallMotor.FadeToValue(smallMotor, fadeTime);
                _bigMotor.FadeToValue(bigMotor, fadeTime);
            }

            public void Pulse(VibrationCurve smallMotor, VibrationCurve bigMotor)
            {
                _smallMotor.Pulse(smallMotor);
                _bigMotor.Pulse(bigMotor);
            }

            public void Update(out float smallMotor, out float bigMotor)
            {
                _smallMotor.Update();
                _bigMotor.Update();

                smallMotor = _smallMotor.CurrentValue;
                bigMotor = _bigMotor.CurrentValue;
            }
        }
  }
}
