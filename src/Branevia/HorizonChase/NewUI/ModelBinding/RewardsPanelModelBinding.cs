/*
 * Builds the end-of-race rewards panel. Three panels each rank the racers by their own measure
 * (finishing position, coins collected, fuel left), take the top entry and work out how many
 * points it earned out of a maximum. A fourth panel totals them. The three share
 * BaseRewardsPanelModelBinding, which animates a counter and fill bar frame by frame through
 * IncrementCoin until the earned amount is reached. The nested fields do not notify the view by
 * themselves, so callers refresh through ForceRefresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Branevia.HorizonChase.Data.StaticData;
using Branevia.HorizonChase.Model.Game;
using Branevia.Messaging;
using Branevia.Sound;
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Attributes;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Branevia.HorizonChase.NewUI.ModelBinding
{
    [BindingModel]
    [Serializable]
    public class RewardsPanelModelBinding : BaseModelBinding
    {
        public PositionModelBinding PositionModel;
        public CoinsModelBinding CoinsModel;
        public FuelModelBinding FuelModel;
        public TotalCoinsModelBinding TotalCoinsModel;

        public RewardsPanelModelBinding(List<PlayerGameplayData> playerList)
        {
            PositionModel = new PositionModelBinding(playerList);
            CoinsModel = new CoinsModelBinding(playerList);
            FuelModel = new FuelModelBinding(playerList);
            // Built last because it reads CoinsEarned and MaxCoins from the three panels above.
            TotalCoinsModel = new TotalCoinsModelBinding(PositionModel, CoinsModel, FuelModel);
        }

        public void ForceRefresh()
        {
            // The nested panel fields change without any notification of their own, for example
            // while IncrementCoin runs, so this pushes them to the view.
            NotifyChanges();
        }


        [Serializable]
        public abstract class BaseRewardsPanelModelBinding
        {
            public string PlayerName;
            public bool ShowFlag1;
            public bool ShowFlag2;
            public bool ShowFlag3;
            public bool ShowFlag4;
            public EPlayerColor FlagColor1;
            public EPlayerColor FlagColor2;
            public EPlayerColor FlagColor3;
            public EPlayerColor FlagColor4;
            public float FillAmount;
            public int Coins;

            public string CoinsTotal;
            public bool IsHighscore;

            public Signal IsActive;
            public Signal IsActiveHighscore;

            /// <summary>
            /// Each subclass's SetData replaces this with its own sorted copy, so index 0 is the
            /// racer that panel reports on.
            /// </summary>
            protected List<PlayerGameplayData> PlayerList;

            [ExcludeFromBinding]
            public int CoinsEarned { get; protected set; }

            [ExcludeFromBinding]
            public int MaxCoins { get; protected set; }

            protected bool InvertIncrementFill;
            protected string IncrementSfxName;

            /// <summary>
            /// Animation state: the counter's current value, the progress fraction fed to the Lerp,
            /// and the last coin count that played a sound.
            /// </summary>
            private float _currentIncrementValue;
            private float _incrementPercent;
            private int _tempCoinSfx;

            public abstract void SetData(List<PlayerGameplayData> playerList);

            protected BaseRewardsPanelModelBinding(List<PlayerGameplayData> playerList)
            {
                PlayerList = playerList;

                IsActive = new Signal();
                IsActiveHighscore = new Signal();
            }

            /// <summary>
            /// Shows one flag per racer, up to four, in the panel's sorted order; flags beyond the
            /// list size stay hidden and their colours are left as they were.
            /// </summary>
            protected void SetPlayerFlags()
            {
                ShowFlag1 = false;
                ShowFlag2 = false;
                ShowFlag3 = false;
                ShowFlag4 = false;

                if (PlayerList.Count > 0)
                {
                    ShowFlag1 = true;
                    FlagColor1 = PlayerList[0].PlayerColor;
                }

                if (PlayerList.Count > 1)
                {
                    ShowFlag2 = true;
                    FlagColor2 = PlayerList[1].PlayerColor;
                }

                if (PlayerList.Count > 2)
                {
                    ShowFlag3 = true;
                    FlagColor3 = PlayerList[2].PlayerColor;
                }

                if (PlayerList.Count > 3)
                {
                    ShowFlag4 = true;
                    FlagColor4 = PlayerList[3].PlayerColor;
                }
            }

            public void ShowPanel(bool isHighScore)
            {
                if (isHighScore)
                {
                    IsActiveHighscore.Dispatch();
                }
                else
                {
                    IsActive.Dispatch();
                }
            }

            /// <summary>
            /// Called once per frame. It returns false while still counting and true once the
            /// counter reaches CoinsEarned, which happens at once when CoinsEarned is 0. Progress
            /// runs from 0 towards MaxCoins rather than CoinsEarned and is clamped at CoinsEarned,
            /// so run time scales with the share earned. With speed 0.5, MaxCoins 100 and
            /// CoinsEarned 60, the fraction reaches 0.6 after about 1.2 seconds.
            /// </summary>
            public virtual bool IncrementCoin(float incrementSpeed)
            {
                if (_currentIncrementValue < CoinsEarned)
                {
                    _incrementPercent += incrementSpeed * Time.deltaTime;
                    _currentIncrementValue = Mathf.Lerp(0, MaxCoins, _incrementPercent);
                    _currentIncrementValue = Mathf.Clamp(_currentIncrementValue, 0, CoinsEarned);

                    IncrementFill(_currentIncrementValue);

                    Coins = (int)_currentIncrementValue;

                    PlaySfxOnCoinChange();
                    return false;
                }
                return true;
            }

            /// <summary>
            /// InverseLerp clamps to 0..1. Normally the bar fills with the count. When inverted it
            /// drains: CoinsEarned 6 of 10 goes from 0.6 down to 0 as the value rises to 6.
            /// </summary>
            private void IncrementFill(float value)
            {
                if (InvertIncrementFill)
                {
                    FillAmount = Mathf.InverseLerp(0, MaxCoins, CoinsEarned - value);
                }
                else
                {
                    FillAmount = Mathf.InverseLerp(0, MaxCoins, value);
                }
            }

            /// <summary>
            /// Sets the bar straight to the final share, e.g. 8 of 10 coins gives 0.8.
            /// </summary>
            public void PreWarmFill()
            {
                FillAmount = CoinsEarned / (float)MaxCoins;
            }

            /// <summary>
            /// Jumps the animation to its end, so the next IncrementCoin call returns true.
            /// </summary>
            public void SkipIncrementCoin()
            {
                _currentIncrementValue = CoinsEarned;
                Coins = CoinsEarned;
                // IncrementFill keeps the fill in the 0 to 1 range.
                IncrementFill(_currentIncrementValue);
            }

            /// <summary>
            /// Plays the sound once per whole-coin change rather than every frame; since the last
            /// count starts at 0, the first sound comes when Coins reaches 1.
            /// </summary>
            private void PlaySfxOnCoinChange()
            {
                if (Coins != _tempCoinSfx)
                {
                    _tempCoinSfx = Coins;
                    DoctorAudio.Play2D(IncrementSfxName);
                }
            }
        }

        [Serializable]
        public sealed class PositionModelBinding : BaseRewardsPanelModelBinding
        {
            public bool FirstPlace;
            public bool SecondPlace;
            public bool ThirdPlace;
            public bool AnyOtherPlace;
            public int Position;
            public bool Disqualified;
            public bool AnyOtherPlaceText;
            public string OrdinalSuffix;

            public PositionModelBinding(List<PlayerGameplayData> playerList) : base(playerList)
            {
                SetData(playerList);
            }

            public override void SetData(List<PlayerGameplayData> playerList)
            {
                // Ascending race position puts the winner first.
                PlayerList = playerList.OrderBy(x => x.RacePosition).ToList();
                var player = PlayerList[0];

                SetPlayerFlags();
                SetTrophy();

                PlayerName = player.RacerName;
                Position = player.RacePosition;
                Coins = 0;
                MaxCoins = Race.TokenPrize;
                CoinsTotal = "/" + MaxCoins;

                // Places 1 to 5 earn 100%, 80%, 60%, 40% and 20% of the prize: with TokenPrize 50,
                // place 2 gets 40. Place 6 or worse gets 0.
                CoinsEarned = Position <= 5 ? (int)(MaxCoins * (0.2f * (5 - Position + 1))) : 0;
                // Reaching the full prize, as place 1 does, counts as a highscore.
                IsHighscore = CoinsEarned >= MaxCoins;
                IncrementSfxName = "sfx_ui_positionpoints";

                OrdinalSuffix = LocalizationManager.GetOrdinalSuffix(Position);
            }

            private void SetTrophy()
            {
                FirstPlace = false;
                SecondPlace = false;
                ThirdPlace = false;
                AnyOtherPlace = false;

                switch (PlayerList[0].RacePosition)
                {
                    case 1:
                        FirstPlace = true;
                        break;
                    case 2:
                        SecondPlace = true;
                        break;
                    case 3:
                        ThirdPlace = true;
                        break;
                    default:
                        // Values past 5 are flagged disqualified; every other value outside 1 to
                        // 3, such as 4 or 5, uses the generic place art. Both set the place text
                        // flag.
                        if (PlayerList[0].RacePosition > 5)
                        {
                            Disqualified = true;
                            AnyOtherPlaceText = true;
                        }
                        else
                        {
                            AnyOtherPlace = true;
                            AnyOtherPlaceText = true;
                        }

                        break;
                }
            }
        }

        [Serializable]
        public sealed class CoinsModelBinding : BaseRewardsPanelModelBinding
        {
            public CoinsModelBinding(List<PlayerGameplayData> playerList) : base(playerList)
            {
                SetData(playerList);
            }

            public override void SetData(List<PlayerGameplayData> playerList)
            {
                // Most coins first; the panel reports the top collector against the race's coin
                // count.
                PlayerList = playerList.OrderByDescending(x => x.CollectedCoins).ToList();
                var player = PlayerList[0];

                SetPlayerFlags();

                PlayerName = player.RacerName;
                Coins = 0;
                MaxCoins = Race.NumberOfCoins;
                CoinsTotal = "/" + MaxCoins;
                CoinsEarned = player.CollectedCoins;
                IsHighscore = CoinsEarned >= MaxCoins;
                IncrementSfxName = "sfx_ui_rewards_coins_count";
                PreWarmFill();
            }
        }

        [Serializable]
        public sealed class FuelModelBinding : BaseRewardsPanelModelBinding
        {
            public FuelModelBinding(List<PlayerGameplayData> playerList) : base(playerList)
            {
                SetData(playerList);
            }

            public override void SetData(List<PlayerGameplayData> playerList)
            {
                // Most remaining fuel first.
                PlayerList = playerList.OrderByDescending(x => x.RemainingFuel).ToList();
                var player = PlayerList[0];
                SetPlayerFlags();

                PlayerName = player.RacerName;
                // The bar starts at the remaining fuel level and, with InvertIncrementFill, drains
                // as IncrementCoin counts up.
                FillAmount = player.PlayerCar.FuelTank.FuelLevelNormalized;
                InvertIncrementFill = true;
                // Fuel is scored in tenths of a full tank, rounded up: 43% left gives 5 of 10.
                CoinsEarned = (int)Mathf.Ceil(player.PlayerCar.FuelTank.FuelLevelNormalized * 10F);
                Coins = player.RemainingFuelUnits;
                MaxCoins = 10;
                IsHighscore = CoinsEarned >= MaxCoins;
                IncrementSfxName = "sfx_ui_rewards_coins_count";
            }
        }

        [Serializable]
        public sealed class TotalCoinsModelBinding
        {
            public bool Pro;
            public int ScoreCurrent;
            public string ScoreTotal;
            public bool IsHighscore;

            public Signal IsActive;
            public Signal IsActivePro;
            public Signal IsActiveHighscore;
            public Signal IsActiveHighscorePro;

            public TotalCoinsModelBinding(PositionModelBinding positionModel, CoinsModelBinding coinsModel, FuelModelBinding fuelModel)
            {
                SetData(positionModel, coinsModel, fuelModel);
            }

            public void SetData(PositionModelBinding positionModel, CoinsModelBinding coinsModel, FuelModelBinding fuelModel)
            {
                // Signals are recreated on every SetData, so views must subscribe after the latest
                // call.
                IsActive = new Signal();
                IsActivePro = new Signal();
                IsActiveHighscore = new Signal();
                IsActiveHighscorePro = new Signal();

                // Pro only when both position and coins reach their maximum; fuel plays no part.
                Pro = positionModel.CoinsEarned == positionModel.MaxCoins && coinsModel.CoinsEarned == coinsModel.MaxCoins;
                // Fuel points join the score but not the total, so with maxima 50 and 20 the text
                // is "/70" while the score can be 50 + 20 + 5 = 75.
                ScoreCurrent = positionModel.CoinsEarned + coinsModel.CoinsEarned + fuelModel.CoinsEarned;
                ScoreTotal = "/" + (positionModel.MaxCoins + coinsModel.MaxCoins);
            }

            public void ShowPanel()
            {
                // Picks one of four signals from the highscore and Pro flags.
                if (IsHighscore)
                {
                    (Pro ? IsActiveHighscorePro : IsActiveHighscore).Dispatch();
                }
                else
                {
                    (Pro ? IsActivePro : IsActive).Dispatch();
                }
            }
        }
    }
}
