/*
 * Abstracts a platform's users and services. It raises events when users connect or disconnect and
 * when online or network availability changes, and it exposes the default and logged-in users. It
 * saves and loads named byte buffers per user, with each outcome delivered through the
 * OnSaveFinished or OnLoadFinished callback. It also covers store pages, cloud saves and purchase
 * checks.
 */
using Branevia.HorizonChase.Input.Model;
using System;
using System.Collections.Generic;

namespace Branevia.HorizonChase.Input.Platform
{
    public interface IInputPlatform
    {
        event Action<IInputUser> OnUserConnected;
        event Action<IInputUser> OnUserDisconnected;
        event Action OnOnlineStatusChanged;
        event Action OnNetworkAvailabilityStatusChanged;

        IInputUser DefaultUser { get; }

        IList<IInputUser> LoggedInUsers { get; }
        bool ShouldInvertConfirmAndCancelButtons { get; }
        bool IsOnline { get; }
        bool CanUseNetworkFeatures { get; }
        bool IsSystemOverlayActive { get; }
        bool IsSystemOverrideBGM { get; }

        void LoginDefaultUser();
        void Update();
        
        bool IsSavingOrLoadingData { get; }
        
        void SaveData(IInputUser user, string filename, byte[] data, OnSaveFinished onSaveFinished);
        void LoadData(IInputUser user, string filename, OnLoadFinished onLoadFinished);
        
        void Shutdown();

        void ShowFullGameOnStore ();
        string GetMainPlayerUniqueId();
        string GetMainPlayerName();

        void DownloadAndApplyCloudSave();

        bool HasPurchasedProductSync(ExtraContentManager.Product product);
    }

    /// <summary>
    /// Hands the load result over together with the bytes that were read.
    /// </summary>
    public delegate void OnLoadFinished(ELoadDataResult result, byte[] data);
    public delegate void OnRestoreFinished(ELoadDataResult result);
    public delegate void OnSaveFinished(ESaveDataResult result);

    /// <summary>
    /// Load and save results share one coding: 100 is success, 101 and 102 are specific failures,
    /// and 99999 is an unknown error.
    /// </summary>
    public enum ELoadDataResult
	{
        None = 0,
        Success = 100,
        Corrupted = 101,
        NoData = 102,
        /// <summary>
        /// The 200 block describes corrupted data on which a restore was tried, with 200 meaning
        /// the restore worked and 201 meaning it failed.
        /// </summary>
        CorruptedRestoreSuccessful = 200,
        CorruptedRestoreFailed = 201,
        UnknownError = 99999
	}
    
    public enum ESaveDataResult
    {
        None = 0,
        Success = 100,
        NoFreeSpace = 101,
        NoDataToSave = 102,
        UnknownError = 99999
    }
}
