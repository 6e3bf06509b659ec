/*
 * Sets the bound title on each enable: the endurance-upgrade text when endurance mode is past its
 * first race, and the car selection text otherwise.
 */
using System;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using Branevia.UI.MVVM;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.Component
{
    public class CarSelectionTitleSelector : Branevia.UI.MVVM.ViewModel
    {
        public String CarSelectionKey;
        public String EnduranceUpgradeKey;

        public Branevia.UI.MVVM.ViewModel.PropertyBinding<string> TitleString;

        void OnEnable()
        {
            var gamemode = StaticData.GameModeData;

            if (gamemode.Mode == EGameMode.Endurance)
            {
                var enduranceGameModeData = gamemode as EnduranceGameModeData;
                // A failed cast or a NextRaceIndex of 0 falls through to the car selection key.
                if (enduranceGameModeData != null && enduranceGameModeData.NextRaceIndex != 0)
                {
                    TitleString.Value = TextLocalization.Localize(EnduranceUpgradeKey);
                    return;
                }
            }

            TitleString.Value = TextLocalization.Localize(CarSelectionKey);
        }
    }
}
