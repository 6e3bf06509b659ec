/*
 * Holds the coin total shown in the UI and animates it toward the saved token count.
 * UpdateCoinCount sets the "+score" labels, waits 0.3 s, then shows them and tweens CoinCount over
 * 1.5 s, with a sound on each value change, and hides the labels 1.4 s after they appear. Entering
 * the CAMPAIGN view sets the count to the saved value at once, through the before-state-change
 * listener added in PreLoad.
 */
using System.Collections;
using Branevia.Sound;
using Branevia.UI.Base;
using DG.Tweening;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class CoinCountViewModel : Branevia.UI.MVVM.SingletonViewModel<CoinCountViewModel>
    {
        public PropertyBinding<int> CoinCount;

        public PropertyBinding<bool> ShowScores;
        public PropertyBinding<string> ToAddScore;
        public PropertyBinding<string> ToAddScoreBonus;

        public PropertyBinding<bool> ShowScore;
        public PropertyBinding<bool> ShowBonusScore;

        private int _lastCoinValue = 0;

        public CoinCountViewModel()
        {
        }

        /// <summary>
        /// Subscribes here and unsubscribes in OnDestroy, so the listener lasts as long as this
        /// object.
        /// </summary>
        public override void PreLoad()
        {
            base.PreLoad();
            UIManager.Instance.OnBeforeViewStateChange += OnInstanceOnBeforeViewStateChange;
        }

        private void OnDestroy()
        {
            UIManager.Instance.OnBeforeViewStateChange -= OnInstanceOnBeforeViewStateChange;
        }

        private void OnInstanceOnBeforeViewStateChange(string current, string to, int layer, object arg4)
        {
            if (to == "CAMPAIGN")
            {
                UpdateCoinCountNoAddAnimation();
            }
        }

        public void UpdateCoinCountNoAddAnimation()
        {
            if (UserProfilePersistence.Instance.UserProfile != null && UserProfilePersistence.Instance != null)
            {
                CoinCount.Value = UserProfilePersistence.Instance.UserProfile.NumberOfTokens;
            }
        }

        /// <summary>
        /// A zero amount hides its label. For example, score 50 with bonus 0 shows only "+50".
        /// </summary>
        public void UpdateCoinCount(int score, int bonusScore)
        {
            ToAddScore.Value = "+" + score;
            ToAddScoreBonus.Value = "+" + bonusScore;

            ShowBonusScore.Value = bonusScore != 0;
            ShowScore.Value = score != 0;
            
            StartCoroutine(InternalUpdateCoinCount());
        }

        /// <summary>
        /// The tween runs 1.5 s but the labels hide 1.4 s after appearing, so the count can still
        /// be moving when they disappear.
        /// </summary>
        IEnumerator InternalUpdateCoinCount()
        {
            yield return new WaitForSeconds(0.3f);
            ShowScores.Value = true;
            SetValueAnimated();
            yield return new WaitForSeconds(1.4f);
            ShowScores.Value = false;
        }

        private void SetValueAnimated()
        {
            if (UserProfilePersistence.Instance.UserProfile == null || UserProfilePersistence.Instance == null)
            {
                return;
            }

            // The OnUpdate check compares against the last value seen, so the count sound plays
            // once for each change of the integer value, not once per frame.
            _lastCoinValue = CoinCount.Value;

            DOTween.To(() => CoinCount.Value, x => CoinCount.Value = x, UserProfilePersistence.Instance.UserProfile.NumberOfTokens, 1.5f).OnUpdate(() =>
            {
                if (CoinCount.Value != _lastCoinValue)
                {
                    _lastCoinValue = CoinCount.Value;

                    DoctorAudio.Play2D("sfx_ui_rewards_score_count");
                }
            });
        }
    }
}
