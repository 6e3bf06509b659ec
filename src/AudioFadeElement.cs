/*
 * Holds one layer's AudioSource and turns a normalized value into its volume and pitch. Volume
 * falls off linearly with the distance from Target and reaches zero at Decay. The source is paused
 * while nearly silent and resumed once audible again. Pitch is interpolated from the value stored
 * by the latest SetVolume call, so SetVolume must come first.
 */
using UnityEngine;

/// <summary>
/// Audio Fade element. Contains one audio source with its clip. 
/// Does math to fade in and out since the target is set
/// </summary>
[System.Serializable]
public class AudioFadeElement
{
    public AudioSource Source;
    public float Decay;
    public float Target;

    protected float m_normalizedValue;
    protected float m_minPitch;
    protected float m_maxPitch;

    public AudioFadeElement(AudioSource p_source, float p_minPitch, float p_maxPitch)
    {
        Source = p_source;
        m_minPitch = p_minPitch;
        m_maxPitch = p_maxPitch;
    }

    /// <summary>
    /// Sets the volume including the decay.
    /// </summary>
    /// <param name="p_normalizedValue">Normalized value.</param>
    public void SetVolume(float p_normalizedValue, float p_volumeMultiplier)
    {
        // Each method returns early on a null Source, which also covers an AudioSource that Unity
        // has destroyed.
        if (Source == null)
        {
            return;
        }
        m_normalizedValue = p_normalizedValue;
        float l_diff = Mathf.Abs(Target - m_normalizedValue);
        float l_final;
        if (l_diff > Decay)
        {
            l_final = 0.0f;
        }
        else
        {
            // Example: Target 0.5, Decay 0.5 and value 0.75 give diff 0.25 and volume (1 - 0.5) ×
            // multiplier, half the multiplier.
            l_final = (1 - (l_diff / Decay)) * p_volumeMultiplier;
        }
        Source.volume = l_final;
        // Pause rather than Stop keeps the playback position, so a layer resumes where it left
        // off.
        if (l_final > 0.01f)
        {
            if (!Source.isPlaying)
            {
                Source.Play();
            }
        }
        else
        {
            if (Source.isPlaying)
            {
                Source.Pause();
            }
        }
    }

    internal void SetPitch(float p_minPitch, float p_maxPitch)
    {
        m_minPitch = p_minPitch;
        m_maxPitch = p_maxPitch;
        SetPitch();
    }

    internal void SetPitch()
    {
        if (Source == null)
        {
            return;
        }
        // Mathf.Lerp clamps its factor, so values outside 0 to 1 give exactly the minimum or
        // maximum pitch.
        Source.pitch = Mathf.Lerp(m_minPitch, m_maxPitch, m_normalizedValue);
    }

    internal void StopSource()
    {
        if (Source == null)
        {
            return;
        }
        Source.Stop();
    }

    internal void SetPanStereo(float p_pan)
    {
        if (Source == null)
        {
            return;
        }

        Source.panStereo = p_pan;
    }
}
