/*
 * Holds one row of a race results board: name, position, colour and finish time split into display
 * strings, plus score text read from attached racer data. One constructor builds a racer row and
 * the other a ghost row. Time text is fixed once in the constructor through DecomposeTime, while
 * the score strings are read live from RacerData, which is set after construction. ShowTimes and
 * ShowScores only fire signals, and subscribed views do the display.
 */
using System;
using Branevia.HorizonChase.Model.Game;
using Branevia.Messaging;
using Branevia.UI.MVVM.Attributes;
using com.branevia.retroracers.model.item.game.upgrade;
using UnityEngine;
using Branevia.HorizonChase.NewUI.ViewModel;

namespace Branevia.HorizonChase.NewUI.ModelBinding
{
    [BindingModel]
    [System.Serializable]
    public class ResultsBoardModelBinding : Branevia.UI.MVVM.BaseModelBinding
    {
        public string Name;
        public string TimeMinutes;
        public string TimeSeconds;
        public string TimeMilis;
        public float TotalTime;
        public string Position;
        public bool IsPlayer;
        public bool IsGhost;
        public bool IsFirst;
        public EPlayerColor Color;
        [ExcludeFromBinding] public GameModeRacerData RacerData;
        public bool ShowFadedOut;
        public Signal OnShowFirstPlaceTime = new Signal();
        public Signal OnShowPlayerTime = new Signal();
        public Signal OnShowGhostTime = new Signal();
        public Signal OnShowPlayerScore = new Signal();
        public Signal OnShowFirstPlaceScoreTime = new Signal();
        public Signal OnShowPlayerScoreTime = new Signal();

        public ResultsBoardModelBinding(int position, bool isPlayer, bool isFirst, bool disqualified, string name,
            float timeInSeconds, EPlayerColor color = EPlayerColor.Blue)
        {
            // Disqualified racers, and any position of zero or less, show "-" instead of a number.
            Position = position > 0 && !disqualified ? position.ToString() : "-";
            IsPlayer = isPlayer;
            Color = color;
            IsFirst = isFirst;
            Disqualified = disqualified;
            Name = name;
            // TotalTime keeps the real time even when the displayed time is blanked below.
            TotalTime = timeInSeconds;

            // Only a disqualified player gets dashed-out time text; a disqualified non-player row
            // still shows its time.
            if (isPlayer && Disqualified)
            {
                timeInSeconds = 0f;
            }

            DecomposeTime(timeInSeconds);
        }

        /// <summary>
        /// Ghost rows never set Position, so it stays null, and they are always red.
        /// </summary>
        public ResultsBoardModelBinding(string name, float timeInSeconds)
        {
            IsGhost = true;
            IsPlayer = false;
            Color = EPlayerColor.Red;
            IsFirst = false;
            Disqualified = false;
            Name = name;
            TotalTime = timeInSeconds;
            DecomposeTime(timeInSeconds);
        }

        public string PreviousScore
        {
            get { return RacerData == null ? string.Empty : RacerData.CurrentScore.ToString(); }
        }

        public string ScoreEarned
        {
            get { return RacerData == null ? string.Empty : "+" + RacerData.ScoreWonThisRace; }
        }

        public string NewScore
        {
            get
            {
                // Adds the race score to the stored score: CurrentScore 120 and ScoreWonThisRace
                // 30 give "150", next to PreviousScore "120" and ScoreEarned "+30".
                return RacerData == null ? string.Empty : (RacerData.CurrentScore + RacerData.ScoreWonThisRace).ToString();
            }
        }

        public float Alpha
        {
            get { return ShowFadedOut ? 0.5f : 1f; }
        }

        public bool Disqualified { get; set; }

        public void ShowTimes()
        {
            if (IsGhost)
            {
                OnShowGhostTime.Dispatch();
            }
            else if (string.IsNullOrEmpty(ScoreEarned))
            {
                if (IsFirst && IsPlayer)
                {
                    OnShowFirstPlaceTime.Dispatch();
                }
                else
                {
                    OnShowPlayerTime.Dispatch();
                }
            }
            else
            {
                if (IsFirst && IsPlayer)
                {
                    OnShowFirstPlaceScoreTime.Dispatch();
                }
                else
                {
                    OnShowPlayerScoreTime.Dispatch();
                }
            }
        }

        public void ShowScores()
        {
            OnShowPlayerScore.Dispatch();
        }

        private void DecomposeTime(float timeInSeconds)
        {
            // Zero or negative times, including a blanked disqualified player, show dashes.
            if (timeInSeconds <= 0f)
            {
                TimeMinutes = "--'";
                TimeSeconds = "--''";
                TimeMilis = "--";
            }
            else
            {
                // Example: 83.456 seconds gives "01'", "23''" and "45". Milliseconds are cut to
                // hundredths, and only the span's minutes component is used, so whole hours are
                // not shown.
                TimeSpan span = TimeSpan.FromSeconds(timeInSeconds);
                TimeMinutes = span.Minutes.ToString("D2") + "'";
                TimeSeconds = span.Seconds.ToString("D2") + "''";
                TimeMilis = (span.Milliseconds / 10).ToString("D2");
            }
        }
    }
}
