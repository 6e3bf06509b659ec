/*
 * Cross-fades a set of looping clips from a single normalized value, with one AudioSource per
 * clip. SetListOfClips stores the clips and calls SetupElements. SetupElements builds or reuses
 * one AudioFadeElement per clip, spreads each element's Target evenly over 0 to 1, sets Decay to
 * that spacing and starts every source silent. Subclasses then call UpdateValue each frame, which
 * hands the value, volume multiplier, current pitch range and pan to every element. OnDestroy runs
 * the virtual Cleanup hook.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Audio fade component. Implement a fading system with a list of clips
/// where each clip is a layer.
/// Each layer has a target from 0.0 to 1.0 and then when the playback calls the
/// UpdateValue function, it sets the correct volume for each clip.
/// This can be used, for example, for engine sounds.
/// </summary>
public class AudioFadeComponent : MonoBehaviour
{
    #region protected  data
    [SerializeField]
    protected List<AudioClip> m_clips;
    [SerializeField]
    protected List<AudioFadeElement> m_sources;
    #endregion

    #region public data
    public float VolumeMultiplier = 1.0f;
    public float MinPitch = 0.8f;
    public float MaxPitch = 1.4f;
    #endregion

    #region monobehaviour
    void OnDestroy()
    {
        Cleanup();
    }
    #endregion

    #region public methods

    public void SetListOfClips(List<AudioClip> p_list, bool p_useEdges = false)
    {
        m_clips = p_list;
        SetupElements(p_useEdges);
    }

    public void StopAllSources()
    {
        for (var i = 0; i < m_sources.Count; i++)
            m_sources[i].StopSource();
    }
    #endregion

    #region private methods
    protected void SetupElements(bool p_useEdges)
    {
        // Sources are rebuilt only when none exist or their count no longer matches the clips;
        // otherwise the existing AudioSources are reconfigured in place.
        if (m_sources == null || m_sources.Count != m_clips.Count)
        {
            if (m_sources != null)
            {
                // Removes AudioSources added by an earlier setup so they do not stay on the
                // GameObject next to the new ones.
                for (var i = 0; i < m_sources.Count; i++)
                    if (m_sources[i] != null && m_sources[i].Source != null)
                        Destroy(m_sources[i].Source);
            }
            CreateElements();
        }
        // Without edges the layers span 0 to 1 inclusive: three clips give spacing 0.5 and Targets
        // 0, 0.5 and 1.0. With edges the first layer sits one step above zero: three clips give
        // spacing 1/3 and Targets 1/3, 2/3 and 1.
        var l_elements = p_useEdges ? m_sources.Count : m_sources.Count - 1;
        float l_target = 1.0f / l_elements;
        for (int i = 0; i < m_sources.Count; i++)
        {
            m_sources[i].Source.volume = 0;
            m_sources[i].Source.playOnAwake = false;
            m_sources[i].Source.loop = true;
            m_sources[i].Source.clip = m_clips[i];
            m_sources[i].Decay = l_target;
            m_sources[i].Target = i == m_sources.Count - 1 && !p_useEdges ? 1.0f : l_target * (p_useEdges ? i + 1 : i);
            // Starts each layer at a random point in its clip; with volume 0, the first SetVolume
            // call pauses it until the value comes within its range.
            m_sources[i].Source.time = UnityEngine.Random.value * m_clips[i].length;
            m_sources[i].Source.Play();
        }
    }

    protected void CreateElements()
    {
        m_sources = new List<AudioFadeElement>();
        for (var i = 0; i < m_clips.Count; i++)
        {
            m_sources.Add(new AudioFadeElement(gameObject.AddComponent<AudioSource>(), MinPitch, MaxPitch));
        }
    }

    protected void UpdateValue(float p_normalizedValue, float p_volumeMultiplier)
    {
        UpdateValue(p_normalizedValue, p_volumeMultiplier, 0);
    }

    protected void UpdateValue(float p_normalizedValue, float p_volumeMultiplier,float p_pan)
    {
        for (var i = 0; i < m_sources.Count; i++)
        {
            m_sources[i].SetVolume(p_normalizedValue, p_volumeMultiplier);
            // Passes the current MinPitch and MaxPitch on every update, so changes to these fields
            // after setup reach elements that copied the old range when they were built.
            m_sources[i].SetPitch(MinPitch, MaxPitch);
            m_sources[i].SetPanStereo(p_pan);
        }
    }

    protected void SetAudioMixerGroup(UnityEngine.Audio.AudioMixerGroup p_group)
    {
        for (var i = 0; i < m_sources.Count; i++)
            m_sources[i].Source.outputAudioMixerGroup = p_group;
    }

    protected virtual void Cleanup()
    {}
    #endregion
}
