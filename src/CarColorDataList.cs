/*
 * Holds, per car id, parallel lists of low, medium and high detail meshes, one entry per color. A
 * single instance is loaded from Resources at startup. The public methods find the car's three
 * detail MeshFilters under root/sub_root and resolve the car's entry from the model name without
 * its "(...)" suffix. They then swap in the meshes at a color index, usually record that index per
 * player in StaticData, and finally adjust extra materials or child objects for certain models.
 * Every method relies on the three lists staying index-aligned.
 */
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.Platform;
using Branevia.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

#pragma warning disable 649
[Serializable]
public class CarColors
{
    /// <summary>
    /// Compared against the model transform's name cut at the first '('. For example,
    /// "car_a(Clone)" matches the id "car_a".
    /// </summary>
    public string CarId;
    /// <summary>
    /// The three lists are read with the same index, so entry i in each must be the same color at
    /// different detail levels.
    /// </summary>
    public List<Mesh> CarMeshesLow;
    public List<Mesh> CarMeshesMed;
    public List<Mesh> CarMeshesHigh;
}
#pragma warning restore 649

[CreateAssetMenuAttribute()]
public class CarColorDataList : ScriptableObject
{
    #region WORKSTATION_FIELDS
    [Header("TRUE to remove cars even if building manually")]
    public bool RemoveCarsInEditorBuild = false;
    #endregion

    #region SUMMER SPECIAL
    [Header("Summer Special Materials")]
    public Material cars;
    public Material cars_transparent_glass;
    public Material hair_ponytail;
    public Material hair_blonde;
    public Material hair_blonde_inverted;
    public Material hair_scarf;
    public Material hair_brunette;

    #endregion

    #region PLATFORM_COLORS
    /// <summary>
    /// Mesh names, matched against the high-detail mesh names by RemovePlatformSpecificColors.
    /// </summary>
    public string[] _xboxOnlyColors;
    public string[] _switchOnlyColors;
    public string[] _ps4OnlyColors;
    public string[] _pcOnlyColors;
    #endregion

    public CarColors[] CarMeshes;


    /// <summary>
    /// Stays null until the asynchronous load finishes. GetColorCount and GetSkinName load it
    /// synchronously if they are called before that.
    /// </summary>
    public static CarColorDataList Instance { get; private set; }


    [Space(20f)]
    [SerializeField] private int _maxColors = 15;

    /// <summary>
    /// Runs before the splash screen. A static method cannot start a coroutine itself, so the load
    /// is routed through EventProxy.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
    static void LoadInstance()
    {
        EventProxy.StartCoroutine(LoadInstanceAsync());
    }

    static IEnumerator LoadInstanceAsync()
    {
        // The asset must be named CarColorDataList and sit in a Resources folder. The `as` cast
        // leaves Instance null if the loaded asset is of another type.
        var loadReq = Resources.LoadAsync<CarColorDataList>("CarColorDataList");
        yield return loadReq;
        Instance = loadReq.asset as CarColorDataList;
    }

    public void RemoveAllPlatformSpecificColors()
    {
    }
    private void RemovePlatformSpecificColors(string[] platformColors)
    {
        // ToList copies only the array, so the CarColors objects, and the lists inside them, are
        // the same ones the asset holds.
        var colorsToRemove = CarMeshes.ToList();

        int colorCount = 0;
        bool finish = false;

        if (platformColors!=null && platformColors.Length> 0 )
        {
            foreach (var color in colorsToRemove)
            {
                // 1 - Remove based on high mesh.
                for (int i = color.CarMeshesHigh.Count - 1; i >= 0; i--)
                {
                    var mesh = color.CarMeshesHigh[i];
                    if (platformColors.Contains(mesh.name))
                    {
                        color.CarMeshesLow.RemoveAt(i);
                        color.CarMeshesMed.RemoveAt(i);
                        color.CarMeshesHigh.RemoveAt(i);
                        colorCount++;

                        // Stops once as many entries have been removed as there are names. For
                        // example, with two names the search ends after the second removal.
                        if (colorCount >= platformColors.Length)
                        {
                            finish = true;
                            break;
                        }
                    }
                }
                if (finish)
                    break;
            }
        }
    }

    #region PUBLIC_METHODS
    /// <summary>
    /// Changes the color of the given car.
    /// </summary>
    /// <param name="modelTransform">The transform to change the color</param>
    /// <param name="user">The user associated to this change. This is used to keep the information of the last index used for this particular user. Will overwrite the information in StaticData.</param>
    /// <param name="colorIndex">The index to change the color to.</param>
    public void ChangeColor(Transform modelTransform, IInputUser user, int colorIndex)
    {
        MeshFilter low;
        MeshFilter med;
        MeshFilter hi;
        if (LoadMeshFilters(modelTransform, out low, out med, out hi))
        {

            // For example, "car_a (Clone)" becomes "car_a".
            string carName = modelTransform.name.Split('(')[0].Trim();

            //Must search at player car model transform implicitly.
            CarColors carMeshes = CarMeshes.FirstOrDefault(c => c.CarId == carName);
            if (carMeshes == null || carMeshes.CarMeshesHigh == null || carMeshes.CarMeshesHigh.Count == 0)
            {
                Debug.Log("No other meshs for this car: " + modelTransform.name);
                return;
            }

            // colorIndex is not range-checked here. It must lie within the list counts, or the
            // List indexer throws.
            hi.mesh = carMeshes.CarMeshesHigh[colorIndex];
            med.mesh = carMeshes.CarMeshesMed[colorIndex];
            low.mesh = carMeshes.CarMeshesLow[colorIndex];

            // Stores the index per player slot, so later calls to ChangePlayerColor with this user
            // restore the same color.
            StaticData.GameModeData.PlayerCarColorIndex[user.PlayerIndex] = colorIndex;

            // The high mesh's name decides both the summer material set and the kombi light
            // toggle.
            SetupMaterialsIfSummer(modelTransform, carMeshes.CarMeshesHigh[colorIndex].name);

            SetupMeshesIfKombi(modelTransform, carMeshes.CarMeshesHigh[colorIndex].name);
        }
    }

    private void SetupMeshesIfKombi(Transform modelTransform, string hiMeshName)
    {
        // Models whose name contains "kombi" must have a root/sub_root/christmas_lights child.
        // Find returns null otherwise, and reading .gameObject from it throws.
        if (!modelTransform.name.Contains("kombi"))
            return;

        GameObject snowGo = modelTransform.Find("root/sub_root/christmas_lights").gameObject;
        if (hiMeshName.Contains("c6"))
        {
            snowGo.SetActive(true);
        }
        else
        {
            snowGo.SetActive(false);
        }
    }

    private void SetupMaterialsIfSummer(Transform modelTransform, string hiMeshName)
    {
        // Replaces the shared materials on all three detail renderers with one array. The checks
        // run in order and the first match wins, so a name containing both "c2" and "c5" gets the
        // "c2" set.
        if (modelTransform.name.Contains("summer"))
        {
            List<MeshRenderer> meshRenderers = new List<MeshRenderer>();
            meshRenderers.Add(modelTransform.Find("root/sub_root/high").GetComponent<MeshRenderer>());
            meshRenderers.Add(modelTransform.Find("root/sub_root/med").GetComponent<MeshRenderer>());
            meshRenderers.Add(modelTransform.Find("root/sub_root/low").GetComponent<MeshRenderer>());

            if (hiMeshName.Contains("c2"))
            {
                meshRenderers.ForEach(x => { x.sharedMaterials = new[] { cars, cars_transparent_glass, hair_brunette }; });
            }
            else if (hiMeshName.Contains("c3"))
            {
                meshRenderers.ForEach(x => { x.sharedMaterials = new[] { cars, cars_transparent_glass }; });
            }
            else if (hiMeshName.Contains("c4"))
            {
                meshRenderers.ForEach(x => { x.sharedMaterials = new[] { cars, cars_transparent_glass, hair_ponytail, hair_scarf }; });
            }
            else if (hiMeshName.Contains("c5"))
            {
                meshRenderers.ForEach(x => { x.sharedMaterials = new[] { cars, cars_transparent_glass, hair_ponytail, hair_blonde_inverted }; });
            }
            else if (hiMeshName.Contains("c6"))
            {
                meshRenderers.ForEach(x => { x.sharedMaterials = new[] { cars, cars_transparent_glass }; });
            }
            else
            {
                // Any name that matches none of the substrings above gets this set.
                meshRenderers.ForEach(x => { x.sharedMaterials = new[] { cars, cars_transparent_glass, hair_blonde}; });
            }
        }
    }

    public void RefreshColorIndex(Transform modelTransform, IInputUser user)
    {
        MeshFilter low;
        MeshFilter med;
        MeshFilter hi;
        if (LoadMeshFilters(modelTransform, out low, out med, out hi))
        {
            string carName = modelTransform.name.Split('(')[0].Trim();

            CarColors carMeshes = CarMeshes.FirstOrDefault(c => c.CarId == carName);
            if (carMeshes == null)
            {
                Debug.Log("No other meshs for this car: " + modelTransform.name);
                return;
            }

            // The index is found by comparing the currently shown high mesh by reference. A mesh
            // that is not in the list gives -1, which ChangePlayerColor later treats as the first
            // color.
            int index = carMeshes.CarMeshesHigh.IndexOf(hi.sharedMesh);

            StaticData.GameModeData.PlayerCarColorIndex[user.PlayerIndex] = index;
        }
    }

    /// <summary>
    /// Sets the mesh filters to the next color.
    /// </summary>
    /// <param name="modelTransform">The car transform</param>
    /// <param name="user">The user to change it's info. Will overwrite the information in StaticData.</param>
    /// <param name="next">True to set to the next color, false to the previous one.</param>
    public void SetToNextColor(Transform modelTransform, IInputUser user, bool next, bool carSelectionColorPersist = false)
    {
        MeshFilter low;
        MeshFilter med;
        MeshFilter hi;
        if (LoadMeshFilters(modelTransform, out low, out med, out hi))
        {
            string carName = modelTransform.name.Split('(')[0].Trim();

            CarColors carMeshes = CarMeshes.FirstOrDefault(c => c.CarId == carName);
            if (carMeshes == null)
            {
                Debug.Log("No other meshs for this car: " + modelTransform.name);
                return;
            }

            // If the current mesh is not found, the index is -1. Stepping forward then gives 0,
            // and stepping back gives -2, which the wrap below turns into the last color.
            int index = carMeshes.CarMeshesHigh.IndexOf(hi.sharedMesh);

            if (next)
                index += 1;
            else
                index -= 1;

            // Wraps at both ends. With five colors, index 4 stepping forward becomes 0, and index
            // 0 stepping back becomes -1 and then 4.
            if (index >= carMeshes.CarMeshesHigh.Count)
                index = 0;
            else if (index < 0)
                index = carMeshes.CarMeshesHigh.Count - 1;

            var meshName = carMeshes.CarMeshesHigh[index].name;
            // Removes the five-character "_high" suffix to get the skin id, so "car_a_c2_high"
            // becomes "car_a_c2". High mesh names must end with that suffix.
            meshName = meshName.Substring(0, meshName.Length - "_high".Length);
            Debug.Log(meshName);

            // A color counts as locked when it appears among the unlockable skins but not among
            // the profile's unlocked skins.
            if(UnlockableSkinsData.Instance.UnlockableSkins.Find(x => x.SkinId == meshName) != null
                && UserProfilePersistence.Instance.UserProfile.CloudData.UnlockedSkins.Find(x => x.SkinId == meshName) == null)
            {
                // A locked color's meshes are assigned first so the recursive call reads this
                // index through hi.sharedMesh and steps one further. This is how locked colors are
                // skipped in the chosen direction.
                hi.mesh = carMeshes.CarMeshesHigh[index];
                med.mesh = carMeshes.CarMeshesMed[index];
                low.mesh = carMeshes.CarMeshesLow[index];

                SetToNextColor(modelTransform, user, next, carSelectionColorPersist);
            }
            else
            {
                hi.mesh = carMeshes.CarMeshesHigh[index];
                med.mesh = carMeshes.CarMeshesMed[index];
                low.mesh = carMeshes.CarMeshesLow[index];

                if (carSelectionColorPersist)
                {
                    // Persistence is recorded only when the caller asks for it. The StaticData
                    // index below is written in every unlocked case.
                    CarSelectionManager.Instance.AddColorPersistence(user.Id, carName, index);
                }

                StaticData.GameModeData.PlayerCarColorIndex[user.PlayerIndex] = index;

                SetupMaterialsIfSummer(modelTransform, carMeshes.CarMeshesHigh[index].name);

                SetupMeshesIfKombi(modelTransform, carMeshes.CarMeshesHigh[index].name);
            }
        }
        
    }

    public void ChangeCarColor(Transform modelTransform, string skin)
    {
        MeshFilter low;
        MeshFilter med;
        MeshFilter hi;
        if (LoadMeshFilters(modelTransform, out low, out med, out hi))
        {
            string carName = modelTransform.name.Split('(')[0].Trim();

            CarColors carMeshes = CarMeshes.FirstOrDefault(c => c.CarId == carName);
            
            // Meshes are looked up by name, with skin plus the detail suffix. List.Find returns
            // null when no mesh has that name.
            Mesh mesh = carMeshes.CarMeshesHigh.Find(x => x.name == skin + "_high");
            hi.mesh = mesh;
            mesh = carMeshes.CarMeshesMed.Find(x => x.name == skin + "_med");
            med.mesh = mesh;
            mesh = carMeshes.CarMeshesLow.Find(x => x.name == skin + "_low");
            low.mesh = mesh;
            
            // The skin id is passed instead of the high mesh name. Since the two differ only by
            // the "_high" suffix, the substring checks give the same result.
            SetupMaterialsIfSummer(modelTransform, skin);
            SetupMeshesIfKombi(modelTransform, skin);
        }

    }

    /// <summary>
    /// Changes the player's car, carefully loading all data for a correct play.
    /// </summary>
    /// <param name="modelTransform">The transform of the new car</param>
    /// <param name="user">The input user of the player to be associated with, will take the info from StaticData</param>
    /// <param name="colorIndex">The color index to be loaded is user is null</param>
    public void ChangePlayerColor(Transform modelTransform, IInputUser user = null, int colorIndex = 0)
    {
        MeshFilter low;
        MeshFilter med;
        MeshFilter hi;
        if (LoadMeshFilters(modelTransform, out low, out med, out hi))
        {
            string carName = modelTransform.name.Split('(')[0].Trim();

            //Must search at player car model transform implicitly.
            CarColors carMeshes = CarMeshes.FirstOrDefault(c => c.CarId == carName);
            if (carMeshes == null || carMeshes.CarMeshesHigh == null || carMeshes.CarMeshesHigh.Count == 0)
            {
                Debug.Log("No other meshs for this car: " + modelTransform.name);
                return;
            }

            // An out-of-range stored index falls back to the first color.
            int index = user != null ? StaticData.GameModeData.PlayerCarColorIndex[user.PlayerIndex] : colorIndex;

            // The stored per-player index takes precedence, and colorIndex is used only when user
            // is null. A -1 saved by RefreshColorIndex ends up here as 0.
            if (index >= carMeshes.CarMeshesHigh.Count || index < 0)
                index = 0;

            hi.mesh = carMeshes.CarMeshesHigh[index];
            med.mesh = carMeshes.CarMeshesMed[index];
            low.mesh = carMeshes.CarMeshesLow[index];

            SetupMaterialsIfSummer(modelTransform, carMeshes.CarMeshesHigh[index].name);

            SetupMeshesIfKombi(modelTransform, carMeshes.CarMeshesHigh[index].name);
        }
    }
    #endregion

    #region PRIVATE_METHODS
    /// <summary>
    /// Returns true only when all three filters are found. A missing high node makes Find return
    /// null, so GetComponent throws inside the try and the method returns false.
    /// </summary>
    private bool LoadMeshFilters(Transform modelTransform, out MeshFilter low, out MeshFilter med, out MeshFilter hi)
    {
        low = null;
        med = null;
        hi = null;

        try
        {
            hi = modelTransform.Find("root/sub_root/high").GetComponent<MeshFilter>();

            var lowTransform = modelTransform.Find("root/sub_root/low");
            if (lowTransform != null)
            {
                low = lowTransform.GetComponent<MeshFilter>();
            }

            var medTransform = modelTransform.Find("root/sub_root/med");
            if (medTransform != null)
            {
                med = medTransform.GetComponent<MeshFilter>();
            }
            else
            {
                // The medium-detail node may be named either "med" or "medium".
                medTransform = modelTransform.Find("root/sub_root/medium");
                if (medTransform !=null)
                {
                    med = medTransform.GetComponent<MeshFilter>();
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
            return false;
        }

        // Unity's object boolean conversion treats both null and destroyed components as false.
        if (!low || !med || !hi)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Reads the static Instance and not this object, loading it synchronously if needed. carName
    /// must match an entry, because FirstOrDefault gives null otherwise.
    /// </summary>
    public int GetColorCount(string carName)
    {
        if (Instance == null)
        {
            Instance = Resources.Load<CarColorDataList>("CarColorDataList");
        }

        CarColors carMeshes = Instance.CarMeshes.FirstOrDefault(c => c.CarId == carName);

        return carMeshes.CarMeshesHigh.Count;
    }

    public string GetSkinName(string carName, int skinIndex)
    {
        if (Instance == null)
        {
            Instance = Resources.Load<CarColorDataList>("CarColorDataList");
        }

        CarColors carMeshes = Instance.CarMeshes.FirstOrDefault(c => c.CarId == carName);
        // skinIndex must be within the high list. Everything from the last underscore onward is
        // cut, so "car_a_c2_high" gives "car_a_c2".
        string skinName = carMeshes.CarMeshesHigh[skinIndex].name;

        var lastIndex = skinName.LastIndexOf('_');

        skinName = skinName.Substring(0, lastIndex);

        return skinName;
    }
    #endregion
}
