using System;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Input.Platform;
using Branevia.HorizonChase.Input.Platform.Pc;
using Branevia.UI.Base;
using InControl;
using UnityEngine;

/// <summary>
/// Owns the input platform and one PlayerInputHandler per player; a player's place in Players is
/// its PlayerId. Lives on a hidden object that survives scene loads and updates the platform and
/// the players every frame.
/// </summary>
public class InputHandler : MonoBehaviour
{
    public static InputHandler Instance { get; private set; }
    public static bool IsInputBlocked { get; private set; }

    public IInputPlatform Platform { get; private set; }
    public List<PlayerInputHandler> Players { get; } = new List<PlayerInputHandler>();
    public IInputUser CurrentSaveDataUser { get; private set; }
    public bool IsNetworkRestrictedScreen;

    public Action OnPlayerListChanged;
    public Action OnFocusedDeviceTypeChanged;
    public Action<IInputUser> OnUserDataUpdated;
    /// <summary>
    /// Raised with the PlayerId of a player who pressed pause.
    /// </summary>
    public Action<int> OnPause;

    private readonly List<IInputUser> _storedUsers = new List<IInputUser>();
    private readonly Dictionary<IInputUser, Texture2D> _shownPictures = new Dictionary<IInputUser, Texture2D>();
    private MenuInputActions _menuActionsOverride;
    private MenuInputActions _anyDeviceMenuActions;
    private int _focusedPlayerIndex;
    private EControllerType _focusedDeviceType;
    private bool _preventNewUsers;

    /// <summary>
    /// Safe to call more than once; only the first call creates the handler and its platform.
    /// </summary>
    public static void CreateInstance()
    {
        if (Instance != null)
            return;

        var go = new GameObject("~InputHandler");
        DontDestroyOnLoad(go);
        Instance = go.AddComponent<InputHandler>();
        // Instance is set first, because the platform and its users reach back through it.
        Instance.Platform = new PcInputPlatform();
        Instance.Platform.OnUserConnected += Instance.HandleUserConnected;
        Instance.Platform.OnUserDisconnected += Instance.RemovePlayer;
        // Which device each player reads depends on the screens shown (popups, options, car selection, the race).
        UIManager.Instance.OnAfterViewStateChange += Instance.HandleViewStateChange;
    }

    public static void ToggleInput(bool enabled)
    {
        IsInputBlocked = !enabled;
    }

    /// <summary>
    /// Seconds until a timed block ends: 0 when input is free, and float.MaxValue for a block with
    /// no countdown, which lasts until someone lifts it.
    /// </summary>
    public static float TimeUntilInputUnblock
    {
        get
        {
            if (!IsInputBlocked)
                return 0f;
            var blocker = DisableInputStateBased.Instance;
            return blocker != null && blocker.CurrentDelay > 0f ? blocker.CurrentDelay : float.MaxValue;
        }
    }

    public InputDevice ActiveDevice { get { return InputManager.ActiveDevice; } }

    public int PlayersUsingKeyboard { get { return Players.Count(player => player.CurrentDevice is KeyboardDevice); } }

    /// <summary>
    /// Falls back to the first player when the focused index is past the list; null without players.
    /// </summary>
    public PlayerInputHandler FocusedPlayer
    {
        get { return _focusedPlayerIndex < Players.Count ? Players[_focusedPlayerIndex] : Players.FirstOrDefault(); }
    }

    /// <summary>
    /// Actions set through SetMenuActions win; otherwise the focused player's, and while that player
    /// has no device yet, actions that any pad or either keyboard half can drive.
    /// </summary>
    public MenuInputActions FocusedMenuInputActions
    {
        get
        {
            if (_menuActionsOverride != null)
                return _menuActionsOverride;

            var player = FocusedPlayer;
            if (player != null && player.IsAssigned)
                return player.MenuActions;

            if (_anyDeviceMenuActions == null)
            {
                _anyDeviceMenuActions = new MenuInputActions();
                _anyDeviceMenuActions.SetDefaultActions(true, true, Platform.ShouldInvertConfirmAndCancelButtons);
            }
            return _anyDeviceMenuActions;
        }
    }

    /// <summary>
    /// A user whose device lost its connection; the game pauses for that player.
    /// </summary>
    public IInputUser WaitingForReconnectionUser
    {
        get
        {
            var player = Players.FirstOrDefault(p => p.CurrentDevice != null && !p.CurrentDevice.IsAttached);
            return player != null ? player.User : null;
        }
    }

    public bool WaitingForReconnection { get { return WaitingForReconnectionUser != null; } }

    public float GetSteeringAxis(int playerId)
    {
        var player = GetPlayer(playerId);
        return player != null ? player.GetSteeringAxis() : 0f;
    }

    public float GetAcceleration(int playerId)
    {
        var player = GetPlayer(playerId);
        return player != null ? player.GetAcceleration() : 0f;
    }

    public float GetBraking(int playerId)
    {
        var player = GetPlayer(playerId);
        return player != null ? player.GetBraking() : 0f;
    }

    private PlayerInputHandler GetPlayer(int playerId)
    {
        return playerId >= 0 && playerId < Players.Count ? Players[playerId] : null;
    }

    /// <summary>
    /// Menus take keys from either keyboard half only while some player's screen allows it.
    /// </summary>
    public void UpdateDevices()
    {
        MenuInputActions.AcceptKeyboardInput = false;
        foreach (var player in Players)
            player.UpdateDevices();
    }

    /// <summary>
    /// Makes the user's profile the one the game reads and saves; null clears it.
    /// </summary>
    public void SetSaveDataUser(IInputUser user)
    {
        CurrentSaveDataUser = user;
        var pcPlatform = Platform as PcInputPlatform;
        if (pcPlatform != null)
            pcPlatform.SetSaveDataUser(user);
        UserProfilePersistence.Instance.Load(user);
    }

    /// <summary>
    /// The user of the first player who pressed something this frame; a press on no player's
    /// device goes to the focused player. Null when nothing was pressed.
    /// </summary>
    public IInputUser GetUserFromAnyKeyDown()
    {
        foreach (var player in Players)
        {
            var keyboard = player.CurrentDevice as KeyboardDevice;
            if (keyboard != null ? keyboard.AnyKeyWasPressed : player.AnyButtonWasPressed())
                return player.User;
        }

        if (UnityEngine.Input.anyKeyDown || (ActiveDevice != null && ActiveDevice.AnyButtonWasPressed))
            return FocusedPlayer != null ? FocusedPlayer.User : null;
        return null;
    }

    public bool IsUserInPlayerList(IInputUser user)
    {
        return Players.Any(player => player.User == user);
    }

    public void RemoveUser(IInputUser user)
    {
        var pcPlatform = Platform as PcInputPlatform;
        if (pcPlatform != null)
            pcPlatform.LogOutUser(user as PcInputUser);
        RemovePlayer(user);
    }

    /// <summary>
    /// Takes the player out of the list but keeps it for RestoreStoredUsers.
    /// </summary>
    public void StoreRemoveUser(IInputUser user)
    {
        if (!_storedUsers.Contains(user))
            _storedUsers.Add(user);
        RemovePlayer(user);
    }

    /// <summary>
    /// Puts stored players back at their former places, with the devices they had.
    /// </summary>
    public void RestoreStoredUsers()
    {
        foreach (var user in _storedUsers.OrderBy(u => u.PlayerIndex))
        {
            if (!IsUserInPlayerList(user))
                Players.Insert(Mathf.Min(user.PlayerIndex, Players.Count), user.PlayerInputHandler ?? CreatePlayer(user));
        }
        _storedUsers.Clear();
        PlayersChanged();
    }

    /// <summary>
    /// While set, users that log in on the platform do not join the players.
    /// </summary>
    public void PreventNewUsers(bool prevent)
    {
        _preventNewUsers = prevent;
    }

    public void SetFocusedPlayer(int playerId)
    {
        _focusedPlayerIndex = Mathf.Max(0, playerId);
        _menuActionsOverride = null;
        CheckFocusedDeviceType();
    }

    public void SetFocusedPlayer(PlayerInputHandler player)
    {
        SetFocusedPlayer(Players.IndexOf(player));
    }

    /// <summary>
    /// Menus read these actions until SetFocusedPlayer or ResetMenuActions.
    /// </summary>
    public void SetMenuActions(MenuInputActions menuActions)
    {
        _menuActionsOverride = menuActions;
    }

    public void ResetMenuActions()
    {
        _menuActionsOverride = null;
    }

    /// <summary>
    /// Replaces the players with numPlayers local test users holding the default test mappings.
    /// </summary>
    public void InitializeForTesting(int numPlayers)
    {
        Players.Clear();
        for (int i = 0; i < numPlayers; i++)
        {
            var player = CreatePlayer(PcInputUser.CreateForTesting("PLAYER " + (i + 1), i));
            Players.Add(player);
            player.SetDefaultMappingForTesting(numPlayers);
        }
        PlayersChanged();
    }

    private void Update()
    {
        Platform.Update();

        for (int i = 0; i < Players.Count; i++)
        {
            var player = Players[i];
            player.GameplayUpdate();

            // Pictures arrive late (e.g. a downloaded avatar), so a change is announced once.
            Texture2D picture = player.User.Picture, shown;
            if (_shownPictures.TryGetValue(player.User, out shown) && shown == picture)
                continue;
            _shownPictures[player.User] = picture;
            OnUserDataUpdated.SafeCall(player.User);
        }

        CheckFocusedDeviceType();

        // The UI's navigation (the EventSystem's input module) reads the focused menu actions, keys included.
        var module = UIUtils.InControlInputModule;
        if (module != null)
        {
            var menu = FocusedMenuInputActions;
            module.MoveAction = menu.Movement;
            module.SubmitAction = menu.Submit;
            module.CancelAction = menu.Cancel;
        }
    }

    private void HandleViewStateChange(string fromState, string toState, int layer, object context)
    {
        // The modes menu lies outside every mode: a series left by any way (its podium, a quit race) gives the players back
        // there as its back key does (EnduranceRacesViewModel), else the player count screen's join would be refused.
        if (toState == "MODE_SELECTION" && _preventNewUsers)
        {
            RestoreStoredUsers();
            PreventNewUsers(false);
        }
        UpdateDevices();
    }

    private void OnDestroy()
    {
        UIManager.Instance.OnAfterViewStateChange -= HandleViewStateChange;
    }

    private PlayerInputHandler CreatePlayer(IInputUser user)
    {
        var player = new PlayerInputHandler(user);
        // A pause key pressed on a screen shown over the race (options, a popup) is that screen's back key: the race keeps its pause.
        player.OnPause = p => { if (Branevia.HorizonChase.NewUI.UIStateManager.GetTopActiveLayer() <= Branevia.HorizonChase.NewUI.UILayers.Base) OnPause.SafeCall(p.PlayerId); };
        // A nitro press fires the player's car in a race; the car refuses it before the start or with no nitro left.
        player.OnNitro = p => { if (p.PlayerCar != null) p.PlayerCar.DoNitro(); };
        return player;
    }

    private void HandleUserConnected(IInputUser user)
    {
        if (_preventNewUsers || IsUserInPlayerList(user))
            return;
        Players.Add(CreatePlayer(user));
        PlayersChanged();
    }

    private void RemovePlayer(IInputUser user)
    {
        int index = Players.FindIndex(player => player.User == user);
        if (index < 0)
            return;
        Players.RemoveAt(index);
        PlayersChanged();
    }

    private void PlayersChanged()
    {
        for (int i = 0; i < Players.Count; i++)
            Players[i].User.PlayerIndex = i;
        // The local player count follows the list, and with it which device each player's actions read.
        StaticData.NumPlayers = Mathf.Max(1, Players.Count);
        UpdateDevices();
        OnPlayerListChanged.SafeCall();
        CheckFocusedDeviceType();
    }

    private void CheckFocusedDeviceType()
    {
        var player = FocusedPlayer;
        var type = player != null ? player.CurrentControllerType : EControllerType.None;
        if (type == _focusedDeviceType)
            return;
        _focusedDeviceType = type;
        OnFocusedDeviceTypeChanged.SafeCall();
    }
}
