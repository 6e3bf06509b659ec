/*
 * Each time the component is enabled, starts a coroutine that waits DelayInSeconds, skipping the
 * wait when that is zero or less, then plays SoundGroupName as a 2D sound.
 */
using System.Collections;
using Branevia.Sound;
using UnityEngine;

namespace Branevia.HorizonChase.Audio
{
    public class PlaySoundAfterDelay : MonoBehaviour
    {
        public string SoundGroupName;
        public float DelayInSeconds;

        void OnEnable () {
            StartCoroutine(PlaySoundAfterDelayRoutine(SoundGroupName, DelayInSeconds));
        }

        IEnumerator PlaySoundAfterDelayRoutine (string soundGroupName, float delayInSeconds) {
            if (delayInSeconds > 0) {
                yield return new WaitForSeconds(delayInSeconds);
            }
            DoctorAudio.Play2D(soundGroupName);
        }
    }
}
