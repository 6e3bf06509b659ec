/*
 * Game mode for a single Live Trials race taken from the current season. On construction it starts
 * a coroutine that waits for the season singleton, loads it, and copies its race list. Most
 * properties pass on the selected race's overrides for coins, fuel, nitro, laps, upgrades, HUD and
 * cars, falling back to the base game mode where a race does not edit a setting. After results it
 * records the best position, resets the overrides and returns to the menu. A late race finish
 * merges golden coins and best position into the saved season data and commits the profile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.LiveTrials;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.Utils;
using Branevia.Util;
using UnityEngine;
using Random = UnityEngine.Random;

public class LiveTrialsGameModeData : GameModeData {
    private Coroutine _loadRoutine;
        
    public LiveTrialsGameModeData() {
        // RaceList stays null until the load coroutine finishes.
        ReloadLiveTrialsRoutine();
    }

    public List<LiveTrialsRace> RaceList { get; private set; }

    public LiveTrialsRace SelectedLiveTrials {
        get => LiveTrialsSeason.Instance.CurrentRace;
    }

    public int CurrentSeasonIndex {
        get => LiveTrialsSeason.Instance.SeasonId;
    }

    public int CurrentRaceIndex {
        get {
            int index = RaceList.IndexOf(SelectedLiveTrials);
            // A race missing from the list, or none selected, is reported as index 0.
            return index >= 0 ? index : 0;
        }
        set {
            // Out-of-range values are ignored, and the current race is left unchanged.
            if (value >= 0 && value < RaceList.Count) {
                LiveTrialsSeason.Instance.CurrentRace = RaceList[value];
            }
        }
    }

    public override bool OverrideUpgrade => SelectedLiveTrials.EditUpgrades;
    public int UpgradeCount => SelectedLiveTrials.Upgrades.Count;

    private IEnumerator LoadLiveTrialsRoutine() {
        // Polls each frame until the season instance exists.
        yield return new WaitUntil(() => LiveTrialsSeason.Instance != null);
        LiveTrialsSeason.Instance.LoadLiveTrials();
        RaceList = LiveTrialsSeason.Instance.RaceList;
    }

    public void ReloadLiveTrialsRoutine() {
        // The handle is kept so Dispose can stop a load that is still running.
        _loadRoutine = EventProxy.StartCoroutine(LoadLiveTrialsRoutine());
    }

    public override void Dispose() {
        if (_loadRoutine != null) {
            EventProxy.StopCoroutine(_loadRoutine);
        }

        if (LiveTrialsSeason.Instance != null) {
            LiveTrialsSeason.Instance.UnloadLiveTrials();
        }

        base.Dispose();
    }

    public override EGameMode Mode => EGameMode.LiveTrials;

    public override void OnAfterResultsShown() {
        // The position is saved before the overrides are reset and the menu opens.
        UserProfilePersistence.Instance.SetBestPositionInLiveTrials(SelectedLiveTrials.RaceItemId, StaticData.CurrentRaceData.BestPlayer.RacePosition + 1);
            
        LiveTrialsSeason.Instance.ResetAllOverrides();
        UIStateManager.BackToMenu();
    }

    public override void OnQuitRace() {
          LiveTrialsSeason.Instance.ResetAllOverrides();
    }

    public override bool HasRaceCoins {
        get => SelectedLiveTrials.CoinsType == LiveTrialsRace.CoinGameplayModifiers.RaceCoins;
    }

    public override bool HasBoostCoins {
        get => SelectedLiveTrials.CoinsType == LiveTrialsRace.CoinGameplayModifiers.NitroCoins;
    }

    public override bool HasGoldenCoins {
        get => SelectedLiveTrials.CoinsType == LiveTrialsRace.CoinGameplayModifiers.GoldenCoin;
    }

    public override bool HasRaceFuel {
        get => !SelectedLiveTrials.NoFuelPickups;
    }

    public override bool HasRaceNitros {
        get => !SelectedLiveTrials.NoNitroPickups;
    }

    public AudioClip GetLiveTrialsMusic {
        get {
            // Uses the trial's own music if it has any, otherwise the track's music.
            if (SelectedLiveTrials.Music != null) {
                return SelectedLiveTrials.Music;
            }

            return StaticData.Race.Music;
        }
    }

    public override IEnumerable<string> GetPlayerCarUpgrades(IInputUser user) {
        if (SelectedLiveTrials.EditUpgrades) {
            return SelectedLiveTrials.Upgrades;
        }

        return base.GetPlayerCarUpgrades(user);
    }

    public bool NoHud() {
        return SelectedLiveTrials.NoHud;
    }

    public override int NumberOfLaps {
        get {
            if (SelectedLiveTrials.EditNumberOfLaps) {
                return SelectedLiveTrials.NumberOfLaps;
            }

            return base.NumberOfLaps;
        }
    }

    public List<CarModel> GetAvailableCars() {
        // Starts from all cars not ignored, narrows to the allowed list, then removes banned cars;
        // both filters can apply. Example: cars A, B, C; allowed A, B; banned B; result A.
        var cars = new List<CarModel>(CarModelDataList.Instance.CarModelsExceptIgnored);
            
        if (SelectedLiveTrials.EditCarsAvailability) {
            cars = cars.Where(carModel => SelectedLiveTrials.AvailableCars.Contains(carModel.ItemId)).ToList();
        }

        if (SelectedLiveTrials.EditCarsBanned) {
            cars = cars.Where(c => !SelectedLiveTrials.CarsBanned.Contains(c.ItemId)).ToList();
        }

        return cars;
    }

    public bool PlayersStartTogether => SelectedLiveTrials.PlayersStartTogether;

    public bool PlayersDontCollide => SelectedLiveTrials.PlayersDontCollide;

    public bool IsUsingCustomCarList => SelectedLiveTrials.EditCarsAvailability;

    public override void LoadNextRace() {
        LoadingManager.Instance.CacheTrack(SelectedLiveTrials.RaceItemId);
        LoadingManager.Instance.LoadCachedTrack();
    }

    public override void OnLateRaceFinished() {
        if (StaticData.SelectedGameMode != EGameMode.LiveTrials) {
            // Player quit before finishing race
            return;
        }

        Debug.Log($"[LiveTrialRaceFinished] Race Finished");
        SeasonData.SeasonRaceData race
                    = UserProfilePersistence.Instance.UserProfile.GetCurrentSeasonData().GetRaceData(StaticData.Race.ItemId);
        // With no saved data for this race in the current season, nothing is saved.
        if (race == null) {
            Debug.Log($"[LiveTrialRaceFinished] Race is Null");
            return;
        }

        Debug.Log($"[LiveTrialRaceFinished] Preparing to save data");
        int coinsCollected = race.CoinsCollected;
        int bestPosition = race.BestPosition;

        foreach (var playerData in StaticData.CurrentRaceData.PlayerData) {
            // Keeps the highest golden coin count across the saved value and every player.
            coinsCollected = Mathf.Max(coinsCollected, playerData.CollectedGoldenCoins);
            Debug.Log($"[LiveTrialRaceFinished] Your Position is: {playerData.EndingPosition} Saved is: {bestPosition}");
            // A saved 0 means no position yet. Replacing it with 99 lets Min pick any real result,
            // for example 99 then 3.
            if (bestPosition == 0) {
                Debug.Log($"[LiveTrialRaceFinished] Saved position is invalid(0), setting to 99");
                bestPosition = 99;
            }
            
            // An ending position of 0 is ignored, so the saved best is kept.
            if (playerData.EndingPosition != 0) {
                bestPosition = Mathf.Min(bestPosition, playerData.EndingPosition);
            }
        }
        
        race.BestPosition = bestPosition;
        race.CoinsCollected = coinsCollected;
            
        // The profile is committed once both fields have been updated.
        UserProfilePersistence.Instance.CommitProfile();
    }
}
