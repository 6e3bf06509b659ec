/*
 * Drives a car's tire sounds in two ways: curb layers through the inherited fade system, and
 * per-tire looping surface and drift groups named by the track particle data under each tire.
 * Initialize loads the curb clips with edges and routes them to the terrain mixer group. Update
 * runs on one share of frames per player and checks drift and surface sounds for the left and
 * right tire. It then fades the curb layers by car speed or silences them. Playing sounds are
 * tracked per tire in two dictionaries, and each AudioSource is named after its group so a change
 * of surface can be detected.
 */
using UnityEngine;
using System.Collections.Generic;
using Branevia.HorizonChase.Data;
using Branevia.Sound;

public class PlayerCarTireSound : AudioFadeComponent
{

    private BaseCar m_car;
    private bool m_init;
    private ParticleInstantiator m_particle;
    private PlayingSound m_driftingSound;
    private PlayingSound m_defaultSound;

    private Dictionary<TireBoundsNotifier, PlayingSound> m_dicDrift;
    private Dictionary<TireBoundsNotifier, PlayingSound> m_dicDefault;


    public void Initialize(BaseCar p_car)
    {
        m_car = p_car;
        m_dicDefault = new Dictionary<TireBoundsNotifier, PlayingSound>();
        m_dicDrift = new Dictionary<TireBoundsNotifier, PlayingSound>();
        m_particle = m_car.View.TireListener as ParticleInstantiator;
        // Edges mode places the curb layers' Targets at 1/n, 2/n up to 1, so no layer sits at zero
        // speed.
        SetListOfClips(RRApplication.Instance.Audio.CurbSounds, true);

        SetAudioMixerGroup(RRApplication.Instance.Audio.TerrainGroup);
        m_init = true;
    }

    void Update()
    {
        if (!m_init) return;
        if (m_particle == null) return;
        if (m_particle.TrackInfo == null) return;
        int numPlayers = StaticData.NumPlayers;
        int playerId = m_car.View.Track.PlayerId;
        // Spreads the work across players: with 4 players, player 2 runs on frames 2, 6, 10 and so
        // on, so each car updates once every NumPlayers frames.
        if (Time.frameCount % numPlayers != playerId)
            return;

        CheckSounds(m_car.View.TireListener.LeftTireNotifier);
        CheckSounds(m_car.View.TireListener.RightTireNotifier);
        if (m_particle.TrackInfo.HasCurb)
        {
            CheckCurbSound(m_car.View.TireListener.LeftTireNotifier.IsAtCurb, m_car.View.TireListener.RightTireNotifier.IsAtCurb);
        }
        else
        {
            // A multiplier of 0 drives every curb layer to volume 0, which pauses it.
            UpdateValue(0, 0);
        }
    }

    private void CheckSounds(TireBoundsNotifier p_notifier)
    {
        CheckDrift(p_notifier);
        CheckDefaultSound(p_notifier);
    }

    private void CheckDefaultSound(TireBoundsNotifier p_notifier)
    {
        if (RRApplication.Instance.Game.HasGameFinished)
            return;
        bool l_enoughSpeed = (m_car.CurrentSpeedKPH > 30);
        // A tracked sound that has stopped counts as not playing and is replaced by a fresh one
        // below.
        bool l_isAlreadyPlaying = m_dicDefault.ContainsKey(p_notifier) && m_dicDefault[p_notifier].IsPlaying;
        bool l_hasSomeDefaultSound = !string.IsNullOrEmpty(GetDefaultGroupName(p_notifier));
        if (l_enoughSpeed && l_hasSomeDefaultSound)
        {
            var l_group = GetDefaultGroupName(p_notifier);
            if (!l_isAlreadyPlaying)
            {
                // An unregistered group leaves the tire silent for now; the check repeats on this
                // player's next update.
                if (!DoctorAudio.HasRegisteredSoundGroup(l_group))
                    return;
                m_dicDefault[p_notifier] = DoctorAudio.Play3D(l_group, transform.position, true);
                // The group name stored on the AudioSource lets a later call see whether the tire
                // has moved to a surface with a different group.
                m_dicDefault[p_notifier].AudioSource.name = l_group;
                m_dicDefault[p_notifier].AudioSource.panStereo = GetPan(p_notifier);
                m_dicDefault[p_notifier].AudioSource.outputAudioMixerGroup = RRApplication.Instance.Audio.TerrainGroup;
            }
            else
            {
                // The surface group changed, so the old loop is stopped and one for the new group
                // is started with the same pan and mixer group.
                if (!m_dicDefault[p_notifier].AudioSource.name.Equals(l_group))
                {
                    m_dicDefault[p_notifier].Stop();
                    if (!DoctorAudio.HasRegisteredSoundGroup(l_group))
                        return;
                    m_dicDefault[p_notifier] = DoctorAudio.Play3D(GetDefaultGroupName(p_notifier), transform.position, true);
                    m_dicDefault[p_notifier].AudioSource.name = l_group;
                    m_dicDefault[p_notifier].AudioSource.panStereo = GetPan(p_notifier);
                    m_dicDefault[p_notifier].AudioSource.outputAudioMixerGroup = RRApplication.Instance.Audio.TerrainGroup;
                }
            }
        }
        else if (!l_enoughSpeed || !l_hasSomeDefaultSound)
        {
            // Reached when speed is 30 km/h or less or the surface has no default group.
            if (l_isAlreadyPlaying)
            {
                // Stop
                m_dicDefault[p_notifier].Stop();
            }
        }
    }

    private void CheckDrift(TireBoundsNotifier p_notifier)
    {
        // Drift sounds stop being updated once results are shown, while the default sound keeps
        // being checked until the game has finished.
        if(RRApplication.Instance.Game.HasResultShown)
            return;
        var l_isDrifting = m_car.IsDrifting;
        var l_isAlreadyPlaying = m_dicDrift.ContainsKey(p_notifier) && m_dicDrift[p_notifier].IsPlaying;
        bool l_hasSomeDrift = !string.IsNullOrEmpty(GetDriftGroupName(p_notifier));
        if (l_isDrifting && l_hasSomeDrift)
        {
            var l_group = GetDriftGroupName(p_notifier);
            if (!l_isAlreadyPlaying)
            {
                if (string.IsNullOrEmpty(l_group)) return;    //the sound groups were not loaded.
                if (!DoctorAudio.HasRegisteredSoundGroup(l_group))
                    return;
                m_dicDrift[p_notifier] = DoctorAudio.Play3D(l_group, transform.position, true);
                m_dicDrift[p_notifier].AudioSource.panStereo = GetPan(p_notifier);
                m_dicDrift[p_notifier].AudioSource.name = l_group;

                m_dicDrift[p_notifier].AudioSource.outputAudioMixerGroup = RRApplication.Instance.Audio.TerrainGroup;
            }
            else
            {
                
                if (!m_dicDrift[p_notifier].AudioSource.name.Equals(l_group))
                {
                    m_dicDrift[p_notifier].Stop();
                    if(!string.IsNullOrEmpty(l_group)) {
                        m_dicDrift[p_notifier] = DoctorAudio.Play3D(l_group, transform.position, true);
                        m_dicDrift[p_notifier].AudioSource.name = l_group;
                        m_dicDrift[p_notifier].AudioSource.panStereo = GetPan(p_notifier);
                        m_dicDrift[p_notifier].AudioSource.outputAudioMixerGroup = RRApplication.Instance.Audio.TerrainGroup;
                    }
                }
            }
        }
        else if (!l_isDrifting || !l_hasSomeDrift)
        {
            if (l_isAlreadyPlaying)
            {
                // Stop
                m_dicDrift[p_notifier].Stop();
            }
        }
    }

    private void CheckCurbSound(bool p_left, bool p_right)
    {
        // Either tire on a curb gives the full VolumeMultiplier, and the car's normalized speed
        // then selects which layers are heard.
        var l_volume = p_left || p_right ? VolumeMultiplier : 0;
        var l_pan = GetPan(p_left,p_right);
        UpdateValue(m_car.NormalizedSpeed, l_volume, l_pan);
    }

    private string GetDefaultGroupName(TireBoundsNotifier p_notifier)
    {
        return GetTrackParticle(p_notifier).DefaultSound;
    }

    private string GetDriftGroupName(TireBoundsNotifier p_notifier)
    {
        return GetTrackParticle(p_notifier).DriftSound;
    }

    /// <summary>
    /// A tire on dirt takes the outside-track data, split into right and left by the sign of
    /// LateralOffset on asymmetric tracks; any other tire takes the inside-track data.
    /// </summary>
    private TrackParticle GetTrackParticle(TireBoundsNotifier p_notifier)
    {
        if (p_notifier.IsAtDirt)
        {
            if (m_particle.TrackInfo.isAssymetric)
            {
                if (m_car.LateralOffset > 0)
                    return m_particle.TrackInfo.OutsideTrackRight;
                return m_particle.TrackInfo.OutsideTrackLeft;
            }
            return m_particle.TrackInfo.OutsideTrack;
        }
        return m_particle.TrackInfo.InsideTrack;

    }

    private float GetPan(TireBoundsNotifier p_notifier)
    {
        // The sign of the tire parent's local x picks the right or left pan from the audio
        // settings.
        return p_notifier.transform.parent.localPosition.x > 0 ? RRApplication.Instance.Audio.RightPan : RRApplication.Instance.Audio.LeftPan;
    }

    private float GetPan(bool p_left, bool p_right)
    {
        // When both tires are on a curb the left pan wins; neither gives centre 0.
        if (p_left) return RRApplication.Instance.Audio.LeftPan;
        if (p_right) return RRApplication.Instance.Audio.RightPan;
        return 0;
    }

    /// <summary>
    /// Called from the base OnDestroy; stops every tracked surface and drift sound, then empties
    /// both dictionaries.
    /// </summary>
    protected override void Cleanup()
    {
        base.Cleanup();
        ClearDictionary(m_dicDrift);
        ClearDictionary(m_dicDefault);
    }

    private void ClearDictionary(Dictionary<TireBoundsNotifier, PlayingSound> p_dictionary)
    {
        foreach (var l_playingSound in p_dictionary)
        {
            l_playingSound.Value.Stop();
        }
        p_dictionary.Clear();
    }
}
