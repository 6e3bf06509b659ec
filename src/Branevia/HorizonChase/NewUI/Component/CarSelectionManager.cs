/*
 * Builds a pool of per-player car selection views in three screen sizes at preload, each filled
 * with one instance of every non-ignored car model, and maps bonus cities to consecutive indices.
 * Each time the UI enters the car selection state, the previous session is cleared, one
 * PlayerInput entry is created per player, and a view sized by the split-screen layout is
 * activated for each player. A coroutine waits until that player's device is known, then enables
 * the view and hands it the entry. Update polls each player's menu actions and turns them, with
 * repeat delays, into the entry's callbacks. Once the ready count equals the player count, the
 * race config is locked, view actions are hidden and the next UI state is shown; per-user, per-car
 * color choices are also kept in memory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.Model.UI;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.Pattern.Singleton;
using Branevia.UI.Base;
using Branevia.Util;
using com.branevia.retroracers.model.item.game.city;
using DG.Tweening;
using InControl;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.Component
{
    /// <summary>
    /// Update runs every frame, but it does nothing until Initialize has filled the input list.
    /// </summary>
    public class CarSelectionManager : MonoBehaviour, IPreLoad
    {
        /// <summary>
        /// Assigned in PreLoad, so it stays null until preload has run.
        /// </summary>
        public static CarSelectionManager Instance;

        public CarModelDataList CarModelDataListAsset;
        public UpgradeManager UpgradeManager;
        public CarData PlayerCarData;

        /// <summary>
        /// Full is instantiated once, Half twice and Quarter four times in PreLoad.
        /// </summary>
        [Header("Templates")] public CarSelectionViewModel Full;
        public GameObject CarTemplateFull;
        public CarSelectionViewModel Half;
        public GameObject CarTemplateHalf;
        public CarSelectionViewModel Quarter;
        public GameObject CarTemplateQuarter;
        [Header("Stats Fill Bar")] public MinMax FillSpeed;
        public MinMax FillAcceleration;
        public MinMax FillHandling;
        public MinMax FillNitro;
        public MinMax FillFuel;
        /// <summary>
        /// Used only while OverrideForTesting is on.
        /// </summary>
        [Header("Number of Players(Testing)")]
        public int NumberOfPlayersForTesting;
        public bool OverrideForTesting;
        [Header("Animation")]
        public float CarChangeAnimationTime;
        public float CarStatFillAnimationTime;
        [Header("Shadow Shader Fix")]
        public Material ShadowFixMaterial;

        [Header("Fill Bar Animation")]
        public float FillAnimationTime;
        public Ease Easing;

        /// <summary>
        /// PreLoad fills these with 1, 2 and 4 views, and EnablePlayerScreens indexes them by
        /// player index.
        /// </summary>
        public List<CarSelectionViewModel> FullList = new List<CarSelectionViewModel>();
        public List<CarSelectionViewModel> HalfList = new List<CarSelectionViewModel>();
        public List<CarSelectionViewModel> QuarterList = new List<CarSelectionViewModel>();

        public List<List<GameObject>> FullCarList = new List<List<GameObject>>();
        public List<List<GameObject>> HalfCarList = new List<List<GameObject>>();
        public List<List<GameObject>> QuarterCarList = new List<List<GameObject>>();

        /// <summary>
        /// Keys count bonus cities only, so cities [A, bonus B, C, bonus D] give 0→B and 1→D.
        /// </summary>
        public Dictionary<int, City> IndexToCityDictionary = new Dictionary<int, City>();

        /// <summary>
        /// Views activated for the current session; CleanUp deactivates them and WaitForEnterInRace
        /// hides their actions.
        /// </summary>
        private readonly List<CarSelectionViewModel> _createdCanvases = new List<CarSelectionViewModel>();

        /// <summary>
        /// Read from StaticData on every access, so it follows the current player count.
        /// </summary>
        private int _numberOfPlayers => StaticData.NumPlayers;

        [Header("Stats Label(Less Than)")]
        public float VeryLow = 0.2f;
        public float Low = 0.4f;
        public float Medium = 0.6f;
        public float High = 0.8f;
        public float VeryHigh = 1f;

        [Header("Control Config")]
        public float AnalogControlDelay = 0.05f;
        public float AnalogControlDelayVertical = 0.45f;
        public float AnalogControlDeadzone = 0.3f;

        private bool _hasReadyBeginCalled;

        /// <summary>
        /// Indexed by player number, so an index outside 0–3 in OnPlayerReadyStatusChanged throws.
        /// </summary>
        private readonly bool[] _playersAreReady = new bool[4];
        private InputButton _inspectUpgradesButton;
        private InputButton _inspectUpgradesButtonRight;

        /// <summary>
        /// Per-player record pairing an input handler with the callbacks fired by UpdateInputs and
        /// the repeat timestamps for each direction.
        /// </summary>
        public class PlayerInput
        {
            public readonly PlayerInputHandler InputHandler;
            public Action OnSubmit;
            public Action OnCancel;

            public Action OnLeft;
            public Action OnRight;
            public Action OnDown;
            public Action OnUp;

            public Action<bool> OnInspectUpgrade;

            public MenuInputActions MenuActions => InputHandler.MenuActions;

            /// <summary>
            /// With a single player, the globally active device is preferred whenever it is not
            /// InputDevice.Null, so whichever controller was used last drives the menu; otherwise
            /// the handler's own device is used.
            /// </summary>
            public InputDevice Device
            {
                get
                {
                    if (StaticData.NumPlayers == 1 && InputManager.ActiveDevice != InputDevice.Null)
                        return InputManager.ActiveDevice;

                    return InputHandler.CurrentDevice;
                }
            }

            public EPlayerColor Color;

            /// <summary>
            /// Unscaled time of the last repeat fired in each direction; CheckRepeatInput resets it
            /// to 0 on release so the next press fires at once.
            /// </summary>
            public float LastLeft;
            public float LastRight;
            public float LastUp;
            public float LastDown;

            public PlayerInput(PlayerInputHandler inputHandler)
            {
                InputHandler = inputHandler;
            }

            /// <summary>
            /// Clears submit, cancel and the four direction callbacks.
            /// </summary>
            public void RemoveAllListeners()
            {
                OnSubmit = null;
                OnCancel = null;

                OnLeft = null;
                OnRight = null;
                OnDown = null;
                OnUp = null;
            }
        }
        private List<CarModel> LiveTrialsAvailableCars;

        private readonly List<PlayerInput> _inputList = new List<PlayerInput>();

        private bool _hasSetPlayerInputs;

        /// <summary>
        /// Handles of the view-enabling waits, kept so CleanUp can stop them.
        /// </summary>
        private List<Coroutine> _inputWaitCoroutines = new List<Coroutine>();

        /// <summary>
        /// Instantiates the view inactive under content, then adds one quarter-size wrapper per
        /// non-ignored car with the car prefab placed in the wrapper's first child. The view is
        /// registered in templateList, initialized with the car instances, and its SelectCar1
        /// children are moved to this player's camera layer.
        /// </summary>
        private void CreateViewAndCars(CarSelectionViewModel template, List<CarSelectionViewModel> templateList, int index,
            Transform content)
        {
            var create = Instantiate(template, content);
            create.gameObject.SetActive(false);

            var carList = CarModelDataListAsset.CarModelsExceptIgnored;
            if (StaticData.SelectedGameMode == EGameMode.LiveTrials)
            {
                LiveTrialsGameModeData data = StaticData.GameModeData as LiveTrialsGameModeData;
                carList = data.GetAvailableCars();
            }
            if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
            {
                carList = ExtraCampaignGameModeData.GetInstance().GetAvailableCars();
            }

            List<GameObject> carModelInstances = new List<GameObject>();
            for (var i = 0; i < CarModelDataListAsset.CarModelsExceptIgnored.Count; i++)
            {
                var model = CarModelDataListAsset.CarModelsExceptIgnored[i];
                var parent = Instantiate(CarTemplateQuarter, create.CarModelContainer.transform);

                var go = Instantiate(model.ModelPrefab, parent.transform.GetChild(0));
                go.name = model.ItemId;
                go.transform.localPosition = Vector3.zero;

                // Every car prefab needs a child named "shadow" with a Renderer, or this line
                // throws.
                var shadow = go.transform.Find("shadow").GetComponent<Renderer>();
                shadow.material = ShadowFixMaterial;

                carModelInstances.Add(go);

                parent.SetActive(true);
            }

            templateList.Add(create);
            create.Initialize(carModelInstances);

            // Only direct children are checked, but a matching child has its whole subtree
            // relayered, so each player's camera sees only its own view.
            for (int i = 0; i < create.transform.childCount; i++)
            {
                var child = create.transform.GetChild(i);
                if (child.gameObject.layer == LayerMask.NameToLayer("SelectCar1"))
                    GameObjectUtils.SetLayerRecursive(child.gameObject, CameraLayers.LayersList[index]);
            }
        }
        /// <summary>
        /// The loop creates 7 views in total (4 quarter, 1 full, 2 half), each holding every car,
        /// before any player count is known.
        /// </summary>
        public void PreLoad()
        {
            Instance = this;

            var content = transform.Find("content");
            for (var i = 0; i < 4; i++)
            {
                CreateViewAndCars(Quarter, QuarterList, i, content);

                if (i == 0)
                {
                    CreateViewAndCars(Full, FullList, i, content);
                }

                if (i < 2)
                {
                    CreateViewAndCars(Half, HalfList, i, content);
                }
            }

			// Rebuilt from scratch so that a repeated PreLoad does not hit a duplicate key in Add.
			IndexToCityDictionary = new Dictionary<int, City>();
            var index = 0;
            for (var i = 0; i < GameItemContainer.Instance.GetCitiesList().Count; i++)
            {
                City city = GameItemContainer.Instance.GetCitiesList()[i];
                if (!city.IsBonus)
                    continue;

                IndexToCityDictionary.Add(index, city);
                index++;
            }

            UIManager.Instance.OnAfterViewStateChange += InstanceOnOnAfterViewStateChange;
        }

        /// <summary>
        /// Entering CAR_SELECTION resets ready flags here and in the endurance rewards view, tears
        /// down the last session and rebuilds it. Player-list changes are only listened to while
        /// this state is active.
        /// </summary>
        private void InstanceOnOnAfterViewStateChange(string fromState, string toState, int layer, object arg4)
        {
            if (toState == "CAR_SELECTION")
            {
                ResetAllPlayerReadyStatus();
                RewardsNewUpgradeEnduranceViewModel.ResetAllPlayerReadyStatus();

                CleanUp();
                Initialize();

                InputHandler.Instance.OnPlayerListChanged += OnPlayerListChanged;

            }
            else if (fromState == "CAR_SELECTION")
            {
                InputHandler.Instance.OnPlayerListChanged -= OnPlayerListChanged;
            }
        }

        /// <summary>
        /// Appends to _inputList, so calls must come in ascending player order for entry i to match
        /// player i; a mismatch is only logged and the entry is still appended.
        /// </summary>
        private void CreatePlayerInput(int playerIndex)
        {
            if (playerIndex != _inputList.Count)
            {
                Debug.LogWarningFormat("[CarSelectionManager] Initializing player input with wrong index! ({0} != {1})", playerIndex, _inputList.Count);
            }

            var inputHandler = InputHandler.Instance.Players[playerIndex];
            var playerInput = new PlayerInput(inputHandler)
            {
                Color = inputHandler.User.Color
            };

            _inputList.Add(playerInput);
        }
        /// <summary>
        /// Any change to the player list rebuilds the inputs and views from scratch.
        /// </summary>
        private void OnPlayerListChanged()
        {
            CleanUp();
            ResetAllPlayerReadyStatus();

            Initialize();
        }

        /// <summary>
        /// Creates an input entry per player, or per test user when the testing override is on; each
        /// view stays disabled until its player's entry has a device.
        /// </summary>
        private void Initialize()
        {
            // The inspect-upgrade buttons are looked up again on every Initialize.
            _inspectUpgradesButton = SingletonResourceScriptableObject<KeyDisplayConfigData>.Instance.GetKeyDisplayData("inspect_upgrades").Button;
            _inspectUpgradesButtonRight = SingletonResourceScriptableObject<KeyDisplayConfigData>.Instance.GetKeyDisplayData("inspect_upgrades_right").Button;

            if (OverrideForTesting)
            {
                // Test inputs are set up only once for the lifetime of this manager.
                if (!_hasSetPlayerInputs)
                {
                    Debug.Log("[Car Selection] Initializing Inputs for <b>" + NumberOfPlayersForTesting + "</b> Players");
                    InputHandler.Instance.InitializeForTesting(NumberOfPlayersForTesting);
                    _hasSetPlayerInputs = true;
                }
                // Capped by the real handler count, so a larger test count cannot index past
                // Players.
                for (int i = 0; i < NumberOfPlayersForTesting && i < InputHandler.Instance.Players.Count; i++)
                {
                    CreatePlayerInput(i);
                }
            }
            else
            {
                for (int i = 0; i < _numberOfPlayers && i < InputHandler.Instance.Players.Count; i++)
                {
                    CreatePlayerInput(i);
                }
            }

            // Views are chosen from _numberOfPlayers even under the testing override, not from
            // NumberOfPlayersForTesting.
            EnablePlayerScreens();
        }

        /// <summary>
        /// Creates the user and car entries on demand, then overwrites the stored index.
        /// </summary>
        public void AddColorPersistence(IUserId userId, string carId, int colorIndex)
        {
            if (!UserColorsPersistence.ContainsKey(userId))
            {
                UserColorsPersistence.Add(userId, new Dictionary<string, int>());
            }
            if (!UserColorsPersistence[userId].ContainsKey(carId))
            {
                UserColorsPersistence[userId].Add(carId, 0);
            }
            UserColorsPersistence[userId][carId] = colorIndex;
        }
        /// <summary>
        /// Returns 0 when the user or the car has no stored choice.
        /// </summary>
        public int GetColorPersistence(IUserId userId, string carId)
        {
            Dictionary<string, int> userDictionary;
            int colorIndex;

            if (UserColorsPersistence.TryGetValue(userId, out userDictionary))
            {
                if (userDictionary.TryGetValue(carId, out colorIndex))
                {
                    return colorIndex;
                }
            }
            return 0;
        }
        private Dictionary<IUserId, Dictionary<string, int>> UserColorsPersistence = new Dictionary<IUserId, Dictionary<string, int>>();
        /// <summary>
        /// Must run before Initialize, because both _inputList and _createdCanvases are appended
        /// to, and stale entries would shift player indices.
        /// </summary>
        private void CleanUp()
        {
            foreach (var playerInput in _inputList)
            {
                playerInput.RemoveAllListeners();
            }
            _inputList.Clear();

            foreach (var createdCanvase in _createdCanvases)
            {
                createdCanvase.gameObject.SetActive(false);
            }
            _createdCanvases.Clear();

            foreach (var inputWaitCoroutine in _inputWaitCoroutines)
            {
                // Null handles are skipped before stopping.
                if (inputWaitCoroutine == null)
                    continue;
                StopCoroutine(inputWaitCoroutine);
            }
            _inputWaitCoroutines.Clear();
        }

        private void Update()
        {
            UpdateInputs();
        }

        /// <summary>
        /// Counts as pressed when value×direction passes the deadzone or any given button is held.
        /// With stick X at -0.5 and direction -1, 0.5 &gt; 0.3 is pressed; with a 0.05 delay and
        /// lastTime 10.00, it fires at 10.06 but not at 10.03.
        /// </summary>
        private bool CheckRepeatInput(float value, float direction, float repeatTime, ref float lastTime, OneAxisInputControl button1 = null, OneAxisInputControl button2 = null, OneAxisInputControl button3 = null)
        {
            var isPressed = value * direction > AnalogControlDeadzone;
            if (button1 != null)
            {
                isPressed = isPressed || button1.IsPressed;
            }
            if (button2 != null)
            {
                isPressed = isPressed || button2.IsPressed;
            }
            if (button3 != null)
            {
                isPressed = isPressed || button3.IsPressed;
            }

            if (isPressed && Time.unscaledTime - lastTime > repeatTime)
            {
                lastTime = Time.unscaledTime;
                return true;
            }
            if (!isPressed)
            {
                lastTime = 0f;
            }
            return false;
        }

        private void UpdateInputs()
        {
            // Input is handled only while the top active UI layer is 0.
            if (UIStateManager.GetTopActiveLayer() != 0)
                return;

            for (int i = 0; i < _inputList.Count; i++)
            {
                // This returns rather than continues, so if player i's controller is not ready, no
                // later player gets input this frame.
                if (!IsControllerReady(i))
                    return;

                PlayerInput inputs = _inputList[i];
                // A missing or detached device skips only this player.
                if (inputs.Device == null || !inputs.Device.IsAttached) continue;
                if (inputs.MenuActions.SubmitWasPressed)
                {
                    inputs.OnSubmit.SafeCall();
                }
                if (inputs.MenuActions.CancelWasPressed)
                {
                    inputs.OnCancel.SafeCall();
                }
                if (CheckRepeatInput(inputs.MenuActions.AnalogMovement.Y, 1, AnalogControlDelayVertical, ref _inputList[i].LastUp, inputs.MenuActions.DigitalUp))
                {
                    inputs.OnUp.SafeCall();
                }
                if (CheckRepeatInput(inputs.MenuActions.AnalogMovement.Y, -1, AnalogControlDelayVertical, ref _inputList[i].LastDown, inputs.MenuActions.DigitalDown))
                {
                    inputs.OnDown.SafeCall();
                }
                // Bumpers count both as held buttons for repeating and through WasPressed, so a
                // fresh bumper press fires even inside a held stick's repeat delay.
                if (CheckRepeatInput(inputs.MenuActions.AnalogMovement.X, -1, AnalogControlDelay, ref _inputList[i].LastLeft, inputs.MenuActions.DigitalLeft, inputs.Device.LeftBumper) || inputs.Device.LeftBumper.WasPressed)
                {
                    inputs.OnLeft.SafeCall();
                }
                if (CheckRepeatInput(inputs.MenuActions.AnalogMovement.X, 1, AnalogControlDelay, ref _inputList[i].LastRight, inputs.MenuActions.DigitalRight, inputs.Device.RightBumper) || inputs.Device.RightBumper.WasPressed)
                {
                    inputs.OnRight.SafeCall();
                }

				// The left inspect key passes false and the right one passes true.
				if (inputs.InputHandler.WasPressed(_inspectUpgradesButton))
				{
					inputs.OnInspectUpgrade.SafeCall<bool>(false);
				}

				if (inputs.InputHandler.WasPressed(_inspectUpgradesButtonRight))
				{
					inputs.OnInspectUpgrade.SafeCall<bool>(true);
				}
			}
        }

        /// <summary>
        /// Ready means the index is within Players, the handler is non-null and its current device
        /// is non-null.
        /// </summary>
        private static bool IsControllerReady(int playerNumber)
        {
            if (InputHandler.Instance.Players.Count - 1 < playerNumber)
                return false;

            if (InputHandler.Instance.Players[playerNumber] == null)
                return false;

            if (InputHandler.Instance.Players[playerNumber].CurrentDevice == null)
                return false;

            return true;
        }

        /// <summary>
        /// For a single player Full is the default, but a Half or Quarter size from the calculator
        /// replaces it. With more players and any other size, canvas stays null and no view is
        /// shown for that player.
        /// </summary>
        private void EnablePlayerScreens()
        {
            for (int i = 0; i < _numberOfPlayers; i++)
            {
                CarSelectionViewModel canvas = null;

                if (_numberOfPlayers == 1)
                    canvas = FullList[i];

                EPlayerScreenRectSize playerScreenRectSize = MultiplayerRectCalculator.GetPlayerScreenRectSize(i, _numberOfPlayers);
                switch (playerScreenRectSize)
                {
                    case EPlayerScreenRectSize.Half:
                        canvas = HalfList[i];
                        break;
                    case EPlayerScreenRectSize.Quarter:
                        canvas = QuarterList[i];
                        break;
                }

                if (canvas != null)
                {
                    canvas.gameObject.SetActive(true);
                    // The coroutine is started on EventProxy, and its handle is kept for CleanUp.
                    _inputWaitCoroutines.Add(EventProxy.StartCoroutine(WaitForInputDeviceAndEnableView(canvas, i)));
                    _createdCanvases.Add(canvas);

                    // Fits the view's UI rect, its camera viewport and its masks to this player's
                    // slot in the split screen.
                    MultiplayerRectCalculator.SetPlayerUiRect(canvas.transform as RectTransform, i, _numberOfPlayers);

                    Camera childCamera = canvas.GetComponentInChildren<Camera>();
                    MultiplayerRectCalculator.SetPlayerCameraRect(childCamera, i, _numberOfPlayers);

                    var canvasGroups = canvas.GetComponentsInChildren<UICopyAnchorsToMask>();
                    foreach (var canvasGroup in canvasGroups)
                    {
                        canvasGroup.UpdateMask();
                    }
                }
            }
        }

        /// <summary>
        /// WaitUntil re-checks every frame until an entry exists at playerIndex and its Device is
        /// non-null, then makes the view visible and interactive and passes it the entry.
        /// </summary>
        private IEnumerator WaitForInputDeviceAndEnableView(CarSelectionViewModel carSelection, int playerIndex)
		{
            yield return new WaitUntil(() => _inputList.Count - 1 >= playerIndex && _inputList[playerIndex].Device != null);

			carSelection.CanvasGroup.alpha = 1.0f;
			carSelection.CanvasGroup.interactable = true;
			carSelection.CanvasGroup.blocksRaycasts = true;
			carSelection.EnableView(playerIndex, _inputList[playerIndex]);
		}

		/// <summary>
		/// Marked serializable so the range fields can be set in the inspector.
		/// </summary>
		[Serializable]
        public struct MinMax
        {
            public float Min;
            public float Max;
        }

        /// <summary>
        /// Also clears _hasReadyBeginCalled so that a new session can start a race again.
        /// </summary>
        private void ResetAllPlayerReadyStatus()
        {
            for (int i = 0; i < _playersAreReady.Length; i++)
            {
                _playersAreReady[i] = false;
            }

            _hasReadyBeginCalled = false;
        }

        /// <summary>
        /// Counts ready flags over all four slots. With 2 players, once both are ready the count is
        /// 2 and the race wait starts. _hasReadyBeginCalled is set before the coroutine's first
        /// yield, so later calls in the same session do not start it twice.
        /// </summary>
        public void OnPlayerReadyStatusChanged(int playerNumber, bool isReady)
        {
            _playersAreReady[playerNumber] = isReady;

            var readyCount = _playersAreReady.Sum(ready => ready ? 1 : 0);

            if (readyCount == _numberOfPlayers && !_hasReadyBeginCalled)
            {
				StartCoroutine(WaitForEnterInRace());
            }
        }

        /// <summary>
        /// Locks the race config and hides all view actions, then after 0.8 s of scaled time moves
        /// to the next UI state.
        /// </summary>
        private IEnumerator WaitForEnterInRace()
        {
            StaticData.HasLockedRaceConfig = true;
			foreach (var canvase in _createdCanvases)
			{
				canvase.HideAllActions();
			}
			_hasReadyBeginCalled = true;

            yield return new WaitForSeconds(0.8f);

            UIStateManager.ShowNext();
        }
    }
}
