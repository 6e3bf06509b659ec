/*
 * Lists every loaded Live Trials season as a text row. When a season is confirmed, it becomes the
 * loaded season, loading starts and the screen switches to the loading state. Each row binding
 * keeps its season and a reference back to this view model, to which it forwards the confirm
 * press.
 */
using System;
using System.Collections.Generic;
using Branevia.HorizonChase.LiveTrials;
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Attributes;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class SeasonSelectionViewModel : SingletonViewModel<SeasonSelectionViewModel>
    {
        public class SeasonItemModelBinding : UI.MVVM.BaseModelBinding
        {
            public string DisplayText;

            readonly SeasonSelectionViewModel _owner;
            readonly LiveTrialsSeason _season;

            /// <summary>
            /// True when this row's season is the one LiveTrialsService currently holds as loaded.
            /// </summary>
            public bool IsCurrentSeason { get { return _season == LiveTrialsService.LoadedSeason; } }

            public SeasonItemModelBinding(SeasonSelectionViewModel owner, LiveTrialsSeason season)
            {
                _owner = owner;
                _season = season;

                // Season numbers are zero-padded to three digits, so 7 becomes "007".
                string seasonId = season.SeasonId.ToString("000");
                string seasonName = TextLocalization.Localize(season.SeasonNameKey);

                string platformString = null;
                // Only an exact All value gets the fixed label; otherwise each other flag set in
                // Platforms is appended in enum order, separated by commas. With no flags set,
                // platformString stays null and string.Format prints it as empty.
                if (season.Platforms == ELiveTrialsPlatform.All)
                {
                    platformString = "All Platforms";
                }
                else
                {
                    foreach (ELiveTrialsPlatform platform in Enum.GetValues(typeof(ELiveTrialsPlatform)))
                    {
                        if (platform == ELiveTrialsPlatform.All)
                        {
                            continue;
                        }

                        if ((season.Platforms & platform) != 0)
                        {
                            if (!string.IsNullOrEmpty(platformString))
                            {
                                platformString += ", ";
                            }

                            platformString += platform.ToString();
                        }
                    }
                }

                // Both dates must have values; Value throws InvalidOperationException on an empty
                // nullable.
                string startDateTime = season.StartDateTimeUtc.Value.ToString("dd/MM/yy - HH:mm");
                string endDateTime = season.EndDateTimeUtc.Value.ToString("dd/MM/yy - HH:mm");

                // The whole row is upper-cased, the localized season name included.
                DisplayText = string.Format("{0} - {1} - {2} - {3} to {4}", seasonId, seasonName, platformString, startDateTime, endDateTime).ToUpper();
            }

            public void ConfirmSeason()
            {
                _owner.ConfirmSeason(_season);
            }
        }
        
        [BindProperty]
        public PropertyBinding<List<SeasonItemModelBinding>> SeasonsToShow;

        [BindProperty]
        public PropertyBinding<string> CurrentEnv;

        void OnEnable()
        {
            LoadSeasons();
            
            // Clears the UI selection, so no row starts focused.
            EventSystem.current.SetSelectedGameObject(null);

            CurrentEnv.Value = "Environment: " + LiveTrialsService.GetEnv();
        }
        
        private void LoadSeasons()
        {
            // A new binding and list are built on each enable, so the rows match the seasons
            // loaded at that moment.
            SeasonsToShow = new PropertyBinding<List<SeasonItemModelBinding>>();
            SeasonsToShow.Value = new List<SeasonItemModelBinding>();

            foreach(var season in LiveTrialsService.LoadedSeasonAll)
            {
                SeasonsToShow.Value.Add(new SeasonItemModelBinding(this, season));
            }
        }

        public void ConfirmSeason(LiveTrialsSeason season)
        {
            // LoadedSeason is set before loading, so IsCurrentSeason already reports this season.
            LiveTrialsService.LoadedSeason = season;
            LiveTrialsService.LoadSeason(season);

            UIStateManager.ChangeState("LIVE_TRIALS_LOADING");
        }

        public void ReturnToModeSelection()
        {
            UIStateManager.ChangeState("MODE_SELECTION");
        }
    }
}
