// Stand-in for UnityEngine's audio and video types (engine API): sources that play for their clip's length on the unscaled clock, mixer tables, a video player. No sound or picture.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip() { }
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    /// <summary>
    /// After Play, isPlaying holds until the clip's length has passed at the pitch's rate on the unscaled clock (looping: until Stop),
    /// and at least through the next frame, so a short or empty placeholder clip is still seen playing. A null clip doesn't play.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        private float m_Volume = 1f, m_Pos, m_Stamp, m_OneShotEnd = float.NegativeInfinity;
        private bool m_Playing, m_Paused;
        private int m_PlayFrame;

        public AudioClip clip { get; set; }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get; set; } = 1f;
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool ignoreListenerPause { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        private static float Now { get { return Time.unscaledTime; } }
        private float Position { get { return m_Playing && !m_Paused ? m_Pos + Mathf.Max(0f, Now - m_Stamp) * Mathf.Abs(pitch) : m_Pos; } }

        public bool isPlaying
        {
            get
            {
                if (Now <= m_OneShotEnd) return true;
                if (!m_Playing || m_Paused || clip == null) return false;
                if (loop || Time.frameCount <= m_PlayFrame + 1 || Position < clip.length) return true;
                m_Playing = false;
                m_Pos = 0f;
                return false;
            }
        }

        public float time
        {
            get { float p = Position, len = clip != null ? clip.length : 0f; return len > 0f ? (loop ? p % len : Mathf.Min(p, len)) : 0f; }
            set { m_Pos = Mathf.Max(0f, value); m_Stamp = Now; }
        }


        public void Play() { PlayDelayed(0f); }

        public void PlayDelayed(float delay)
        {
            if (clip == null) { m_Playing = false; return; }
            m_Playing = true;
            m_Paused = false;
            m_Pos = 0f;
            m_Stamp = Now + delay;
            m_PlayFrame = Time.frameCount;
        }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        /// <summary>
        /// volumeScale is ignored here, and the one-shot only keeps isPlaying true for the clip's
        /// length, unlike Unity, which plays the clip at the source's volume times volumeScale.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip != null) m_OneShotEnd = Mathf.Max(m_OneShotEnd, Now + clip.length / Mathf.Max(Mathf.Abs(pitch), 0.01f)); }
        public void Stop() { m_Playing = m_Paused = false; m_Pos = 0f; m_OneShotEnd = float.NegativeInfinity; }
        public void Pause() { if (m_Playing && !m_Paused) { m_Pos = Position; m_Paused = true; } }
        public void UnPause() { if (m_Paused) { m_Paused = false; m_Stamp = Now; } }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; internal set; }

        // Mixing is not simulated: the snapshot's values never reach a sound.
        public void TransitionTo(float timeToReach) { }
    }

    /// <summary>Exposed parameters kept in a table. The mixer asset's groups are not available, so a group is made for a path first asked for.</summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_Params = new Dictionary<string, float>();
        private readonly List<AudioMixerGroup> m_Groups = new List<AudioMixerGroup>();

        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        /// <summary>
        /// Any name is stored and true always returned, unlike Unity, which returns false for a
        /// name that is not an exposed parameter of the mixer.
        /// </summary>
        public bool SetFloat(string name, float value) { m_Params[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return m_Params.TryGetValue(name, out value); }

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            var found = m_Groups.FindAll(g => g.name.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0);
            // Unity gives an empty array when no group matches; here a group named after the
            // sub-path is made, kept and returned.
            if (found.Count == 0) { var g = new AudioMixerGroup { name = subPath, audioMixer = this }; m_Groups.Add(g); found.Add(g); }
            return found.ToArray();
        }
    }
}

namespace UnityEngine.Video
{
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }
    public enum VideoSource { VideoClip, Url }
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }

    public sealed class VideoClip : Object
    {
        private VideoClip() { }
        public double length { get { return frameRate > 0 ? frameCount / frameRate : 0; } }
        public ulong frameCount { get; private set; }
        public double frameRate { get; private set; }
    }

    /// <summary>Playback state only; frames do not advance (a url source has no known frame count).</summary>
    public sealed class VideoPlayer : Behaviour
    {
        private VideoClip m_Clip;
        private string m_Url;

        public VideoSource source { get; set; }
        public VideoClip clip { get { return m_Clip; } set { m_Clip = value; source = VideoSource.VideoClip; } }
        public string url { get { return m_Url; } set { m_Url = value; source = VideoSource.Url; } }
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public bool isLooping { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public long frame { get; set; } = -1;
        public ulong frameCount { get { return source == VideoSource.VideoClip && m_Clip != null ? m_Clip.frameCount : 0; } }
        public double length { get { return source == VideoSource.VideoClip && m_Clip != null ? m_Clip.length : 0; } }

        public void Prepare() { isPrepared = true; }
        public void Play() { Prepare(); isPlaying = true; isPaused = false; }
        public void Pause() { if (isPlaying) { isPlaying = false; isPaused = true; } }
        public void Stop() { isPlaying = isPaused = isPrepared = false; frame = -1; }
    }
}
