/*
 * Tracks ownership of two downloadable content packs and opens the platform store for them. Start
 * fills the content dictionary and asks the platform, synchronously, whether each product was
 * bought. For every owned product it runs the unlock action, which adds the matching car to the
 * player profile if it is missing. HasPurchasedContent reads the cached flags, and ShowDLCStore
 * routes to a store method chosen by platform defines.
 */
using Branevia.HorizonChase.Input;
using Steamworks;
using System;
using System.Collections.Generic;
using UnityEngine;


public class ExtraContentManager : SingletonBehaviour<ExtraContentManager>
{
    public enum ContentId
    {
        Ext01SummerVibes,
        Ext02RookieSeries
    }

    /// <summary>
    /// One content pack: a store id per platform, the Available flag set by RefreshPurchasesSync,
    /// and the action run while it is owned.
    /// </summary>
    public class Product
    {
        public string InternalIdentifier;
        public uint SteamId; 
        public string Ps4Label; 
        public int NintendoDLCId; 
        public string XboxId;

        public bool Available = false;
        public Action OnUnlockContent;
    }

    /// <summary>
    /// Filled in Start. HasPurchasedContent indexes it directly, so outside the editor a lookup
    /// before Start throws KeyNotFoundException.
    /// </summary>
    private Dictionary<ContentId, Product> ContentDictionary = new Dictionary<ContentId, Product>();
    private Product Ext01SummerVibes = new Product()
    {
        InternalIdentifier = "Summer Vibes",
        SteamId = 1137940, // 1137940
        Ps4Label = "0000000000077701", // "0000000000077701"
        NintendoDLCId = 701, // NA|1005222338
        XboxId = "D49E68C3-78E0-4295-8C22-49495CB38C46", // DGD-00156
        OnUnlockContent = () => {
            // Adds the car only when the profile lacks it, so repeated refreshes never add a
            // second copy.
            var summerCar = UserProfilePersistence.Instance.GetPlayerCar("summer");
            if (summerCar == null)
            { 
                var newPlayerCar = new PlayerCarModel(CarModelDataList.Instance.GetCarModelById("summer"));
                UserProfilePersistence.Instance.AddPlayerCarModelToUserProfile(newPlayerCar);
                UserProfilePersistence.Instance.CommitProfile();
            }
        }
    };

    private Product Ext02RookieSeries = new Product()
    {
        InternalIdentifier = "Rookie Series",
        SteamId = 1174880,
        Ps4Label = "0000000000077702",
        NintendoDLCId = 702,
        XboxId = "D8440778-2466-46B6-9C37-0D5D9E9A7F7D", // DGD-00159
        OnUnlockContent = () => {
            var rookieCar = UserProfilePersistence.Instance.GetPlayerCar("rookie");
            if (rookieCar == null)
            { 
                var newPlayerCar = new PlayerCarModel(CarModelDataList.Instance.GetCarModelById("rookie"));
                UserProfilePersistence.Instance.AddPlayerCarModelToUserProfile(newPlayerCar);
                UserProfilePersistence.Instance.CommitProfile();
            }
        }
    };

    private void Start()
    {
        ContentDictionary.Clear();

        ContentDictionary.Add(ContentId.Ext01SummerVibes, Ext01SummerVibes);
        ContentDictionary.Add(ContentId.Ext02RookieSeries, Ext02RookieSeries);

        // Runs once here; if the profile is not ready yet, a later call is needed or every product
        // stays unavailable.
        RefreshPurchasesSync();
    }

    public void RefreshPurchasesSync()
    {
        if (!UserProfilePersistence.Instance.UserProfileReady)
        {
            Log("Profile not ready, ignoring call to RefreshPurchasesSync");
            return;
        }

        foreach (var pair in ContentDictionary)
        {
            // The platform answer overwrites the previous flag on every refresh.
            pair.Value.Available = InputHandler.Instance.Platform.HasPurchasedProductSync(pair.Value);

            if (pair.Key == ContentId.Ext01SummerVibes ||
                pair.Key == ContentId.Ext02RookieSeries)
            {
                // With the PS4 deluxe edition define, both products count as bought whatever the
                // platform reported.
                if (ConditionalHelper.IsDefined(Define.PS4_SEA_DELUXE_EDITION))
                { 
                    pair.Value.Available = true;
                }
            }

            if (pair.Value.Available)
            {
                // Runs on every refresh where the product is owned, not only the first time.
                pair.Value.OnUnlockContent.SafeCall();
            }

            Log(pair.Value.InternalIdentifier + " purchased? " + pair.Value.Available);
        }
    }

    public bool HasPurchasedContent(ContentId contentId)
    {
        // Editor builds report every product as purchased without consulting the flags.
        if (ConditionalHelper.IsDefined(Define.UNITY_EDITOR))
        {
            return true;
        }

        return ContentDictionary[contentId].Available;
    }

    public void ShowDLCStore(Product product)
    {
        // The checks are independent, so each platform symbol that is defined opens its own store.
        if (ConditionalHelper.IsDefined(Define.UNITY_PS4))
        {
            ShowPs4Store(product);
        }
        if (ConditionalHelper.IsDefined(Define.UNITY_SWITCH))
        {
            ShowNintendoStore(product);
        }
        if (ConditionalHelper.IsDefined(Define.UNITY_XBOXONE))
        {
            ShowXboxStore(product);
        }
        if (ConditionalHelper.IsDefined(Define.UNITY_STANDALONE))
        {
            ShowSteamStore(product);
        }
    }

    public void ShowSummerVibesDLCStore()
    {
        ShowDLCStore(Ext01SummerVibes);
    }

    public void ShowRookieSeriesDLCStore()
    {
        ShowDLCStore(Ext02RookieSeries);
    }

    private void ShowSteamStore(Product product)
    {
        // Opens the Steam overlay on the store page for the product's app id.
        var appId = new AppId_t(product.SteamId);
        SteamFriends.ActivateGameOverlayToStore(appId, EOverlayToStoreFlag.k_EOverlayToStoreFlag_None);
    }

    private void ShowXboxStore(Product product)
    {
    }

    private void ShowNintendoStore(Product product)
    {
    }

    private void ShowPs4Store(Product product)
    {
    }

    private void Log(string log)
    {
        Debug.Log("[ExtraContentManager] " + log);
    }
}
