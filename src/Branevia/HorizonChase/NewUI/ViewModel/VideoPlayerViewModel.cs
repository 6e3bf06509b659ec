using System;
using System.Collections;
using Branevia.UI.MVVM;
using Branevia.Util;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Video;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class VideoPlayerViewModel : SingletonViewModel<VideoPlayerViewModel>
    {
        public Action OnVideoEnded;
        public VideoPlayerPs4ViewModel VideoPlayerPs4;
        public VideoPlayerSwitchViewModel VideoPlayerSwitch;

        [SerializeField]
        private VideoPlayer _videoPlayer;
        private string _clipPath;
        private AudioSource _audioSource;

        private void OnDisable()
        {

        }

        public void PlayVideo(string clipPath, Action onVideoEnded = null)
        {
            _clipPath = clipPath;
            OnVideoEnded = onVideoEnded;

            EventProxy.InvokeLater(0.5f, () =>
            {
                UIStateManager.ChangeState("VIDEO_PLAYER");
            });
        }

        private void OnEnable()
        {
            StartCoroutine(StartVideo());
        }
        private IEnumerator StartVideo()
        {
            if (_videoPlayer == null)
            {
                _videoPlayer = GetComponentInChildren<VideoPlayer>();
            }
#if UNITY_PS4
            _videoPlayer.url = VideoPlayerPs4.PS4SoireeRookieTrailerFilePath;
#else
            AudioManager.Instance.MuteMusic();

            _videoPlayer.url = System.IO.Path.Combine(Application.streamingAssetsPath, _clipPath);

            _audioSource = AudioManager.Instance.ExtraSource;
            _audioSource.outputAudioMixerGroup = AudioManager.Instance.Mixer.FindMatchingGroups("Master SFX")[0];
            _audioSource.clip = Resources.Load<AudioClip>("HCturbo_accolades_demo_high_audio");
            _videoPlayer.enabled = true;
            _videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
#endif

            _videoPlayer.frame = 0;
            _videoPlayer.Prepare();
            while (_videoPlayer.isPrepared == false)
            {
                yield return null;
            }

            _videoPlayer.Play();
            if (_audioSource != null)
            {
                _audioSource.Play();
            }
            while (_videoPlayer.frame < (long)_videoPlayer.frameCount - 5)
            {
                yield return null;
            }
            StopVideo(_videoPlayer);
            OnVideoEnded.SafeCall();
        }


        private void StopVideo(VideoPlayer vp)
        {
            vp.Stop();

#if !UNITY_PS4
            AudioManager.Instance.UnmuteMusic();

            vp.enabled = false;
#endif
        }
    }
}
