/*
 * Implements IInputPlatform and IInputUser with fixed answers: the platform reports being online
 * with network features, owned products and no overlay, and hands out one lazily created user.
 * Logging in raises the connect event for that user, followed by the two status events, and
 * Shutdown raises the disconnect event for it. Save, load, store and cloud calls only log a
 * message. The user keeps its current device either locally or through an attached
 * PlayerInputHandler, and builds its input mappings on first access.
 */
using System;
using System.Collections.Generic;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Model.Game;
using JetBrains.Annotations;
using UnityEngine;

namespace Branevia.HorizonChase.Input.Platform.Dummy
{
    public partial class DummyInputPlatform : IInputPlatform
    {
        public event Action<IInputUser> OnUserConnected;
        public event Action<IInputUser> OnUserDisconnected;
        public event Action OnOnlineStatusChanged;
        public event Action OnNetworkAvailabilityStatusChanged;

        public IList<IInputUser> LoggedInUsers { get; private set; }

        public bool ShouldInvertConfirmAndCancelButtons { get { return false; } }
        public bool IsOnline { get { return true; } }
        public bool CanUseNetworkFeatures { get { return true; } }
        public bool IsSystemOverlayActive { get { return false; } }
        public bool IsSystemOverrideBGM { get { return false; } }

        public DummyInputUser DummyUser { get; private set; }
        /// <summary>
        /// Created on first access and reused afterwards; the user's constructor reads
        /// InputHandler.Instance.ActiveDevice, so that instance must exist when this first runs.
        /// </summary>
        public IInputUser DefaultUser { get { return DummyUser ?? (DummyUser = new DummyInputUser()); } }

        public void LoginDefaultUser()
        {
            OnUserConnected.SafeCall(DefaultUser);
            OnOnlineStatusChanged.SafeCall();
            OnNetworkAvailabilityStatusChanged.SafeCall();
        }

        public bool IsSavingOrLoadingData { get { return false; } }
        /// <summary>
        /// Only logs; onSaveFinished is never invoked, so a caller waiting on it gets no result.
        /// LoadData behaves the same way with onLoadFinished.
        /// </summary>
        public void SaveData(IInputUser user, string filename, byte[] data, OnSaveFinished onSaveFinished)
        {
            Debug.Log("DummyInputPlatform::SaveData Not Implemented");
        }

        public void LoadData(IInputUser user, string filename, OnLoadFinished onLoadFinished)
        {
            Debug.Log("DummyInputPlatform::LoadData Not Implemented");
        }

        public void Shutdown()
        {
            // Goes through DefaultUser, so if no user was created yet, one is created here just to
            // be reported as disconnected.
            OnUserDisconnected.SafeCall(DefaultUser);
        }

        public void ShowFullGameOnStore()
        {
            Debug.Log("DummyInputPlatform::ShowFullGameOnStore Not Implemented");
        }

        public void DownloadAndApplyCloudSave()
        {
            Debug.Log("DummyInputPlatform::DownloadAndApplyCloudSave Not Implemented");
        }

        public string GetMainPlayerUniqueId()
        {
            return "DummyID";
        }

        public string GetMainPlayerName()
        {
            return "DummyName";
        }

        public bool HasPurchasedProductSync(ExtraContentManager.Product product)
        {
            return true;
        }

        public void Update()
        {

        }
    }

    public class DummyUserId : IUserId
    {
        public string AsString {  get { return "0"; } }
    }
    
    public class DummyInputUser : IInputUser
    {
        private PlayerCarInputActions _inputMappings;

        private InControl.InputDevice _currentDevice;

        [SerializeField] private string _encodedMappings = string.Empty;

        public DummyInputUser()
        {
            Id = new DummyUserId();
            _currentDevice = InputHandler.Instance.ActiveDevice;
        }

        public IUserId Id { get; private set; }
        public int PlayerIndex { get; set; }
        public string Name { get { return "Player"; } }
        public Texture2D Picture { get { return null; } }
        public EPlayerColor Color { get { return EPlayerColor.Blue;} }
        public bool IsLoggedInToNetwork { get { return true; } }
        public bool CanUseNetworkFeatures {  get { return true; } }
        public PlayerInputHandler PlayerInputHandler { get; set; }
        
        public ISteeringWheelDevice SteeringWheel { get { return null; } }
        
        public void SaveBindings()
        {
            Debug.Log("NotImplementedException");
        }

        public void SetVibration(float smallMotor, float bigMotor)
        {

        }

        /// <summary>
        /// With a PlayerInputHandler attached, reads and writes go through it, and AssignFromDevice
        /// runs only when the device actually changes. Without one, the value is kept in
        /// _currentDevice, which the constructor seeds with the active device.
        /// </summary>
        public InControl.InputDevice CurrentDevice
        {
            get { return PlayerInputHandler != null ? PlayerInputHandler.CurrentDevice : _currentDevice; }
            set
            {
                if (PlayerInputHandler == null)
                {
                    _currentDevice = value;
                }
                else if (PlayerInputHandler.CurrentDevice != value)
                {
                    PlayerInputHandler.AssignFromDevice(value);
                }
            }
        }

        public PlayerCarInputActions InputMapping
        {
            get
            {
                // Built once and cached, so later calls return the same instance. Non-empty
                // _encodedMappings are loaded as saved bindings; otherwise left and right keyboard
                // sets plus controller actions are added, with false passed to
                // AddControllerActions.
                if (_inputMappings == null)
                {
                    _inputMappings = new PlayerCarInputActions();
                    if (!string.IsNullOrEmpty(_encodedMappings))
                    {
                        Debug.Log("Saved");
                        _inputMappings.Load(_encodedMappings);
                    }
                    else
                    {
                        Debug.Log("Adding input mappings");
                        _inputMappings.AddLeftKeyboardActions();
                        _inputMappings.AddRightKeyboardActions();
                        _inputMappings.AddControllerActions(false);
                    }
                }

                return _inputMappings;
            }
        }
    }
}
