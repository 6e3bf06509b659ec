/*
 * Loads the car catalogue asset from Resources the first time Instance is read and builds two
 * static lookups from it: ItemId to CarModel, and ItemId to the car's UnlockedBy value.
 * GetCarUnlockingCup and GetCarModelById read those static lookups, so Instance must have been
 * read before them. The instance methods filter CarModels through IgnoredCarModelIds, DLCCars and
 * PlayerOnlyCars to choose random models, list enemy opponents for a cup, and map replay server
 * indexes back to models. Two further methods rewrite each model's ReplayDataIndexOnServer.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Collections;
using Branevia.DataStructures;

using CarModelDictionary = System.Collections.Generic.Dictionary<string, CarModel>;
using com.branevia.retroracers.model.item.game.cup;

// Held in resources folder
public class CarModelDataList : ScriptableObject
{
    #region Singleton
    /// <summary>
    /// The cached asset and both lookups are static, so every caller shares one copy, which is
    /// built once per run.
    /// </summary>
    static CarModelDataList _instance;
    static Dictionary<string, CarModel> _carModelDictionary;
    static Dictionary<string, string> _carToCupDictionary;

    public static CarModelDataList Instance
    {
        get
        {
            // If the asset is absent, Resources.Load returns null and InitializeCarModelDictionary
            // then throws on instance.CarModels.
            if (_instance == null)
            {
                _instance = Resources.Load<CarModelDataList>("CarModelDataList_asset");
                InitializeCarModelDictionary(_instance);
                // Must follow the assignment above, because it reads _instance rather than taking
                // a parameter.
                InitializeCarToCupDictionary();

            }
            return _instance;
        }
    }

    public static void InitializeCarModelDictionary(CarModelDataList instance)
    {
        // Rebuilt from scratch on each call; a repeated ItemId makes Add throw.
        _carModelDictionary = new AutoDictionary<string, CarModel>();

        for (int i = 0; i < instance.CarModels.Count; i++)
        {
            var carModel = instance.CarModels[i];
            _carModelDictionary.Add(carModel.ItemId, carModel);
        }
    }

    public static void InitializeCarToCupDictionary()
    {
        _carToCupDictionary = new System.Collections.Generic.Dictionary<string, string>();
        foreach (var carModel in _instance.CarModels)
        {
            
            // Only cars with an UnlockedBy value get an entry, so cars without one are simply
            // absent.
            if (!string.IsNullOrEmpty(carModel.UnlockedBy))
            {
                _carToCupDictionary.Add(carModel.ItemId, carModel.UnlockedBy);
            }
        }
    }
    public static string GetCarUnlockingCup(string carId)
    {
        
        // Returns null both for unknown ids and for cars with no UnlockedBy; throws if Instance
        // was never read, because the dictionary is still null.
        if (_carToCupDictionary.ContainsKey(carId))
        {
            return _carToCupDictionary[carId];
        }
            

        return null;
    }
    #endregion

    #region Fields
    [SpaceAttribute(10)]
    [CarModelData]
    public List<CarModel> CarModels;

    [System.NonSerialized]
    private List<CarModel> _cachedCarModels;

    public List<string> IgnoredCarModelIds;

    /// <summary>
    /// Matched against CarModel.Name, while IgnoredCarModelIds and DLCCars are matched against
    /// ItemId.
    /// </summary>
    public List<string> PlayerOnlyCars;

    public List<string> DLCCars;

    public List<CarModel> CarModelsExceptIgnored
    {
        // For example, with CarModels holding A, B and C and "B" ignored, the first read stores
        // and returns [A, C].
        get { return _cachedCarModels ?? (_cachedCarModels = CarModels.Where(carModel => !IgnoredCarModelIds.Contains(carModel.ItemId)).ToList()); }
    }

    /// <summary>
    /// Builds a new list each call, leaving the CarModelsExceptIgnored cache as it is.
    /// </summary>
    public List<CarModel> CarModelsExceptIgnoredAndDLC()
    {
        List<CarModel> carModels = new List<CarModel>();
        foreach (CarModel carModel in CarModels)
        {
            if (!IgnoredCarModelIds.Contains(carModel.ItemId) && !DLCCars.Contains(carModel.ItemId))
            {
                carModels.Add(carModel);
                Debug.Log(carModel.ItemId + " UNLOCKED");
            }
                
        }
       
        return carModels;
    }
    #endregion

    #region Characteristics
    [SpaceAttribute(10)]
    public float CarLengthOffsetForBackCollision = 0.25f;

    public float CarWidthOffsetForLateralCollision = 0.5f;
    #endregion

    #region Methods
    public CarModel GetRandomModel()
    {
        // The integer overload of Random.Range excludes its upper bound, so with 8 models the
        // index is 0 to 7; an empty list throws.
        return CarModelsExceptIgnored[UnityEngine.Random.Range(0, CarModelsExceptIgnored.Count)];
    }

    public CarModel GetNamedModel(string p_name)
    {
        for (int i = 0; i < CarModels.Count; i++)
        {
            // Searches every model, ignored ones included, and returns the first exact Name match
            // or null.
            if (CarModels[i].Name.Equals(p_name))
            {
                return CarModels[i];
            }
        }

        return null;
    }

    public CarModel GetModelForPrefab(GameObject p_prefab)
    {
        if (p_prefab == null)
        {
            return null;
        }

        for (int i = 0; i < CarModels.Count; i++)
        {
            if (CarModels[i].ModelPrefab.Equals(p_prefab))
            {
                return CarModels[i];
            }
        }

        return null;
    }

    public CarModel GetCarModelById(string id)
    {
        // An unknown id throws KeyNotFoundException rather than returning null.
        return _carModelDictionary[id];
    }


    public IEnumerable<CarModel> GetAvailableEnemyCars(Cup cup) { return GetAvailableEnemyCars(cup?.ItemId); }

    public IEnumerable<CarModel> GetAvailableEnemyCars(string cupId = null)
    {
        // Where is deferred, so the filter runs on each enumeration. A car restricted to
        // ["03_brazil"] passes for cupId "03_brazil" but never when cupId is null or empty.
        return CarModelsExceptIgnored.Where(carModel =>
       {
           if (PlayerOnlyCars.Contains(carModel.Name))
           {
               return false;
           }

           if (carModel.ShowAsEnemyOnlyInCups != null && carModel.ShowAsEnemyOnlyInCups.Count > 0)
           {
               if (string.IsNullOrEmpty(cupId) || !carModel.ShowAsEnemyOnlyInCups.Contains(cupId))
               {
                   return false;
               }
           }

           return true;
       });
    }

    public void InitializeServerIds()
    {
        for (int i = 0; i < CarModels.Count; i++)
        {
            // Numbers the models 1..N by list position and overwrites existing values, so
            // reordering CarModels changes every index.
            CarModels[i].ReplayDataIndexOnServer = i + 1;
        }
    }

    /// <summary>
    ///     This will automatically attribute a server index to the car model
    ///     so if your car is not on the list for replays when playing with your friends
    ///     just launch a version on the editor and execute this method
    /// </summary>
    public void FillEmptyServerIds()
    {
        // Example: indexes [3, 3, 0, 5]. The first loop keeps the first 3, zeroes the second 3,
        // records 0 and 5, and ends with maxIndex 5. The second loop then gives 6 and 7 to the two
        // zeroed entries, giving [3, 6, 7, 5].
        int maxIndex = -1;
        List<int> usedIndexes = new List<int>();
        for (int i = 0; i < CarModels.Count; i++)
        {
            int currentIndex = CarModels[i].ReplayDataIndexOnServer;
            if (usedIndexes.Contains(currentIndex))
            {
                CarModels[i].ReplayDataIndexOnServer = 0;
            }
            else
            {
                usedIndexes.Add(currentIndex);
                maxIndex = Mathf.Max(maxIndex, currentIndex);
            }
        }

        int indexToAssign = maxIndex + 1;
        for (int i = 0; i < CarModels.Count; i++)
        {
            if (CarModels[i].ReplayDataIndexOnServer == 0)
            {
                CarModels[i].ReplayDataIndexOnServer = indexToAssign++;
            }
        }
    }

    public CarModel GetCarModelForReplayServerIndex(int index)
    {
        // Searches only the non-ignored models and falls back to the first of them when no index
        // matches.
        for (int i = 0; i < CarModelsExceptIgnored.Count; i++)
        {
            if (CarModelsExceptIgnored[i].ReplayDataIndexOnServer == index)
            {
                return CarModelsExceptIgnored[i];
            }
        }

        return CarModelsExceptIgnored[0];
    }
    #endregion
}
