/*
 * Plays named sounds at set moments inside an Animator state. On entering a state it records the
 * clip length and clears each entry's played flag. On every update it turns normalized time into
 * seconds and fires each entry once its time has passed. A static frame stamp shared by all
 * instances skips an entry if another sound played within that entry's frame cooldown. Controller
 * entries play on the owning player's controller when a PlayerHudViewModel sits above the
 * animator, and otherwise fall back to a 2D sound.
 */
using System;
using System.Collections.Generic;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.NewUI.ViewModel;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI
{
    public class PlayAudioFromStateMachine : StateMachineBehaviour
    {
        [Serializable]
        public class AudioToPlay
        {
            public string Name;
            public float  Time;

            public bool PlayInController;

            public int GlobalFrameCooldown;

            [HideInInspector] public bool AlreadyPlayed;
        }

        public List<AudioToPlay> AudioList = new List<AudioToPlay>();

        private float _stateDuration;
        private float _currentStateTime;

        /// <summary>
        /// Static, so the cooldown spans every instance and every animator: one sound firing blocks
        /// entries on other objects too.
        /// </summary>
        private static int _lastGlobalFramePlayed;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
        {
            // Cached once per entry because OnStateUpdate only gets normalized time and needs
            // seconds to compare with each entry's Time.
            _stateDuration = animatorStateInfo.length;

            for (int i = 0; i < AudioList.Count; i++)
            {
                // Each entry must be cleared here, or a sound that fired on the last visit would
                // never fire again.
                AudioList[i].AlreadyPlayed = false;
            }
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
        {
            // Example: a 2 s state at normalizedTime 0.75 gives 1.5 s.
            _currentStateTime = _stateDuration * animatorStateInfo.normalizedTime;

            for (int i = 0; i < AudioList.Count; i++)
            {
                AudioToPlay audio = AudioList[i];

                if (audio.AlreadyPlayed)
                    continue;

                // Strict comparison, so an entry with Time 0 fires on the first update after time
                // moves past zero.
                if (_currentStateTime > audio.Time)
                {
                    // Marked before the cooldown check, so an entry dropped by the cooldown is not
                    // retried later in this visit.
                    audio.AlreadyPlayed = true;

                    // Example: last play at frame 100, cooldown 3, now frame 102: 102 - 100 = 2 <
                    // 3, so it is skipped.
                    if (Time.frameCount - _lastGlobalFramePlayed < audio.GlobalFrameCooldown)
                        continue;

                    _lastGlobalFramePlayed = Time.frameCount;

                    CheckAudioExists(audio.Name);

                    if (audio.PlayInController)
                    {
                        var playerHudViewModel = animator.GetComponentInParent<PlayerHudViewModel>();
                        if (playerHudViewModel != null)
                        {
                            // PlayerId indexes InputHandler's player list, which must hold that
                            // many players.
                            var playerUserId = InputHandler.Instance.Players[playerHudViewModel.PlayerId].User.Id;
                            AudioManager.PlaySoundOnController(audio.Name, playerUserId);
                            // Skips the 2D fallback below; without a PlayerHudViewModel the sound
                            // still plays in 2D.
                            continue;
                        }
                    }

                    Branevia.Sound.DoctorAudio.Play2D(audio.Name);
                }
            }
        }

        private void CheckAudioExists(string audioToPlay)
        {
        }
    }
}
