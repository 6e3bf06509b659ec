/*
 * Picks car models for a race: one per player and random ones for opponents. Start fills the
 * player list from the game mode's player car ids and builds a shuffle bag of the cup's available
 * enemy cars. Outside extra campaigns, it then reconciles the race's enemy entries with that bag
 * so a fixed enemy model is not also drawn at random. GetPlayerModel and GetRandomModel read the
 * state Start prepared, so they are meant to be called after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using UnityEngine;

/// <summary>
/// Takes care of assigning a different car for each non-player car, using
/// config lists and shuffle bags.
/// </summary>
public class CarModelManager : MonoBehaviour {
    /// <summary>
    /// Indexed by player id; GetPlayerModel grows it on demand.
    /// </summary>
    List<CarModel> _playerModels = new List<CarModel>();
    /// <summary>
    /// Source for opponent models and extra player models; null until Start builds it.
    /// </summary>
    ShuffleBag<CarModel> _availableModels;

    public string GetPlayerCarId (int playerId) {
        return GetPlayerModel (playerId).Name;
    }

    /// <summary>
    /// Extends the list until playerId is a valid index, so asking for player 2 on an empty list
    /// adds three entries. Only the first entry of an empty list can come from the starting car.
    /// Every other added entry is drawn from the bag, or is null if the bag does not exist yet.
    /// </summary>
    public CarModel GetPlayerModel (int playerId) {
        // make sure our internal list contains the number of player car models we need
        while (playerId >= _playerModels.Count) {
            var cupCar = RRApplication.Instance.Resources.PlayerStartingCar;
            if (_playerModels.Count == 0 && cupCar != null) {
                // the decision has already been made before for something
                var carModelDatalist = RRApplication.Instance.Resources.CarModelList;
                _playerModels.Add (carModelDatalist.GetModelForPrefab (cupCar));
            } else {
                _playerModels.Add (_availableModels?.Next ());
            }
        }

        return _playerModels [playerId];
    }
    private void Start () {
        var carModelDatalist = RRApplication.Instance.Resources.CarModelList;
        var cupId = StaticData.Race.CupId;

        // Ids that resolve to no item are dropped, so later ids move down one index.
        _playerModels = (from id in StaticData.GameModeData.PlayerCars
                         select GameItemContainer.Instance.GetGameItem<CarModel> (id))
            .Where (x => x != null).ToList ();

        var isExtraCampaign = StaticData.SelectedGameMode == EGameMode.ExtraCampaign;
        if (isExtraCampaign) {
            var currentCampaign = ExtraCampaignGameModeData.GetLoadedCampaign ();
            // The summer campaign draws from every available enemy car, player cars included;
            // every other mode leaves out the cars listed as player cars.
            if (currentCampaign == ExtraCampaign.SummerVibesCampaign) {
                _availableModels = new ShuffleBag<CarModel> (carModelDatalist.GetAvailableEnemyCars (cupId));
            } else {
                _availableModels = new ShuffleBag<CarModel> (from carModel in carModelDatalist.GetAvailableEnemyCars (cupId)
                                                             where !StaticData.GameModeData.PlayerCars.Contains (carModel.Name)
                                                             select carModel);
            }
        } else {
            _availableModels = new ShuffleBag<CarModel> (from carModel in carModelDatalist.GetAvailableEnemyCars (cupId)
                                                         where !StaticData.GameModeData.PlayerCars.Contains (carModel.Name)
                                                         select carModel);

        }

        // if the player ran out of cars, we'll have to manually remove the necessary models from the enemy car loading list
        var enemyInfos = RRApplication.Instance.RaceDataManager.Data.EnemyInfos;
        for (int i = 0; i < enemyInfos.Count; i++) {
            var enemyInfo = enemyInfos [i];
            // Extra campaigns leave every enemy entry untouched.
            if (isExtraCampaign) {
                continue;
            }
            // Outside Live Trials, an enemy fixed to a player's model loses that model and later
            // gets a random one. Otherwise the fixed model is taken out of the bag so no other
            // enemy draws it.
            if (StaticData.SelectedGameMode != EGameMode.LiveTrials && _playerModels.Any (model => model != null && model.Name == enemyInfo.CustomModelName)) {
                enemyInfo.CustomModelName = null;
            } else {
                var enemyModel = carModelDatalist.GetNamedModel (enemyInfo.CustomModelName);
                if (enemyModel != null) {
                    _availableModels.Remove (enemyModel);
                }
            }
        }
    }

    /// <summary>
    /// Depends on Start having built the bag.
    /// </summary>
    public CarModel GetRandomModel () {
        return _availableModels.Next ();
    }
}
