/*
 * Binds one track entry in track selection: localized name, laps, length in the user's unit, prize
 * progress and remaining fuel, plus highlight signals and best-result props. Each BindingProp
 * holds a value and runs its callback on every set. InitializeBindings wires the main props and
 * the TrackData set to NotifyChanges, and must run before SetBindings, which dereferences
 * TrackDataBinding. SetBindings then fills the text from a Race and the player's saved record for
 * it.
 */
using Branevia.Messaging;
using Branevia.UI.MVVM.Attributes;
using com.branevia.retroracers.model.item.game.race;
using com.branevia.retroracers.model.item.player.race;
using UnityEngine;
using System;

namespace Branevia.HorizonChase.NewUI.ModelBinding
{
    [BindingModel]
    [Serializable]
    public class TrackSelectionModelBinding : Branevia.UI.MVVM.BaseModelBinding
    {
        public string Name;
        public TrackData TrackDataBinding;

        public Signal SetHighlighted = new Signal();
        public Signal SetSelectedTrigger = new Signal();
        public Signal SetDeSelectedTrigger = new Signal();
        public Signal SetDisabledTrigger = new Signal();
        public Signal SetPressedTrigger = new Signal();
        public Signal SetNormalTrigger = new Signal();

        /// <summary>
        /// Field initializers use the parameterless BindingProp, which has no callback. Props
        /// replaced in InitializeBindings gain NotifyChanges, while TimeOfDayBinding,
        /// WheaterBinding, ShowWheaterCondition and IsNew keep none.
        /// </summary>
        public BindingProp<bool> IsLocked = new BindingProp<bool>();
        public BindingProp<bool> ArrowTopBinding = new BindingProp<bool>();
        public BindingProp<bool> ArrowBotBinding = new BindingProp<bool>();
        public BindingProp<Sprite> TimeOfDayBinding = new BindingProp<Sprite>();
        public BindingProp<Sprite> WheaterBinding = new BindingProp<Sprite>();
        public BindingProp<bool> ShowWheaterCondition = new BindingProp<bool>();
        public BindingProp<string> BestPositionBinding = new BindingProp<string>();
        public BindingProp<string> PositionSufixBinding = new BindingProp<string>();
        public BindingProp<string> BestTime = new BindingProp<string>();
        public BindingProp<bool> BestBarFirst = new BindingProp<bool>();
        public BindingProp<bool> BestBarSecondFifth = new BindingProp<bool>();
        public BindingProp<bool> BestBarSixToNone = new BindingProp<bool>();
        public BindingProp<bool> ShowTrophy = new BindingProp<bool>();
        public BindingProp<Sprite> TrophySprite = new BindingProp<Sprite>();
        public BindingProp<Color> TrophyColor = new BindingProp<Color>();
        public BindingProp<bool> IsNew = new BindingProp<bool>();

        public TrackSelectionModelBinding()
        {

        }

        public void InitializeBindings()
        {
            // TrackDataBinding is null until this runs.
            TrackDataBinding = new TrackData
            {
                Name = new BindingProp<string>(string.Empty, NotifyChanges),
                Laps = new BindingProp<string>(string.Empty, NotifyChanges),
                Lenght = new BindingProp<string>(string.Empty, NotifyChanges),
                Prize = new BindingProp<string>(string.Empty, NotifyChanges),
                Fuel = new BindingProp<string>(string.Empty, NotifyChanges)
            };

            ArrowTopBinding = new BindingProp<bool>(false, NotifyChanges);
            ArrowBotBinding = new BindingProp<bool>(false, NotifyChanges);
            BestPositionBinding = new BindingProp<string>(string.Empty, NotifyChanges);
            PositionSufixBinding = new BindingProp<string>(string.Empty, NotifyChanges);
            BestTime = new BindingProp<string>(string.Empty, NotifyChanges);
            BestBarFirst = new BindingProp<bool>(false, NotifyChanges);
            BestBarSecondFifth = new BindingProp<bool>(false, NotifyChanges);
            BestBarSixToNone = new BindingProp<bool>(false, NotifyChanges);
            ShowTrophy = new BindingProp<bool>(false, NotifyChanges);
            TrophySprite = new BindingProp<Sprite>(null, NotifyChanges);
            TrophyColor = new BindingProp<Color>(Color.white, NotifyChanges);
            IsLocked = new BindingProp<bool>(false, NotifyChanges);

        }

        public void SetBindings(Race raceData)
        {
            TrackDataBinding.Name.Value = TextLocalization.Localize("race_" + raceData.ItemId);
            PlayerRace playerRaceData = UserProfilePersistence.Instance.GetPlayerRace(raceData.ItemId);

            // With no saved record for this race, prize and fuel text are blank.
            if (playerRaceData != null)
            {
                // BaseScore 40 and MaxScore 100 give "40<color=#a1aab3>/100</color>"; fuel shows
                // as "+ 3" only when above zero.
                TrackDataBinding.Prize.Value = string.Format("{0}<color=#a1aab3>/{1}</color>", playerRaceData.BaseScore, raceData.MaxScore);
                TrackDataBinding.Fuel.Value = playerRaceData.FuelRemaining > 0 ? string.Format("+ {0}", playerRaceData.FuelRemaining) : string.Empty;
            }
            else
            {
                TrackDataBinding.Prize.Value = string.Empty;
                TrackDataBinding.Fuel.Value = string.Empty;
            }

            var lapsText = "lap";
            // One lap uses the "lap" key, more use "laps".
            if (raceData.NumberOfLaps > 1)
                lapsText = "laps";
            TrackDataBinding.Laps.Value = raceData.NumberOfLaps + " " + TextLocalization.Localize(lapsText);

            string distanceUnitShort;
            // RaceDistance is divided by 1000, then by 1.6 for miles: 8000 gives 8.0 km or 5.0 mi.
            float raceDistance = raceData.RaceDistance / 1000f;
            if (UserProfilePersistence.Instance.UserProfile.FavoriteSpeedUnity.Equals(SpeedConverterUtils.SpeedUnity.KilometersPerHour))
            {
                distanceUnitShort = TextLocalization.Localize("kilometers_abbreviation");
            }
            else
            {
                raceDistance = raceDistance / 1.6f;
                distanceUnitShort = TextLocalization.Localize("miles_abbreviation");
            }
            TrackDataBinding.Lenght.Value = GetLocalizedLength(raceDistance) + " " + distanceUnitShort;
        }


        public void SetAsSelected()
        {
            SetHighlighted.Dispatch();
        }

        [System.Serializable]
        public class BindingProp<T>
        {
            public Action OnUpdate;

            /// <summary>
            /// Assigning Value here runs the callback once at construction, so each prop built in
            /// InitializeBindings already triggers a NotifyChanges.
            /// </summary>
            public BindingProp(T val = default(T), Action onUpdate = null)
            {
                OnUpdate = onUpdate;
                Value = val;
            }

            public BindingProp()
            {

            }

            private T _value;

            public T Value
            {
                get { return _value; }
                // Every assignment runs OnUpdate through SafeCall, even when the value is
                // unchanged, so SetBindings sends one notification per field it sets.
                set
                {
                    _value = value;
                    OnUpdate.SafeCall();
                }
            }
        }

        [System.Serializable]
        public class TrackData
        {
            public BindingProp<string> Name;
            public BindingProp<string> Laps;
            public BindingProp<string> Lenght;
            public BindingProp<string> Prize;
            public BindingProp<string> Fuel;
        }

        public static string GetLocalizedLength(float length)
        {
            // One decimal in invariant culture, so the separator is always a dot: 5.36 gives
            // "5.4".
            return length.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
