/*
 * Fades the engine clip layers by the car's normalized RPM every LateUpdate once Initialize has
 * run. It also plays a shift sound on gear changes while the car is accelerating. Initialize loads
 * the car's motor clips without edges, sets the pitch range and mixer group, and subscribes to the
 * gear box.
 */
using UnityEngine;
using Branevia.Sound;

public class PlayerEngineSound : AudioFadeComponent
{
    private PlayerCar m_playerCar;
    private bool m_init;
    private string m_shiftGearSoundGroupUp;

    void LateUpdate()
    {
        if (!m_init) return;
        UpdateValue(m_playerCar.NormalizedRPM, VolumeMultiplier);
    }

    public void UpdateValueBeforeInitialization(float p_value)
    {
        // Bypasses the m_init gate that LateUpdate uses and drives the layers with a value from
        // the caller.
        UpdateValue(p_value, VolumeMultiplier);
    }

    public void Initialize(PlayerCar p_playerCar)
    {
        m_playerCar = p_playerCar;
        SetShiftGearSoundGroup(m_playerCar.PropertyManager.CarModel.MotorType);
        m_playerCar.GearBox.OnGearChange += HandleGearChange;

        SetListOfClips(m_playerCar.MotorSounds);
        // Object has pitch range depending on player type
        MinPitch = m_playerCar.MinMotorPitch;
        // Set after SetListOfClips, so the elements were built with the previous range;
        // UpdateValue passes the new one on the next update.
        MaxPitch = m_playerCar.MaxMotorPitch;
        // Falls back to the shared motor group when the car has none of its own.
        SetAudioMixerGroup(m_playerCar.EngineAudioMixerGroup == null ? RRApplication.Instance.Audio.MotorGroup : m_playerCar.EngineAudioMixerGroup);
        m_init = true;
    }

    private void SetShiftGearSoundGroup(MotorType p_type)
    {
        // The motor type name is lowercased into the group name once, here, and reused on every
        // gear change.
        m_shiftGearSoundGroupUp = string.Format("sfx_player_shiftgear_{0}_up", p_type.ToString().ToLower());
    }

    void HandleGearChange(int p_currentGear)
    {
        if(RRApplication.Instance.Game.HasGameFinished)
        {
            // Once the game has finished, the next gear change removes this handler and plays
            // nothing.
            m_playerCar.GearBox.OnGearChange -= HandleGearChange;
            return;
        }
        if(m_playerCar.IsAccelerating)
            DoctorAudio.Play2D(m_shiftGearSoundGroupUp);
    }

    void OnDestroy()
    {
        if (m_playerCar == null) return;
        if (m_playerCar.GearBox == null) return;
        m_playerCar.GearBox.OnGearChange -= HandleGearChange;
    }
}
