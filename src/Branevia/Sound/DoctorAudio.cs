using System;
using System.Collections.Generic;
using UnityEngine;

namespace Branevia.Sound
{
    /// <summary>
    /// Plays sound groups by name on pooled AudioSources. A group is the clip of the same name under
    /// Resources/Sounds, so a playing source's clip is named after its group.
    /// </summary>
    public static class DoctorAudio
    {
        private const string SoundsFolder = "Sounds/";

        /// <summary>
        /// When true, playing a group with no clip logs a warning; the silent source is returned
        /// either way.
        /// </summary>
        public static bool LogFailures = true;

        private static readonly Dictionary<string, AudioClip> _groups = new Dictionary<string, AudioClip>();
        private static readonly List<AudioSource> _sources = new List<AudioSource>();
        private static readonly List<AudioSource> _pausedSources = new List<AudioSource>();
        /// <summary>
        /// Each source's latest play id; a PlayingSound from an earlier use of a reused source no
        /// longer matches.
        /// </summary>
        private static readonly Dictionary<AudioSource, int> _playIds = new Dictionary<AudioSource, int>();
        private static int _lastPlayId;
        private static Transform _root;

        public static bool HasRegisteredSoundGroup(string group)
        {
            return GetClip(group) != null;
        }

        public static PlayingSound Play2D(string group, bool loop = false, Action<AudioSource> onSourceReady = null)
        {
            return Play(group, loop, 0f, Vector3.zero, onSourceReady);
        }

        public static PlayingSound Play3D(string group, Vector3 position, bool loop = false)
        {
            // spatialBlend 1 makes the sound fully 3D at position; Play2D passes 0, so its
            // position has no audible effect.
            return Play(group, loop, 1f, position, null);
        }

        /// <summary>
        /// false pauses every playing sound, true resumes the sounds it paused.
        /// </summary>
        public static void TogglePlayback(bool play)
        {
            if (play)
            {
                foreach (var source in _pausedSources)
                    if (source != null)
                        source.UnPause();
                _pausedSources.Clear();
                return;
            }

            // A paused source reports isPlaying false, so pausing twice lists no source twice.
            // Sources paused any other way are not listed and count as free.
            foreach (var source in _sources)
            {
                if (source != null && source.isPlaying)
                {
                    source.Pause();
                    _pausedSources.Add(source);
                }
            }
        }

        internal static bool IsCurrentPlay(AudioSource source, int playId)
        {
            int current;
            return source != null && _playIds.TryGetValue(source, out current) && current == playId;
        }

        private static AudioClip GetClip(string group)
        {
            if (string.IsNullOrEmpty(group))
                return null;
            AudioClip clip;
            // A missing clip is stored as null and loaded again next time, so an absent group
            // calls Resources.Load on every play.
            if (!_groups.TryGetValue(group, out clip) || clip == null)
                _groups[group] = clip = Resources.Load<AudioClip>(SoundsFolder + group);
            return clip;
        }

        /// <summary>
        /// A missing group still hands back a silent source, so callers can set it up as usual.
        /// </summary>
        private static PlayingSound Play(string group, bool loop, float spatialBlend, Vector3 position, Action<AudioSource> onSourceReady)
        {
            AudioClip clip = GetClip(group);
            if (clip == null && LogFailures)
                Debug.LogWarning("[DoctorAudio] Sound group not found: " + group);

            AudioSource source = GetFreeSource();
            source.name = group;
            source.transform.SetParent(_root, false);
            source.transform.position = position;
            source.clip = clip;
            source.loop = loop;
            source.spatialBlend = spatialBlend;
            // A reused source keeps whatever the last caller set, so volume, pan and mixer group
            // are reset here.
            source.volume = 1f;
            source.panStereo = 0f;
            source.outputAudioMixerGroup = null;
            if (clip != null)
                source.Play();

            // Set before onSourceReady runs, so the callback already sees this play as current.
            _playIds[source] = ++_lastPlayId;
            onSourceReady?.Invoke(source);
            return new PlayingSound(source, _lastPlayId);
        }

        private static AudioSource GetFreeSource()
        {
            // Destroyed sources compare equal to null and are dropped before the search.
            _sources.RemoveAll(s => s == null);
            // Sources paused by TogglePlayback are skipped so resuming finds them as they were.
            foreach (var source in _sources)
                if (!source.isPlaying && !_pausedSources.Contains(source))
                    return source;

            if (_root == null)
            {
                // The root outlives scene loads; Play parents every source to it, so they survive
                // too.
                var rootObject = new GameObject("~DoctorAudio");
                UnityEngine.Object.DontDestroyOnLoad(rootObject);
                _root = rootObject.transform;
            }
            var created = new GameObject("~SoundSource").AddComponent<AudioSource>();
            created.playOnAwake = false;
            _sources.Add(created);
            return created;
        }
    }
}
