using UnityEngine;

namespace Branevia.Sound
{
    /// <summary>
    /// Handle to one play of a sound group. DoctorAudio reuses sources, so once the source moves on
    /// to another sound this handle reports not playing and Stop leaves that sound alone. The default
    /// value has no source.
    /// </summary>
    public struct PlayingSound
    {
        private readonly int _playId;

        public PlayingSound(AudioSource audioSource, int playId)
        {
            AudioSource = audioSource;
            _playId = playId;
        }

        public AudioSource AudioSource { get; }

        public bool IsPlaying
        {
            get { return DoctorAudio.IsCurrentPlay(AudioSource, _playId) && AudioSource.isPlaying; }
        }

        public void Stop()
        {
            if (DoctorAudio.IsCurrentPlay(AudioSource, _playId))
                AudioSource.Stop();
        }
    }
}
