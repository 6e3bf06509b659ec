/*
 * Serializable profile of one local PC player. It keeps the name, avatar, tutorial flags, rumble
 * choice and bindings that are encoded as a string and a sensitivity. Bindings are decoded lazily
 * into a PlayerCarInputActions on first access, and SaveBindings encodes them back and asks the
 * platform's user collection to save. The current device lives here until a PlayerInputHandler is
 * attached; after that the handler owns it.
 */
using System;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Model.Game;
using InControl;
using UnityEngine;

namespace Branevia.HorizonChase.Input.Platform.Pc
{
    [Serializable]
    public class PcInputUser : IInputUser
    {
        /// <summary>
        /// Unity serializes only the fields marked SerializeField; the picture, the decoded
        /// mappings and the device are rebuilt at runtime.
        /// </summary>
        [SerializeField] private bool _isSteamUser;
        [SerializeField] private PcUserId _id = new PcUserId();
        [SerializeField] private string _name = "PLAYER";

        [SerializeField] private int _avatarId = 1;
        /// <summary>
        /// Empty means no saved bindings, and InputMapping then builds the full default layout.
        /// </summary>
        [SerializeField] private string _encodedMappings = string.Empty;
        /// <summary>
        /// Saved steering-wheel sensitivity, copied into the mappings when they are first built.
        /// </summary>
        [SerializeField] private float _encodedSensitivity;
        [SerializeField] private bool _seenTutorialAccelerator;
        [SerializeField] private bool _seenTutorialBrake;
        [SerializeField] private bool _seenTutorialNitro;
        [SerializeField] private bool _rumbleEnabled;
        /// <summary>
        /// Avatar texture cache; cleared when AvatarId changes so that Picture reloads it.
        /// </summary>
        private Texture2D _picture;

        private PlayerCarInputActions _inputMappings;
        private InputDevice _currentDevice;

        public PcInputUser(bool isSteam = false)
        {
            _isSteamUser = isSteam;
        }

        /// <summary>
        /// The index is formatted to two digits, so 3 loads "SteamProfiles/03" and 12 loads
        /// "SteamProfiles/12".
        /// </summary>
        public static Texture2D LoadAvatar(int index)
        {
            return Resources.Load<Texture2D>(string.Format("SteamProfiles/{0:00}", index));
        }

        #region PROPERTIES

        /// <summary>
        /// An auto-property with no SerializeField, so Unity does not store it; only SetDetails
        /// sets it.
        /// </summary>
        public ulong SteamId { get; private set; }

        /// <summary>
        /// Cast with "as": if the active platform is not a PcInputPlatform this is null, and
        /// _collection would then throw.
        /// </summary>
        private PcInputPlatform _platform
        {
            get { return InputHandler.Instance.Platform as PcInputPlatform; }
        }

        private PcUserCollection _collection
        {
            get { return _platform.UserCollection; }
        }

        public int AvatarId
        {
            get { return _avatarId; }
            set
            {
                _avatarId = value;
                _picture = null;
            }
        }

        #endregion

        public void SetDetails(string name, Texture2D picture, ulong steamId)
        {
            _name = name;
            _picture = picture;
            SteamId = steamId;
        }

        public void SetAccelerationTutorialAsSeen(bool value)
        {
            _seenTutorialAccelerator = value;
        }

        public bool HasSeenAccelerationTutorial()
        {
            return _seenTutorialAccelerator;
        }

        public void SetBrakeTutorialAsSeen(bool value)
        {
            _seenTutorialBrake = value;
        }

        public void SetRumbleEnabled(bool value)
        {
            _rumbleEnabled = value;
        }

        public bool HasSeenBrakeTutorial()
        {
            return _seenTutorialBrake;
        }

        public void SetNitroTutorialAsSeen(bool value)
        {
            _seenTutorialNitro = value;
        }

        public bool HasSeenNitroTutorial()
        {
            return _seenTutorialNitro;
        }

        public bool IsRumbleEnabled()
        {
            return _rumbleEnabled;
        }



        #region IUSER INTERFACE

        public IUserId Id { get { return _id; } }

        public string Name {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Both network flags are fixed to true for PC users.
        /// </summary>
        public bool IsLoggedInToNetwork { get { return true; } }
        public bool CanUseNetworkFeatures { get { return true; } }

        public bool IsSteamUser { get { return _isSteamUser; } }

        public int PlayerIndex { get; set; }
        public PlayerInputHandler PlayerInputHandler { get; set; }
        public EPlayerColor Color { get; set; }

        /// <summary>
        /// Only non-Steam users load an avatar from resources; a Steam user returns whatever
        /// SetDetails supplied, which may be null.
        /// </summary>
        public Texture2D Picture
        {
            get
            {
                if (_picture == null && !_isSteamUser)
                {
                    _picture = LoadAvatar(_avatarId);
                }
                return _picture;
            }
        }

        /// <summary>
        /// Built once and then cached. Saved bindings are loaded and only the fixed Pause bindings
        /// are added back, while a user with nothing saved gets the full left-keyboard,
        /// right-keyboard and controller defaults. In both cases the stored sensitivity replaces
        /// the constructor's config default.
        /// </summary>
        public PlayerCarInputActions InputMapping
        {
            get
            {
                if (_inputMappings == null)
                {
                    _inputMappings = new PlayerCarInputActions();
                    if (!string.IsNullOrEmpty(_encodedMappings))
                    {
                        _inputMappings.Load(_encodedMappings);
                        _inputMappings.AddUnbindableControllerActions();
                        _inputMappings.AddUnbindableLeftKeyboardActions();
                        _inputMappings.AddUnbindableRightKeyboardActions();
                    }
                    else
                    {
                        _inputMappings.AddLeftKeyboardActions();
                        _inputMappings.AddRightKeyboardActions();
                        _inputMappings.AddControllerActions(false);
                    }

                    _inputMappings.SteeringWheelSensitivity = _encodedSensitivity;
                }
                return _inputMappings;
            }
        }

        /// <summary>
        /// Always null, so the steering-wheel branches in PlayerInputHandler are skipped for PC
        /// users.
        /// </summary>
        public ISteeringWheelDevice SteeringWheel { get { return null; } }

        /// <summary>
        /// Once a handler is attached it owns the device. The setter calls AssignFromDevice only
        /// when the device changes; AssignFromDevice writes back to this setter, but the devices
        /// are then equal, so the chain stops there.
        /// </summary>
        public InputDevice CurrentDevice
        {
            get { return PlayerInputHandler != null ? PlayerInputHandler.CurrentDevice : _currentDevice; }
            set
            {
                if (PlayerInputHandler == null)
                    _currentDevice = value;
                else if (PlayerInputHandler.CurrentDevice != value)
                    PlayerInputHandler.AssignFromDevice(value);
            }
        }

        #endregion

        public static PcInputUser CreateForTesting(string name, int index)
        {
            var user = new PcInputUser(false) { _name = name, PlayerIndex = index };
            return user;
        }

        /// <summary>
        /// Does nothing if InputMapping was never read, because there is nothing decoded to encode.
        /// </summary>
        public void SaveBindings()
        {
            if (_inputMappings != null)
            {
                _encodedMappings = _inputMappings.Save();
                _encodedSensitivity = _inputMappings.SteeringWheelSensitivity;
                _collection.Save();
            }
        }

        #region PC INPUT USER INTERFACE

        public bool ControllerIsConnected { get; set; }

        public PcUserId PcUserId
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// The big motor is scaled by 0.45 and the small one by 0.55, so SetVibration(1, 1) calls
        /// Vibrate(0.45, 0.55); nothing happens without a current device.
        /// </summary>
        public void SetVibration(float smallMotor, float bigMotor)
        {
            if (CurrentDevice != null)
            {
                CurrentDevice.Vibrate(0.45f * bigMotor, 0.55f * smallMotor);
            }
        }

        public void SetAsSteamUser()
        {
            _isSteamUser = true;
        }

        #endregion
    }
}
