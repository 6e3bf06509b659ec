/*
 * Runs one player's panel on the car selection screen. It pairs car objects with car models,
 * slides a container so the chosen car sits centred, and feeds stats, unlock texts and an upgrade
 * grid to property bindings. Initialize pairs the cars and builds the upgrade cells once. OnEnable
 * resets the fills and may filter the cars, then EnableView binds a player's input, lays out the
 * cars and sets up the upgrades for the game mode. Directional input moves either the car carousel
 * or, while the grid is open, the upgrade highlight. The chosen car goes into the shared mode data
 * and into a static per-user dictionary that EnableView reads back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Branevia.Sound;
using Branevia.Util;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.Model.User;
using Branevia.HorizonChase.NewUI.Component;
using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.game.upgrade;
using Branevia.HorizonChase.Input.Model;
using DG.Tweening;
using System.Linq;
using Branevia.DataStructures;
using Branevia.Messaging;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using com.branevia.retroracers.model.item.game;
using com.branevia.retroracers.model.item.player.upgrade;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	/// <summary>
	/// One instance drives one player's panel, so every index, flag and input subscription below is
	/// per player.
	/// </summary>
	[RequireComponent(typeof(Animator))]
	public class CarSelectionViewModel : Branevia.UI.MVVM.ViewModel
	{
		/// <summary>
		/// UpdateBindings picks these colours per game mode, and ShowEnduranceUpgradeFill later
		/// overrides UpgradeBarColor with the endurance selection colour.
		/// </summary>
		public PropertyBinding<Color> UpgradeBarColor = new PropertyBinding<Color>();
		public PropertyBinding<Color> UpgradeInspectColor = new PropertyBinding<Color>();
		public PropertyBinding<Color> UpgradeEnduranceColor = new PropertyBinding<Color>();

		/// <summary>
		/// The shown code checks only Half: up and down move the upgrade grid highlight only when
		/// Template is Half and the grid is open.
		/// </summary>
		public enum TemplateType
		{
			Full,
			Half,
			Quarter
		}

		public TemplateType Template;
		public CarSelectionManager Manager;
		/// <summary>
		/// Calls GetComponent on every read instead of caching, so it yields null when no
		/// CanvasGroup is attached.
		/// </summary>
		public CanvasGroup CanvasGroup { get { return GetComponent<CanvasGroup>(); } }
		public PropertyBinding<string> Name = new PropertyBinding<string>();

		public PropertyBinding<string> Info = new PropertyBinding<string>();
		public PropertyBinding<string> Amount = new PropertyBinding<string>();
		/// <summary>
		/// EnableView sets this per mode. It is false for Endurance, and in ExtraCampaign it is
		/// true only for the rookie campaign.
		/// </summary>
		public PropertyBinding<bool> ShowAMount = new PropertyBinding<bool>();
		public PropertyBinding<bool> IsNew = new PropertyBinding<bool>();

		/// <summary>
		/// Each holds a CarSelectionFillData: Fill is the base stat, FillSum is base plus installed
		/// upgrades, FillUpgrade previews an inspected upgrade, FillEndurance previews an endurance
		/// pick, and Stat is the text. OnEnable replaces the data objects with fresh ones.
		/// </summary>
		public PropertyBinding<CarSelectionFillData> FillFuelBinding = new PropertyBinding<CarSelectionFillData>();
		public PropertyBinding<CarSelectionFillData> FillSpeedBinding = new PropertyBinding<CarSelectionFillData>();
		public PropertyBinding<CarSelectionFillData> FillAccelerationBinding = new PropertyBinding<CarSelectionFillData>();
		public PropertyBinding<CarSelectionFillData> FillHandlingBinding = new PropertyBinding<CarSelectionFillData>();
		public PropertyBinding<CarSelectionFillData> FillNitroBinding = new PropertyBinding<CarSelectionFillData>();

		/// <summary>
		/// EnableView replaces these with fresh Signal instances before any handler dispatches
		/// them. They are dispatched on car changes and colour changes.
		/// </summary>
		public PropertyBinding<Signal> LeftArrowTrigger = new PropertyBinding<Signal>();
		public PropertyBinding<Signal> RightArrowTrigger = new PropertyBinding<Signal>();
		public PropertyBinding<Signal> UpArrowTrigger = new PropertyBinding<Signal>();
		public PropertyBinding<Signal> DownArrowTrigger = new PropertyBinding<Signal>();



		/// <summary>
		/// Built in OnEnable in the order fuel, speed, acceleration, handling, nitro. ForEachFill
		/// and ForceUpdateFillBindings loop over it, so they can only run after OnEnable.
		/// </summary>
		private PropertyBinding<CarSelectionFillData>[] _fillBindings;

		public PropertyBinding<bool> LeftArrowToggle = new PropertyBinding<bool>();
		public PropertyBinding<bool> RightArrowToggle = new PropertyBinding<bool>();
		public PropertyBinding<bool> AvailableToggle = new PropertyBinding<bool>();

		public PropertyBinding<bool> UpArrowToggle = new PropertyBinding<bool>();

		public PropertyBinding<bool> DownArrowToggle = new PropertyBinding<bool>();


		public PropertyBinding<EPlayerColor> PlayerColorSet = new PropertyBinding<EPlayerColor>();

		public PropertyBinding<bool> InspectUpgrade = new PropertyBinding<bool>();
		public PropertyBinding<bool> EnduranceSelect = new PropertyBinding<bool>();
		public PropertyBinding<bool> EnduranceObjectParent = new PropertyBinding<bool>();
		public PropertyBinding<bool> InspectUpgradeUnavailable = new PropertyBinding<bool>();
		public PropertyBinding<string> UpgradeIdleTextBinding = new PropertyBinding<string>();
		public PropertyBinding<string> UpgradeInspectTextBinding = new PropertyBinding<string>();
		public PropertyBinding<string> UpgradeTitleBinding = new PropertyBinding<string>();
		public PropertyBinding<string> UpgradeDescBinding = new PropertyBinding<string>();

		public PropertyBinding<bool> SpecialUpgrade = new PropertyBinding<bool>();
		/// <summary>
		/// SetDiskColor clears all five flags and then sets exactly one of them.
		/// </summary>
		public PropertyBinding<bool> ColorNeutral = new PropertyBinding<bool>();
		public PropertyBinding<bool> ColorBlue = new PropertyBinding<bool>();
		public PropertyBinding<bool> ColorRed = new PropertyBinding<bool>();
		public PropertyBinding<bool> ColorGreen = new PropertyBinding<bool>();
		public PropertyBinding<bool> ColorPurple = new PropertyBinding<bool>();
		/// <summary>
		/// Unlike most bindings here it has no initializer, yet EnableView writes its Value; the
		/// same holds for ReadyBinding, ShowName, the icon bindings and RookieHud below.
		/// </summary>
		public PropertyBinding<string> PlayerName;


		[Header("Input Legend Control")]
		public ScreenMappedActionsRoot ActionsRoot;
		public ScreenMappedLegendViewModel ActionsLegendViewModel;

		/// <summary>
		/// UpdateBindings uses the Regular colours for campaign-style modes without an upgrade
		/// override and the Special colours for tournament or override modes. It uses the Endurance
		/// inspect colour in Endurance; the Endurance selection colour is used by
		/// ShowEnduranceUpgradeFill.
		/// </summary>
		[Header("Upgrade Colors Control")]
		public Color RegularUpgradeBarColor;
		public Color SpecialUpgradeBarColor;
		public Color RegularInspectUpgradeColor;
		public Color EnduranceSelectionUpgradeColor;
		public Color EnduranceInspectUpgradeColor;

		public PropertyBinding<bool> ReadyBinding;
		public PropertyBinding<bool> HasInputBinding;

		public PropertyBinding<bool> ShowName;
		public PropertyBinding<bool> TokenIcon;
		public PropertyBinding<bool> GoldTrophyIcon;
		public PropertyBinding<bool> ProTrophyIcon;

		/// <summary>
		/// Ordered list of the cars that can be selected right now, and CarIndex indexes into it.
		/// Filtering and reordering change this order, and _carModelDict maps each object to its
		/// model.
		/// </summary>
		private List<GameObject> _carGameObjectList = new List<GameObject>();
		private Dictionary<GameObject, CarModel> _carModelDict = new Dictionary<GameObject, CarModel>();

		public PropertyBinding<string> UpgradeInstalledText;

		[Header("Data Containers")] public CarModelDataList CarModelDataListAsset;

		[Header("Scene/UI Stuff")] public GameObject CarSelectionCamera;
		public Light DirectionaLight;
		public GameObject CarModelContainer;
		public Transform CarTemplate;
		/// <summary>
		/// Index into _carGameObjectList of the shown car. IncrementCarSelection wraps it at both
		/// ends.
		/// </summary>
		public int CarIndex;

		[Header("Upgrades")] public List<CarSelectionUpgradeViewModel> UpgradeViewModelList;
		public CarSelectionUpgradeViewModel UpgradeTemplate;
		public Transform UpgradeContainer;
		/// <summary>
		/// Index into UpgradeViewModelList of the highlighted cell. Up and down treat the grid as
		/// rows of six cells, so indices 0 to 5 are the first row.
		/// </summary>
		public int UpgradeIndex;
		/// <summary>
		/// Count of installed upgrades whose cells are enabled. It decides whether the inspect hint
		/// shows and whether ToggleUpgrades opens the grid; in Tournament, ToggleUpgrades
		/// overwrites it with 1, 2 or 3 by difficulty.
		/// </summary>
		public int AvailableUpgradesCount;
		public UIFollowSelectedObject UpgradeDescriptionArrow;
		/// <summary>
		/// Item ids of every tournament-mode upgrade, rebuilt by SetupAllUpgrades. EnableView uses
		/// only its count, to cap how many cups it checks.
		/// </summary>
		private List<string> _specialUpgrades = new List<string>();
		private int _lastUpgradeIndex;

		public Animator UpgradesAnimator;

		[Header("Upgrades/Mouse Control")] public Button InspectUpgradeMouseButton;

		[Header("LockAnimators & Params")]
		public float PercentageToPlayIntro;
		public Animator VictoryLockAnimator;
		public PropertyBinding<Signal> VictoryGoingLeft = new PropertyBinding<Signal>();
		public PropertyBinding<Signal> VictoryGoingRight = new PropertyBinding<Signal>();
		public PropertyBinding<Signal> VictoryLeavingLeft = new PropertyBinding<Signal>();
		public PropertyBinding<Signal> VictoryLeavingRight = new PropertyBinding<Signal>();

		/// <summary>
		/// Trigger names on VictoryLockAnimator. They are reset before the next going or leaving
		/// signal, so a trigger left over from an earlier change does not fire with the new one.
		/// </summary>
		private const string GoingLeftParam = "goingLeft";
		private const string GoingRightParam = "goingRight";

		private const string LeavingRight = "leavingRight";
		private const string LeavingLeft = "leavingLeft";
		public PropertyBinding<string> VictoryConditionBinding = new PropertyBinding<string>();

		/// <summary>
		/// Zero-based index into InputHandler players and PlayerCars. _targetPlayer holds this
		/// value plus one.
		/// </summary>
		private int _playerNumber;
		private CarSelectionManager.PlayerInput _playerInput;
		public PropertyBinding<bool> RookieHud;

		public CarSelectionViewModel()
		{
			
		}

		/// <summary>
		/// True only when the mode data is endurance data whose HasStarted is set. In that state
		/// the car cannot be changed, submit and cancel are ignored, and the button setters do
		/// nothing.
		/// </summary>
		bool IsEnduranceUpgradeSelection()
		{

			var chaseMode = Data.StaticData.GameModeData as EnduranceGameModeData;
			if (chaseMode == null || !chaseMode.HasStarted)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Reapplies the cached button flags through the setters. The inspect setter then picks the
		/// left-side or right-side keyboard command to match the device now in use.
		/// </summary>
		private void RefreshButtons()
		{
			ShowBackButton = _showBackButtonValue;
			ShowInspectButton = _showInspectButtonValue;
			ShowSelectButton = _showSelectButtonValue;
		}
		
		/// <summary>
		/// Write-only. In the endurance selection state it returns before toggling the command, so
		/// the cached flag is left unchanged too.
		/// </summary>
		private bool ShowBackButton
		{
			set
			{
				if (IsEnduranceUpgradeSelection())
				{
					return;
				}
				ScreenMappedActionsManager.ToggleCommand(_targetPlayer, "back", value);
				
				_showBackButtonValue = value;
			}
		}

		/// <summary>
		/// Also returns early before EnableView has stored _playerInput. A right-side keyboard uses
		/// its own inspect command and the other one is switched off, so only one inspect hint is
		/// on at a time.
		/// </summary>
		private bool ShowInspectButton
		{
			get { return _showInspectButtonValue; }
			set
			{
				if (IsEnduranceUpgradeSelection())
				{
					return;
				}
				
				// The keyboard side read below comes from _playerInput, so nothing can be toggled
				// without it.
				if (_playerInput == null)
					return;
				
				_showInspectButtonValue = value;

				
				KeyboardDevice kd = _playerInput.Device as KeyboardDevice;
				if (kd != null && kd.Side == EKeyboardSide.Right)
				{
					ScreenMappedActionsManager.ToggleCommand(_targetPlayer,"inspect_upgrades_right", value);
					ScreenMappedActionsManager.ToggleCommand(_targetPlayer, "inspect_upgrades", false);
				}
				else
				{
					ScreenMappedActionsManager.ToggleCommand(_targetPlayer, "inspect_upgrades", value);
					ScreenMappedActionsManager.ToggleCommand(_targetPlayer,"inspect_upgrades_right", false);
				}
			}
		}

		private bool ShowSelectButton
		{
			set
			{
				if (IsEnduranceUpgradeSelection())
				{
					return;
				}
				ScreenMappedActionsManager.ToggleCommand(_targetPlayer, "select", value);
				
				_showSelectButtonValue = value;
			}
		}


		private int _shownUpgradesCount;
		/// <summary>
		/// The player name shows until the first directional, submit or cancel input calls
		/// HidePlayerName.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			ShowName.Value = true;
		}

		ETargetPlayer _targetPlayer;

		private GameObject _lastSelectedCarGameObject;

		/// <summary>
		/// Asks the current mode data for this player's installed upgrade ids and checks
		/// membership. The list is rebuilt on every call, so callers that loop over cells fetch it
		/// once per cell.
		/// </summary>
		private bool HasUpgrade(string upgradeId)
		{
			IInputUser user = InputHandler.Instance.Players[_playerNumber].User;
			var allPlayerUpgradeList = Data.StaticData.GameModeData.GetPlayerCarUpgrades(user);
			var upgrades = allPlayerUpgradeList.ToList();
			return upgrades.Contains(upgradeId);
		}

		/// <summary>
		/// Last values accepted by the button setters. RefreshButtons reapplies them when the
		/// focused device type changes.
		/// </summary>
		bool _showBackButtonValue;
		
		bool _showInspectButtonValue;
		
		bool _showSelectButtonValue;

		
		/// <summary>
		/// Pairs carList[i] with CarModelsExceptIgnored[i] by position, so both lists must be in
		/// the same order and carList must have at least as many entries as the model list. Extra
		/// carList entries are ignored, and a second call adds duplicate dictionary keys, which
		/// throws. _originalCarList keeps this first order for the reordering helpers.
		/// </summary>
		public void Initialize(List<GameObject> carList)
		{
			
			
			// The loop is bounded by the model list, not by carList.
			for (int i = 0; i < CarModelDataListAsset.CarModelsExceptIgnored.Count; i++)
			{
				_carGameObjectList.Add(carList[i]);
				_carModelDict.Add(carList[i], CarModelDataListAsset.CarModelsExceptIgnored[i]);
			}

			// A separate copy: later removals and inserts on _carGameObjectList do not touch it.
			_originalCarList = new List<GameObject>(_carGameObjectList);

			HasInputBinding.Value = true;
			SetupAllUpgrades();

			if (UpgradeDescriptionArrow != null)
			{
				UpgradeDescriptionArrow.ManualControl = true;
			}

			UpgradeInstalledText.Value = String.Format(TextLocalization.Localize("one_upgrade_installed"), "");

		}

		/// <summary>
		/// Clears all flags first, so that on an unknown colour the exception leaves every flag
		/// false. With one player the disk is neutral whatever colour is passed.
		/// </summary>
		private void SetDiskColor(EPlayerColor color)
		{
			ColorNeutral.Value = false;
			ColorBlue.Value = false;
			ColorRed.Value = false;
			ColorGreen.Value = false;
			ColorPurple.Value = false;
			
			if (StaticData.NumPlayers == 1)
			{
				ColorNeutral.Value = true;
				return;
			}

			switch (color)
			{
				case EPlayerColor.Blue:
					ColorBlue.Value = true;
					break;
				case EPlayerColor.Red:
					ColorRed.Value = true;
					break;
				case EPlayerColor.Green:
					ColorGreen.Value = true;
					break;
				case EPlayerColor.Pink:
					ColorPurple.Value = true;
					break;
				default:
					throw new ArgumentOutOfRangeException("color", color, null);
			}
		}


		/// <summary>
		/// Records the tournament upgrade ids, then empties the cell list and fills it with new
		/// cells. Cells created by an earlier call are dropped from the list but their objects are
		/// not destroyed here.
		/// </summary>
		private void SetupAllUpgrades()
		{
			List<Upgrade> allUpgradeList = GameItemContainer.Instance.GetItemsOfType<Upgrade>();
			_specialUpgrades.Clear();
			for (int i = 0; i < allUpgradeList.Count; i++)
			{
				if (allUpgradeList[i].Mode == Upgrade.UpgradeMode.Tournament)
				{
					_specialUpgrades.Add(allUpgradeList[i].ItemId);
				}
			}

			UpgradeViewModelList.Clear();
			CreateUpgradeViewModels(allUpgradeList);
		}

		/// <summary>
		/// Builds one cell per entry of the container's upgrades list, in that list's order.
		/// EnableView and the grid navigation assume the cell index matches the index in this list.
		/// </summary>
		public void CreateUpgradeViewModels(List<Upgrade> upgradeList)
		{
			var upgradeMaz = GameItemContainer.Instance.GetUpgradesList();
			for (int i = 0; i < upgradeMaz.Count; i++)
			{
				Upgrade upgrade = upgradeMaz[i];
				// Copies of UpgradeTemplate are parented to UpgradeContainer and activated. The
				// template itself stays as it is.
				CarSelectionUpgradeViewModel viewModel = Instantiate(UpgradeTemplate, UpgradeContainer);
				viewModel.gameObject.SetActive(true);
				viewModel.InstantiateSignals();


				viewModel.UpgradeItem = upgrade;
				viewModel.gameObject.name = upgrade.ItemId;
				viewModel.Disabled.Value = false;

				viewModel.UpgradeIcon.Value = upgrade.SmallSprite;

				UpgradeViewModelList.Add(viewModel);
			}
		}

		/// <summary>
		/// Each enable starts with fresh fill data, so bars from an earlier player or car do not
		/// carry over. The fill array is built before anything reads it. RestoreCarSelection runs
		/// before the mode filter, so filtering always starts from the full car list.
		/// </summary>
		void OnEnable()
		{
			FillFuelBinding.Value = new CarSelectionFillData();
			FillSpeedBinding.Value = new CarSelectionFillData();
			FillAccelerationBinding.Value = new CarSelectionFillData();
			FillHandlingBinding.Value = new CarSelectionFillData();
			FillNitroBinding.Value = new CarSelectionFillData();
			ReadyBinding.Value = false;
			
			EnduranceObjectParent.Value = false;
			
			InputHandler.Instance.OnFocusedDeviceTypeChanged += OnFocusedDeviceTypeChanged;
			
			// Order matters only for iteration, because every fill is handled the same way.
			_fillBindings = new PropertyBinding<CarSelectionFillData>[]
			{
				FillFuelBinding,
				FillSpeedBinding,
				FillAccelerationBinding,
				FillHandlingBinding,
				FillNitroBinding
			};
			
			RestoreCarSelection();
			
			// Live trials and extra campaigns show only their own car list, and these modes
			// restart selection at the first car in EnableView.
			if (StaticData.SelectedGameMode == EGameMode.LiveTrials || StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
			{
				ShowOnlyLiveTrialCars();
			}

			SetRookieHud();
		}

		void OnFocusedDeviceTypeChanged()
		{
			ActionsLegendViewModel.RefreshActions(true);
			RefreshButtons();
		}

		/// <summary>
		/// Narrows the carousel to the mode's cars. It backs up the list and the dictionary first
		/// so RestoreCarSelection can undo the narrowing. Hidden cars have their slot object
		/// deactivated, an ExtraCampaign list is re-sorted to the campaign's order, and owned cars
		/// are then moved to the front.
		/// </summary>
		private void ShowOnlyLiveTrialCars()
		{
			//Only show the LiveTrial cars.
			_lastSelectedCarGameObject = null;
			List<CarModel> availableCars = new List<CarModel>();

			if (StaticData.SelectedGameMode == EGameMode.LiveTrials)
			{
				LiveTrialsGameModeData lt = Data.StaticData.GameModeData as LiveTrialsGameModeData;
				availableCars = lt.GetAvailableCars();
			}

			if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
			{
				availableCars = ExtraCampaignGameModeData.GetInstance().GetAvailableCars();
			}
			
			_mustBeRestored = true;
			// Copies are taken because the removals below change the live list and dictionary.
			_bkpCarGameObjectList = new List<GameObject>(_carGameObjectList);
			_bkpCarModelDict = new Dictionary<GameObject, CarModel>(_carModelDict);
			
			// Walks backwards so that removing an entry does not shift the entries still to be
			// checked.
			for (int i = _carGameObjectList.Count - 1; i >= 0; i--)
			{
				GameObject car = _carGameObjectList[i];

				if (!availableCars.Contains(_carModelDict[car]))
				{
					_carGameObjectList.Remove(car);
					_carModelDict.Remove(car);
					// The slot two levels above the car object is what gets hidden. The layout and
					// MoveEdgeCar work on those slots.
					car.transform.parent.parent.gameObject.SetActive(false);
				}
			}

			if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
			{
				// The nested loops emit cars in availableCars order. Example: availableCars [B, A]
				// and list [A, B] give [B, A]. A car in availableCars that is not in the list is
				// skipped.
				List<GameObject> carGameObjectListSorted = new List<GameObject>();
				Dictionary<GameObject, CarModel> carModelDictSorted = new Dictionary<GameObject, CarModel>();

				for (int i = 0; i < availableCars.Count; i++)
				{
					for (int j = 0; j < _carGameObjectList.Count; j++)
					{
						CarModel carModel = _carModelDict[_carGameObjectList[j]];
						if (carModel.ItemId == availableCars[i].ItemId)
						{
							carGameObjectListSorted.Add(_carGameObjectList[j]);
							carModelDictSorted.Add(_carGameObjectList[j], carModel);
						}	
					}	
				}

				_carGameObjectList = carGameObjectListSorted;
				_carModelDict = carModelDictSorted;
			}
			
			
			ReOrderCarsInView();
		}

		private bool _mustBeRestored;
		private List<GameObject> _bkpCarGameObjectList;
		private Dictionary<GameObject, CarModel> _bkpCarModelDict;

		/// <summary>
		/// Swaps the backup references back in and reactivates every slot. Clearing the flag makes
		/// a second call do nothing until ShowOnlyLiveTrialCars runs again.
		/// </summary>
		private void RestoreCarSelection()
		{
			if (_mustBeRestored)
			{
				_carGameObjectList = _bkpCarGameObjectList;
				_carModelDict = _bkpCarModelDict;

				for (int i = _carGameObjectList.Count - 1; i >= 0; i--)
				{
					GameObject car = _carGameObjectList[i];

					car.transform.parent.parent.gameObject.SetActive(true);
				}

				_mustBeRestored = false;

			}
			
			
		}

		/// <summary>
		/// Walks the player's owned cars from last to first and moves each to index 0, so the owned
		/// cars end up at the front in the profile's order. Example: owned [A, B] and list [X, A,
		/// Y, B] become [B, X, A, Y] and then [A, B, X, Y]. A car is matched by object name against
		/// BaseGameItemId.
		/// </summary>
		void ReOrderCarsInView()
		{
			var allPlayerCarsList = UserProfilePersistence.Instance.GetAllPlayerCars();
			for (int i = allPlayerCarsList.Count - 1; i >= 0; i--)
			{
				string baseId = allPlayerCarsList[i].BaseGameItemId;
				for (int j = 0; j < _originalCarList.Count; j++)
				{
					if (_originalCarList[j].name == baseId)
					{
						// Remove returns false for a car that was filtered out, so such a car is
						// not reinserted.
						if (_carGameObjectList.Remove(_originalCarList[j]))
						{
							_carGameObjectList.Insert(0, _originalCarList[j]);
						}
						break;
					}
				}	
			}

			// In the rookie campaign the car named "rookie" is moved ahead of the owned cars.
			if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
			{
				if (ExtraCampaignGameModeData.GetLoadedCampaign() == ExtraCampaign.RookieModeCampaign)
				{
					SetRookieCarAsFirst();
				}
			}
		}

		private void SetRookieCarAsFirst()
		{
			for (int j = 0; j < _originalCarList.Count; j++)
			{
				if (_originalCarList[j].name == "rookie")
				{
					if (_carGameObjectList.Remove(_originalCarList[j]))
					{
						_carGameObjectList.Insert(0, _originalCarList[j]);
					}
					break;
				}
			}
		}

		private List<GameObject> _originalCarList = new List<GameObject>();
		
		/// <summary>
		/// Binds this panel to one player and lays out the cars and upgrades for the current mode.
		/// The order matters: CarIndex must be settled before layout and SetPlayerCar, _playerInput
		/// must be set before the button setters, and the upgrade cells must be reassigned before
		/// the per-mode setup reads them.
		/// </summary>
		public void EnableView(int playerNumber, CarSelectionManager.PlayerInput playerInput)
		{
			Debug.Log("[Car Selection] Initializing Screen: " + (playerNumber + 1));

			InspectUpgrade.Value = false;
			ReadyBinding.Value = false;
			EnduranceSelect.Value = false;
			AvailableUpgradesCount = 0;
			ReOrderCarsInView();

			// The container and the absolute index are reset here, and the layout below places
			// every slot again from scratch.
			_absoluteModelIndex = 0;
			CarModelContainer.transform.position = Vector3.zero;

			// Restores the car this user chose the last time a panel was enabled for them.
			if (LastCarSelectedDictionary.ContainsKey(playerInput.InputHandler.User))
			{
				_lastSelectedCarGameObject = LastCarSelectedDictionary[playerInput.InputHandler.User];
			}


			// While choosing endurance upgrades, the car stored in PlayerCars for this player is
			// forced and colour 0 is applied to it.
			if (IsEnduranceUpgradeSelection())
			{
				for (int i = 0; i < _carGameObjectList.Count; i++)
				{
					if (_carGameObjectList[i].name == StaticData.GameModeData.PlayerCars[playerNumber])
					{
						_lastSelectedCarGameObject = _carGameObjectList[i];

						CarColorDataList.Instance.ChangePlayerColor(_carGameObjectList[i].transform, playerInput.InputHandler.User,0);
						break;
					}
				}
				
			}

			// A previous choice that is now locked, or any live trials or extra campaign session,
			// restarts at the first car. Clearing the object also stops the layout loop from
			// moving CarIndex away from 0.
			if ((_lastSelectedCarGameObject != null && IsLockedGameObject(_lastSelectedCarGameObject)) ||
				StaticData.SelectedGameMode  == EGameMode.LiveTrials || StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
			{
				_lastSelectedCarGameObject = null;
				CarIndex = _lastCarIndex = 0;
			}

			// Car objects hidden by an earlier summer campaign visit are shown again before the
			// mode checks below.
			for (int i = 0; i < _carGameObjectList.Count; i++)
			{
				_carGameObjectList[i].SetActive(true);
			}

			if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
			{
				
				// The summer campaign keeps only the first car of the selected race active and
				// hides every other car object. The side arrows are disabled at the end of
				// EnableView.
				if (ExtraCampaignGameModeData.GetLoadedCampaign() == ExtraCampaign.SummerVibesCampaign)
				{
					SetRookieHud();
					var lastCarList = ExtraCampaignGameModeData.GetInstance().SelectedLiveTrialRace.AvailableCars;
					var carToGoFirst = lastCarList[0];

					List<GameObject> carAwayList = new List<GameObject>();

					for (int i = 0; i < _carGameObjectList.Count; i++)
					{
						if (_carGameObjectList[i].name == carToGoFirst)
						{
							_lastSelectedCarGameObject = _carGameObjectList[i];
						}
						else
						{
							carAwayList.Add(_carGameObjectList[i]);
						}
						
					}

					foreach (var car in carAwayList)
					{
						car.SetActive(false);
					}
				}
			}

			

			// Places each slot 1100 units apart. Cars past the middle wrap to negative positions
			// so the carousel has neighbours on both sides. Example with 6 cars: indices 0 to 3
			// keep their positions, i=4 goes to -2 (-2200) and i=5 to -1. With two cars or fewer
			// nothing wraps.
			for (int i = 0; i < _carGameObjectList.Count; i++)
			{
				
				Transform carModelParent = _carGameObjectList[i].transform.parent.parent;
				RectTransform carModelRect = carModelParent.GetComponent<RectTransform>();
				Vector2 pos = carModelRect.anchoredPosition;

				if (IsEnduranceUpgradeSelection() == false)
				{
					// Reapplies the colour the manager stored for this user and car. This is
					// skipped in endurance selection, where colour 0 was set above.
					int colorIndex = Manager.GetColorPersistence(InputHandler.Instance.Players[playerNumber].User.Id,
						_carModelDict[_carGameObjectList[i]].ItemId);
					CarColorDataList.Instance.ChangeColor(_carGameObjectList[i].transform,
						InputHandler.Instance.Players[playerNumber].User, colorIndex);
				}
				

				int index = i;
				if (_carGameObjectList.Count > 2 && i > _carGameObjectList.Count / 2)
				{
					index = -_carGameObjectList.Count + i;
				}

				pos.x = 1100 * index;
				carModelRect.anchoredPosition = pos;
				// Matches by object name, so an equal-named object restores CarIndex even if it is
				// a different instance.
				if (_lastSelectedCarGameObject != null && _lastSelectedCarGameObject.name == _carGameObjectList[i].name)
				{
					Debug.Log(_lastSelectedCarGameObject.name + " " + _carGameObjectList[i].name);
					CarIndex = i;
				}
			}

			// Sets the absolute index so that the container offset cancels the chosen slot's
			// position, then recycles edge slots toward the side the carousel must fill. Example
			// with 3 cars and CarIndex 0: the index is 3, and the two MoveEdgeCar(-1) calls move
			// slots 1 and 0 to -2200 and -3300. The zero-increment call in UpdateCarModelContainer
			// then moves slot 2 to -4400, so with the container at 3300 the slots show at 0, 1100
			// and -1100.
			if (_carGameObjectList.Count > 4)
			{
				if (CarIndex > _carGameObjectList.Count / 2)
				{
					_absoluteModelIndex = Mathf.Abs(CarIndex - _carGameObjectList.Count);
					MoveEdgeCar(-1);
					MoveEdgeCar(-1);
				}
				else
				{
					_absoluteModelIndex = -CarIndex;
					MoveEdgeCar(1);
					MoveEdgeCar(1);
				}
			}
			else
			{
				_absoluteModelIndex = Mathf.Abs(CarIndex - _carGameObjectList.Count);
				MoveEdgeCar(-1);
				MoveEdgeCar(-1);
			}

			PlayerColorSet.Value = playerInput.Color;
			PlayerName.Value = InputHandler.Instance.Players[playerNumber].User.Name;


			LeftArrowTrigger.Value = new Signal();
			RightArrowTrigger.Value  = new Signal();
			UpArrowTrigger.Value = new Signal();
			DownArrowTrigger.Value = new Signal();
			_playerNumber = playerNumber;

			// Player 0 maps to the first ETargetPlayer value after zero.
			_targetPlayer = (ETargetPlayer) (1+_playerNumber);
			
			ActionsRoot.TargetPlayer = _targetPlayer;
			ActionsLegendViewModel.TargetPlayer = _targetPlayer;
			ActionsLegendViewModel.RefreshActions(true);
			
			// True when the endurance data exists but has not started. The selection panel opens
			// only in the opposite case, which is the same condition IsEnduranceUpgradeSelection
			// tests.
			bool showingEndurancePanelAlready = false;
			if (StaticData.GameModeData is EnduranceGameModeData)
			{
				var eRace = StaticData.GameModeData as EnduranceGameModeData;
				showingEndurancePanelAlready = !eRace.HasStarted;
			}
			
			_playerInput = playerInput;
			
			// Outside endurance selection the handlers are added with +=. OnDisable clears these
			// delegates by assigning null.
			if (!IsEnduranceUpgradeSelection())
			{
				UpdateRightArrow(RightArrowToggle);

				UpdateLeftArrow(LeftArrowToggle);

				UpArrowToggle.Value = true;

				DownArrowToggle.Value = true;
				
				playerInput.OnLeft += HandleLeft;
				playerInput.OnRight += HandleRight;
				playerInput.OnUp += HandleUp;
				playerInput.OnDown += HandleDown;

				playerInput.OnInspectUpgrade += ToggleUpgrades;
			}
			else
			{
				// In endurance selection the up and down arrows are hidden and no car handlers are
				// attached. The endurance panel attaches its own handlers in
				// SetupEnduranceUpgradeSelection.
				DisableBothArrows();
			}


			// Writes the settled CarIndex into the mode data and the per-user dictionary before
			// any bindings read the car.
			SetPlayerCar();

			InspectUpgrade.Value = false;
			ReadyBinding.Value = false;
			HasInputBinding.Value = true;

			UpdateCarModelContainer(false);

			AvailableUpgradesCount = 0;


			IInputUser user = InputHandler.Instance.Players[playerNumber].User;
			var upgradeList = Data.StaticData.GameModeData.GetPlayerCarUpgrades(user).ToList();


			var allCups = GameItemContainer.Instance.GetCupsList();
			var playerUpgradeList = UserProfilePersistence.Instance.UserProfile.Upgrades;


			// The code below assigns an upgrade to each cell. Cell i gets the upgrade the player
			// won from cup i, if any, and the upgrades not won fill the remaining cells in list
			// order. Example: four upgrades U0 to U3, and the player won U2 from cup 0, so the
			// cells become U2, U0, U1, U3.
			var upgradeModelList = new List<Upgrade>(GameItemContainer.Instance.GetUpgradesList());
			// Holds one slot per upgrade, with null meaning no upgrade was won from the cup at
			// that position.
			var playerbeatedUpgradeList = Enumerable.Repeat<Upgrade>(null, upgradeModelList.Count).ToList();

			Queue<Upgrade> notBeatedUpgradeQueue = new Queue<Upgrade>();

			// Cups are checked only up to this index, inclusive, because the loop stops once i
			// exceeds it.
			var maxAllowedCupsBeaten = upgradeModelList.Count - _specialUpgrades.Count;

			for (int i = 0; i < allCups.Count; i++)
			{
				if (i > maxAllowedCupsBeaten)
				{
					break;
				}
				
				var cup = allCups[i];

				var playerUpgradeObject = playerUpgradeList.Find((x) => { return x.CupWhichUnlocked == cup.ItemId; });

				if (playerUpgradeObject != null)
				{
					//Defeated Upgrade
					playerbeatedUpgradeList[i] = GameItemContainer.Instance.GetGameItem<Upgrade>(playerUpgradeObject.BaseGameItemId);
				}
			}

			// Contains compares references, so the container must return the same Upgrade
			// instances for the list and for GetGameItem.
			foreach (var upgrade in upgradeModelList)
			{
				if (playerbeatedUpgradeList.Contains(upgrade))
				{
					continue;
				}

				notBeatedUpgradeQueue.Enqueue(upgrade);
			}

			// Every null slot takes the next upgrade from the queue, so the queue must hold at
			// least as many upgrades as there are empty slots.
			for (int i = 0; i < UpgradeViewModelList.Count; i++)
			{
				var upgradeViewModel = UpgradeViewModelList[i];
				if (playerbeatedUpgradeList[i] != null)
				{
					// BEATED UPGRADE:
					upgradeViewModel.UpgradeItem = playerbeatedUpgradeList[i];
					upgradeViewModel.gameObject.name = playerbeatedUpgradeList[i].ItemId;
					upgradeViewModel.UpgradeIcon.Value = playerbeatedUpgradeList[i].SmallSprite;
				}
				else
				{
					// NOT BEATED UPGRADE
					var upg = notBeatedUpgradeQueue.Dequeue();
					upgradeViewModel.UpgradeItem = upg;
					upgradeViewModel.gameObject.name = upg.ItemId;
					upgradeViewModel.UpgradeIcon.Value = upg.SmallSprite;
				}

			}

			// Starts from the full cell count. The Campaign and Endurance setups subtract the
			// cells they hide.
			_shownUpgradesCount = UpgradeViewModelList.Count;

			// Every mode reads the same list of installed upgrade ids. Modes not listed here
			// throw.
			switch (StaticData.SelectedGameMode)
			{
				case EGameMode.None:
					break;
				case EGameMode.Campaign:
					ShowAMount.Value = true;
					SetupCampaignUpgrades(upgradeList);
					break;
				case EGameMode.LiveTrials:
					ShowAMount.Value = true;
					
					if(StaticData.GameModeData.OverrideUpgrade)
					{
						SetupLiveTrialsUpgrades(upgradeList);
					}
					else
					{
						SetupCampaignUpgrades(upgradeList);
					}
					break;
				case EGameMode.Tournament:
					ShowAMount.Value = true;
					SetupTournamentUpgrades(upgradeList);
					break;
				case EGameMode.Endurance:
					ShowAMount.Value = false;
					ReOrderUpgradesEndurance(upgradeList);
					SetupEnduranceUpgrades(upgradeList);
					// Opens the endurance selection panel only after the endurance run has
					// started.
					if (showingEndurancePanelAlready == false)
					{
						SetupEnduranceUpgradeSelection(_targetPlayer);
					}
					break;
				case EGameMode.ExtraCampaign:
					if (ExtraCampaignGameModeData.GetLoadedCampaign() == ExtraCampaign.RookieModeCampaign)
					{
						ShowAMount.Value = true;
					}
					else
					{
						ShowAMount.Value = false;
					}
					
					if(StaticData.GameModeData.OverrideUpgrade)
					{
						SetupLiveTrialsUpgrades(upgradeList);
					}
					else
					{
						SetupCampaignUpgrades(upgradeList);
					}
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			
			
			// The setters run after the mode setup so the inspect hint reflects
			// AvailableUpgradesCount. In endurance selection all three setters do nothing.
			ShowBackButton = true;

			ShowSelectButton = true;
			
			ShowInspectButton = AvailableUpgradesCount > 0;

			UpdateUpgradeAmountText();
			// Upgrades still waiting to be highlighted are turned on one by one a second later.
			EnableUnlockedUpgrades();
			SetDiskColor(playerInput.Color);
			
			UpdateBindings();

			// A second pass 0.1 seconds later refreshes the bindings and fills again.
			StartCoroutine(UpdateBindingsDelayed());
			
			if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
			{
				if (ExtraCampaignGameModeData.GetLoadedCampaign() == ExtraCampaign.SummerVibesCampaign)
				{
					// The summer campaign hides the side arrows, matching HandleLeft and
					// HandleRight, which ignore car changes there.
					DisableSideArrows();
				}
			}
		}

		/// <summary>
		/// After 0.1 seconds it reapplies the bindings and texts and forces fill notifications.
		/// ShowUpgradeFill followed by HideAllUpgradeFill leaves every FillUpgrade at 0.
		/// ShowUpgradeFill reads the cell at UpgradeIndex, so that index must be valid by then.
		/// </summary>
		IEnumerator UpdateBindingsDelayed()
		{
			yield return new WaitForSeconds(0.1f);
			UpdateBindings();
			UpdateUpgradeAmountText();
			ForceUpdateFillBindings();
			ShowUpgradeFill();
			HideAllUpgradeFill();
			UpdateBindings();
			ForceUpdateFillBindings();
		}

		/// <summary>
		/// Moves the installed upgrades into the first cells in installed order, swapping the
		/// displaced item into the cell where the upgrade was found. Example: cells [A, B, C] with
		/// installed [C] give [C, B, A]. When the match is at or before i, or missing, cell i is
		/// simply overwritten. There must be at least as many cells as installed ids.
		/// </summary>
		void ReOrderUpgradesEndurance(List<string> installedUpgrades)
		{
			var iUp = installedUpgrades;
			
			for (int i = 0; i < iUp.Count; i++)
			{
				var upgrade = GameItemContainer.Instance.GetGameItem<Upgrade>(iUp[i]);
				CarSelectionUpgradeViewModel upgradeViewModel = UpgradeViewModelList[i];
				// FindIndex reads UpgradeItem from every cell, so each cell must already have an
				// item.
				int j = UpgradeViewModelList.FindIndex((x) => { return x.UpgradeItem.ItemId == upgrade.ItemId; });
				if (j > i)
				{
					var displaced = upgradeViewModel.UpgradeItem;
					CarSelectionUpgradeViewModel other = UpgradeViewModelList[j];
					other.UpgradeItem = displaced;
					other.gameObject.name = displaced.ItemId;
					other.UpgradeIcon.Value = displaced.SmallSprite;
				}
				upgradeViewModel.UpgradeItem = upgrade;
				upgradeViewModel.gameObject.name = upgrade.ItemId;
				upgradeViewModel.UpgradeIcon.Value = upgrade.SmallSprite;
			}
		}

		/// <summary>
		/// Marks installed upgrades as normal and counts them, but disables the ones still waiting
		/// to be highlighted so EnableUpgradeDelayed can turn them on later. Installed tournament
		/// upgrades stay visible. Tournament upgrades that are not installed are hidden and taken
		/// out of the shown count, and other missing upgrades are shown disabled. UpgradeIndex is
		/// set to the first counted cell.
		/// </summary>
		void SetupCampaignUpgrades(List<string> installedUpgrades)
		{
			AvailableUpgradesCount = 0;

			bool gotoFirst = false;

			for (int i = 0; i < UpgradeViewModelList.Count; i++)
			{
				var upgradeViewModel = UpgradeViewModelList[i];
				upgradeViewModel.gameObject.SetActive(true);
				upgradeViewModel.Special.Value = false;
				var upgradeItem = upgradeViewModel.UpgradeItem;
				// Contains compares item ids, so the cell order does not matter here.
				if (installedUpgrades.Contains(upgradeItem.ItemId))
				{
					if (UserProfilePersistence.Instance.HasToHighlightUpgrade(upgradeItem.ItemId))
					{
						upgradeViewModel.ResetAllNormalTriggers();
						upgradeViewModel.Disabled.Value = true;	
					}
					else
					{
						AvailableUpgradesCount++;

						if (!gotoFirst)
						{
							UpgradeIndex = i;
							gotoFirst = true;	
						}
						upgradeViewModel.ResetAllNormalTriggers();
						upgradeViewModel.Normal.Value.Dispatch();
					}
				}
				else
				{
					// The decrement assumes _shownUpgradesCount was set to the full cell count
					// just before, as EnableView does.
					if (upgradeViewModel.UpgradeItem.Mode == Upgrade.UpgradeMode.Tournament)
					{
						_shownUpgradesCount--;
						upgradeViewModel.gameObject.SetActive(false);
					}
					else
					{
						upgradeViewModel.ResetAllNormalTriggers();
						upgradeViewModel.Disabled.Value = true;
					}
				}
				
			}

			// Example: 4 upgrades counted and 10 cells shown fill the localized template with 4
			// and 10.
			string localized = TextLocalization.Localize("x_of_y_upgrades_installed");
			UpgradeInspectTextBinding.Value = String.Format(localized, AvailableUpgradesCount, _shownUpgradesCount);
		}	
		
		/// <summary>
		/// Shows only installed upgrades, marked special, and hides every other cell. It does not
		/// reset AvailableUpgradesCount, and EnableView has set it to zero before.
		/// </summary>
		void SetupLiveTrialsUpgrades(List<string> installedUpgrades)
		{
			bool gotoFirst = false;

			for (int i = 0; i < UpgradeViewModelList.Count; i++)
			{
				var upgradeViewModel = UpgradeViewModelList[i];
				upgradeViewModel.gameObject.SetActive(true);
				if (installedUpgrades.Contains(upgradeViewModel.UpgradeItem.ItemId))
				{
					
					if (!gotoFirst)
					{
						UpgradeIndex = i;
						gotoFirst = true;
					}

					AvailableUpgradesCount++;

					upgradeViewModel.gameObject.SetActive(true);
					upgradeViewModel.ResetAllNormalTriggers();
					upgradeViewModel.Disabled.Value = false;
					upgradeViewModel.Special.Value = true;
					upgradeViewModel.Normal.Value.Dispatch();
				}
				else
				{
					upgradeViewModel.gameObject.SetActive(false);
				}
			}

			// The inspect text counts the upgrades the mode data reports for this player. When
			// both this check and the live trials check below match, the live trials text is
			// written last.
			if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
			{
				string localized = TextLocalization.Localize("x_upgrades_installed");
				UpgradeInspectTextBinding.Value = String.Format(localized,
					ExtraCampaignGameModeData.GetInstance().GetPlayerCarUpgrades(_playerInput.InputHandler.User).ToList().Count);
			}

			LiveTrialsGameModeData lt = Data.StaticData.GameModeData as LiveTrialsGameModeData;
			if (lt != null && lt.OverrideUpgrade)
			{
				string localized = TextLocalization.Localize("x_upgrades_installed");
				UpgradeInspectTextBinding.Value = String.Format(localized,
					lt.GetPlayerCarUpgrades(_playerInput.InputHandler.User).ToList().Count);
			}
		}

		/// <summary>
		/// Keeps visible only the tournament-mode upgrades that are installed, marked special. The
		/// text passes the installed count as both numbers.
		/// </summary>
		void SetupTournamentUpgrades(List<string> installedUpgrades)
		{
			bool gotoFirst = false;

			for (int i = 0; i < UpgradeViewModelList.Count; i++)
			{
				var upgradeViewModel = UpgradeViewModelList[i];
				upgradeViewModel.gameObject.SetActive(true);
				if (upgradeViewModel.UpgradeItem.Mode != Upgrade.UpgradeMode.Tournament)
				{
					upgradeViewModel.gameObject.SetActive(false);
				}
				else
				{
					if (installedUpgrades.Contains(upgradeViewModel.UpgradeItem.ItemId))
					{
						if (!gotoFirst)
						{
							UpgradeIndex = i;
							gotoFirst = true;
						}

						AvailableUpgradesCount++;

						upgradeViewModel.gameObject.SetActive(true);
						upgradeViewModel.ResetAllNormalTriggers();
						upgradeViewModel.Disabled.Value = false;
						upgradeViewModel.Special.Value = true;
						upgradeViewModel.Normal.Value.Dispatch();
					}
					else
					{
						upgradeViewModel.gameObject.SetActive(false);
					}
				}

				
				
			}

			string localized = TextLocalization.Localize("x_of_y_upgrades_installed");
			UpgradeInspectTextBinding.Value = String.Format(localized, AvailableUpgradesCount, AvailableUpgradesCount);
		}

		/// <summary>
		/// The upgrade limit is 11 for the Races12 difficulty and 12 otherwise. A cell counts as
		/// installed only when its item is installed and its index is below the installed count,
		/// which ReOrderUpgradesEndurance ensures for those items. Example with Races12 and 3
		/// installed: cells 0 to 2 are normal, non-tournament cells 3 to 10 are disabled, and cells
		/// from 11 on are hidden, so the text reads 3 of 11.
		/// </summary>
		void SetupEnduranceUpgrades(List<string> installedUpgrades)
		{
			EnduranceGameModeData ed = Data.StaticData.GameModeData as EnduranceGameModeData;

			if (ed == null)
			{
				return;
			}
			
			// The same 11 or 12 limit is computed again in UpdateUpgradeAmountText, and the two
			// must agree.
			var maxUpgrades = ed.Difficulty == UserProfile.EEnduranceMode.Races12 ? 11 : 12;
			
			bool gotoFirst = false;

			_shownUpgradesCount = UpgradeViewModelList.Count;

			AvailableUpgradesCount = 0;

			for (int i = 0; i < UpgradeViewModelList.Count; i++)
			{
				var upgradeViewModel = UpgradeViewModelList[i];
				upgradeViewModel.gameObject.SetActive(true);
				var upgradeItem = upgradeViewModel.UpgradeItem;
				// The index test keeps an installed item that still sits past the first
				// installed-count cells from being counted.
				if (installedUpgrades.Contains(upgradeItem.ItemId) && i < installedUpgrades.Count)
				{
					AvailableUpgradesCount++;

					if (!gotoFirst)
					{
						UpgradeIndex = i;
						gotoFirst = true;
					}

					upgradeViewModel.ResetAllNormalTriggers();
					upgradeViewModel.Normal.Value.Dispatch();

					upgradeViewModel.Disabled.Value = false;
				}
				else
				{
					// Cells at or past the limit are hidden and removed from the shown count, just
					// like the tournament cells.
					if (upgradeViewModel.UpgradeItem.Mode == Upgrade.UpgradeMode.Tournament || i >= maxUpgrades)
					{
						_shownUpgradesCount--;
						upgradeViewModel.gameObject.SetActive(false);
					}
					else
					{
						upgradeViewModel.ResetAllNormalTriggers();
						upgradeViewModel.Disabled.Value = true;	
					}
				}
				
				
				upgradeViewModel.Special.Value = false;
			}

			string localized = TextLocalization.Localize("x_of_y_upgrades_installed");
			UpgradeInspectTextBinding.Value = String.Format(localized, AvailableUpgradesCount, maxUpgrades);
			
		}

		/// <summary>
		/// Opens the endurance upgrade panel found among the children, including inactive ones. The
		/// panel gets the player's left, right, submit and cancel events, EnduranceSelect is raised
		/// once the animator is ready, and every root object of the race scene, named by the race's
		/// item id, and of the two named scenes is deactivated.
		/// </summary>
		void SetupEnduranceUpgradeSelection(ETargetPlayer playerNumber)
		{
			EnduranceObjectParent.Value = true;

			// A child with this component must exist, because it is used without a null check.
			var endurance = GetComponentInChildren<RewardsNewUpgradeEnduranceViewModel>(true);
			endurance.SetTargetPlayer(playerNumber);
			endurance.InitializeEnduranceUpgrades();

			// Added with += next to the car handlers. OnDisable's null assignment also removes the
			// left and right handlers added here.
			_playerInput.OnLeft += endurance.HandleLeft;
			_playerInput.OnRight += endurance.HandleRight;
			_playerInput.OnSubmit += endurance.HandleConfirm;
			_playerInput.OnCancel += endurance.HandleCancel;
			
			StartCoroutine(SetEnduranceBool());
			
			string[] sceneNameList = new []
			{
				StaticData.Race.ItemId, "game", "awake_instances_holder"
			};

			foreach (var sceneName in sceneNameList)
			{
				Scene scene = SceneManager.GetSceneByName(sceneName);
				GameObject[] rootGameObjects = scene.GetRootGameObjects();
				foreach (var gm in rootGameObjects)
				{
					gm.SetActive(false);
				}
			}
			
		}

		/// <summary>
		/// Public entry point that reruns the endurance ordering and layout with a freshly fetched
		/// installed list for this player.
		/// </summary>
		public void UpdateEnduranceUpgrades()
		{
			IInputUser user = InputHandler.Instance.Players[_playerNumber].User;
			var upgradeList = Data.StaticData.GameModeData.GetPlayerCarUpgrades(user).ToList();
			ReOrderUpgradesEndurance(upgradeList);
			SetupEnduranceUpgrades(upgradeList);
		}

		/// <summary>
		/// Waits until UpgradesAnimator reports isInitialized before raising EnduranceSelect,
		/// because an animator that is not initialized cannot take parameter values.
		/// </summary>
		IEnumerator SetEnduranceBool()
		{
			yield return new WaitUntil(() => { return UpgradesAnimator.isInitialized; });
			EnduranceSelect.Value = true;
		}

		/// <summary>
		/// The camera and the directional light get the same mask from CameraLayers.MaskList for
		/// the given player number, so they render and light the same layers.
		/// </summary>
		public void SetupCulling(int playerNumber)
		{
			CarSelectionCamera.GetComponent<Camera>().cullingMask = CameraLayers.MaskList[playerNumber];
			DirectionaLight.cullingMask = CameraLayers.MaskList[playerNumber];
		}

		public void SetAvailable()
		{
			AvailableToggle.Value = true;
		}

		void EnableUnlockedUpgrades()
		{
			StartCoroutine(EnableUpgradeDelayed());
			
		}

		/// <summary>
		/// After one second, in Campaign or in LiveTrials without an override, each upgrade still
		/// waiting to be highlighted is switched to normal one at a time, 0.1 seconds apart. It is
		/// then marked as highlighted in the profile, counted, and shown in the text, and the
		/// inspect hint is turned on.
		/// </summary>
		IEnumerator EnableUpgradeDelayed()
		{
			yield return new WaitForSeconds(1f);
			for (int i = 0; i < UpgradeViewModelList.Count; i++)
			{
				var upgrade = UpgradeViewModelList[i];
				// The && binds tighter than ||, so this reads Campaign, or LiveTrials without an
				// override.
				if (StaticData.SelectedGameMode == EGameMode.Campaign 
					|| StaticData.SelectedGameMode == EGameMode.LiveTrials && !Data.StaticData.GameModeData.OverrideUpgrade)
				{
					if (UserProfilePersistence.Instance.HasToHighlightUpgrade(upgrade.UpgradeItem.ItemId))
					{
						yield return new WaitForSeconds(0.1f);
						upgrade.ResetAllNormalTriggers();
						upgrade.Normal.Value.Dispatch();

						UserProfilePersistence.Instance.SetUpgradeAsHighlighted(upgrade.UpgradeItem.ItemId);

						AvailableUpgradesCount++;
						UpdateUpgradeAmountText();

						if (!ShowInspectButton)
						{
							ShowInspectButton = true;
						}
					}
				}
			}

		}

		/// <summary>
		/// The idle text is fixed for Tournament and for LiveTrials with an override. Otherwise it
		/// picks none, one or x by AvailableUpgradesCount: 0 gives the none text, 1 the one text,
		/// and 3 the x text filled with 3.
		/// </summary>
		void UpdateUpgradeAmountText()
		{
			string noUpgrades = TextLocalization.Localize("no_upgrades_installed");
			string oneUpgrades = TextLocalization.Localize("one_upgrade_installed");
			string xUpgrades = TextLocalization.Localize("x_upgrades_installed");
			string xOfYUpgrades = TextLocalization.Localize("x_of_y_upgrades_installed");
			string tournamentUpgradesText = TextLocalization.Localize("tournament_upgrade_installed");
			
			
			if (Data.StaticData.GameModeData.Mode == EGameMode.Tournament)
			{
				UpgradeIdleTextBinding.Value = tournamentUpgradesText;
			}
			else if(Data.StaticData.GameModeData.Mode == EGameMode.LiveTrials && Data.StaticData.GameModeData.OverrideUpgrade)
			{
				UpgradeIdleTextBinding.Value = TextLocalization.Localize("livetrials_upgrade_installed");
			}
			else
			{
				if (AvailableUpgradesCount == 0)
				{
					UpgradeIdleTextBinding.Value = noUpgrades;	
				}
				else
				{
					UpgradeIdleTextBinding.Value = String.Format(AvailableUpgradesCount == 1?oneUpgrades:xUpgrades, AvailableUpgradesCount);
				}	
			}

			// Endurance also rewrites the inspect text as count of limit, with the same 11 or 12
			// limit as SetupEnduranceUpgrades.
			if (Data.StaticData.GameModeData.Mode == EGameMode.Endurance)
			{
				EnduranceGameModeData ed = Data.StaticData.GameModeData as EnduranceGameModeData;

				if (ed == null)
				{
					return;
				}
			
				var maxUpgrades = ed.Difficulty == UserProfile.EEnduranceMode.Races12 ? 11 : 12;
			
				UpgradeInspectTextBinding.Value = String.Format(xOfYUpgrades, AvailableUpgradesCount, maxUpgrades);
			}
			
		}

		/// <summary>
		/// Moves the grid highlight and refreshes the preview fill, the description and the
		/// unavailable flag. Left and right step by the enum value of -1 or +1 and skip hidden
		/// cells. Up and down jump six cells between the two rows, falling back to the nearest
		/// visible cell when the player lacks the target upgrade. When nothing is found,
		/// UpgradeIndex goes back to where it was.
		/// </summary>
		void UpdateUpgradeIndex(UpdateUpgradeMode mode)
		{
			_lastUpgradeIndex = UpgradeIndex;

			// Only Left and Right use this clamped value. Example: UpgradeIndex 0 plus Left gives
			// -1, which is clamped to 0.
			int incredibleIndex = UpgradeIndex + (int) mode;
			incredibleIndex = Mathf.Clamp(incredibleIndex, 0, GameItemContainer.Instance.GetUpgradesList().Count-1);
			CarSelectionUpgradeViewModel upgradeViewModel = null;

			// Writes UpgradeIndex at every step, so after a failed search it points at the last
			// cell checked. The restore at the end undoes that.
			Func<int, CarSelectionUpgradeViewModel> FindUpgradeGoingRight = (index) =>
			{
				for (int i = index; i < UpgradeViewModelList.Count; i++)
				{
					UpgradeIndex = i;
					if (UpgradeViewModelList[i].gameObject.activeInHierarchy)
					{
						return UpgradeViewModelList[i];
					}
				}

				return null;
			};

			Func<int, CarSelectionUpgradeViewModel> FindUpgradeGoingLeft = (index) =>
			{
				for (int i = index; i >= 0; i--)
				{
					UpgradeIndex = i;
					if (UpgradeViewModelList[i].gameObject.activeInHierarchy)
					{
						return UpgradeViewModelList[i];
					}
				}

				return null;
			};
			
			switch (mode)
			{
				// Picks the first visible cell that is not disabled. If there is none, the method
				// leaves the highlight unchanged.
				case UpdateUpgradeMode.SelectFirst:
					for (int i = 0; i < UpgradeViewModelList.Count; i++)
					{
						if (UpgradeViewModelList[i].gameObject.activeInHierarchy && !UpgradeViewModelList[i].Disabled.Value)
						{
							UpgradeIndex = i;
							upgradeViewModel = UpgradeViewModelList[i];
							break;
						}
					}
					break;
				case UpdateUpgradeMode.Up:
					// Up is ignored in the first row, indices 0 to 5.
					if (UpgradeIndex < 6)
					{
						return;
					}
					int upIndex = UpgradeIndex - 6;
					// Example: index 8 goes to 2. If the player lacks that upgrade, the search
					// runs right from 2 and then left from 2.
					upIndex = Mathf.Clamp(upIndex, 0, 5);
					var hasUpgradeUp = HasUpgrade(UpgradeViewModelList[upIndex].gameObject.name);

					if (hasUpgradeUp)
					{
						UpgradeIndex = upIndex;
						upgradeViewModel = UpgradeViewModelList[upIndex];
					}
					else
					{
						upgradeViewModel = FindUpgradeGoingRight(upIndex);
						if (upgradeViewModel != null)
							break;
						upgradeViewModel = FindUpgradeGoingLeft(upIndex);
					}
					break;
				case UpdateUpgradeMode.Down:
					// Down is ignored from the second row on.
					if (UpgradeIndex > 5)
					{
						return;
					}
					int downIndex = UpgradeIndex + 6;
					// Example: index 3 goes to 9, and the clamp keeps the target inside the second
					// row and the list.
					downIndex = Mathf.Clamp(downIndex, 6, UpgradeViewModelList.Count-1);
					
					var hasUpgradeDown = HasUpgrade(UpgradeViewModelList[downIndex].gameObject.name);
					
					
					if (hasUpgradeDown)
					{
						UpgradeIndex = downIndex;
						upgradeViewModel = UpgradeViewModelList[downIndex];
					}
					else
					{
						upgradeViewModel = FindUpgradeGoingRight(downIndex);
						if (upgradeViewModel != null)
							break;
						upgradeViewModel = FindUpgradeGoingLeft(downIndex);
					}
					break;
				case UpdateUpgradeMode.Right:
					// Unlike SelectFirst, stepping can land on a disabled cell. That cell then
					// hides the fills and shows the locked text.
					upgradeViewModel = FindUpgradeGoingRight(incredibleIndex);
					break;
				case UpdateUpgradeMode.Left:
					upgradeViewModel = FindUpgradeGoingLeft(incredibleIndex);
					break;
				default:
					throw new ArgumentOutOfRangeException("mode", mode, null);
			}



			// Only a successful move changes cell triggers, which avoids resetting the old cell
			// when no target exists.
			if (upgradeViewModel !=null)
			{
				// SelectFirst has no earlier highlight to undo, because the grid has just opened.
				if(mode != UpdateUpgradeMode.SelectFirst)
				{
					UpgradeViewModelList[_lastUpgradeIndex].ResetAllNormalTriggers();
					UpgradeViewModelList[_lastUpgradeIndex].Normal.Value.Dispatch();
				}
				upgradeViewModel.ResetAllNormalTriggers();
				upgradeViewModel.Highlighted.Value.Dispatch();
			
				if (UpgradeDescriptionArrow != null)
				{
					UpgradeDescriptionArrow.Follow(upgradeViewModel.GetComponent<RectTransform>());
				}

				// An enabled cell previews its stat gains, and a disabled one clears every
				// preview.
				if(!upgradeViewModel.Disabled.Value)
				{
					ShowUpgradeFill();	
				}
				else
				{
					HideAllUpgradeFill();
				}
				UpdateUpgradeDescTexts();

				InspectUpgradeUnavailable.Value = upgradeViewModel.Disabled.Value;
			}
			else
			{
				// Undoes the UpgradeIndex writes made by the failed search.
				UpgradeIndex = _lastUpgradeIndex;
			}
		}

		/// <summary>
		/// Applies the action to each fill data object and then forces a notification for it,
		/// because changing a field of the held object leaves the binding's Value itself unchanged.
		/// </summary>
		private void ForEachFill(Action<CarSelectionFillData> action)
		{
			for (int i = 0; i < _fillBindings.Length; i++)
			{
				action(_fillBindings[i].Value);
				_fillBindings[i].ForceBindingNotification();
			}
		}

		private void ForceUpdateFillBindings()
		{
			for (int i = 0; i < _fillBindings.Length; i++)
			{
				_fillBindings[i].ForceBindingNotification();
			}
		}

		/// <summary>
		/// Clears only the FillUpgrade preview. Fill, FillSum and FillEndurance are not touched.
		/// </summary>
		private void HideAllUpgradeFill()
		{
			ForEachFill((x) => { x.FillUpgrade = 0; });
		}
		
		private void ShowUpgradeFill()
		{
			ShowUpgradeFill(UpgradeViewModelList[UpgradeIndex].UpgradeItem);
		}

		/// <summary>
		/// For each stat the upgrade changes, sets FillUpgrade to the base stat plus the upgrade's
		/// value, placed between the manager's min and max. Installed upgrades are not added in.
		/// Example: fuel range 0 to 100, tank 60, upgrade +20 gives 0.8. InverseLerp clamps to
		/// 0..1, and stats the upgrade does not change stay at 0.
		/// </summary>
		public void ShowUpgradeFill(Upgrade upgrade)
		{
			HideAllUpgradeFill();

			GameObject selectedCarObject = _carGameObjectList[CarIndex];
			CarModel selectedCarModel = _carModelDict[selectedCarObject];

			var values = upgrade.UpgradeNumbers;

			// Find takes only the first number of each type, so a second MaxFuel entry on the same
			// upgrade is ignored here.
			var fuelValues = values.Find((x) => { return x.Type == UpgradeType.MaxFuel; });
			if (fuelValues != null)
				FillFuelBinding.Value.FillUpgrade = Mathf.InverseLerp(Manager.FillFuel.Min, Manager.FillFuel.Max,
																	  selectedCarModel.TankCapacity + fuelValues.Value);

			
			var nitroValues = values.Find((x) => { return x.Type == UpgradeType.NitroMaxSpeed; });
			if (nitroValues != null)
				FillNitroBinding.Value.FillUpgrade = Mathf.InverseLerp(Manager.FillNitro.Min, Manager.FillNitro.Max,
						selectedCarModel.NitroData.MaxSpeedBuffInKPH + nitroValues.Value);
			
			var steeringValues = values.Find((x) => { return x.Type == UpgradeType.Steering; });
			if (steeringValues != null)
				FillHandlingBinding.Value.FillUpgrade = Mathf.InverseLerp(Manager.FillHandling.Min, Manager.FillHandling.Max,
																	  selectedCarModel.TurningStrength + steeringValues.Value);

			var speedValues = values.Find((x) => { return x.Type == UpgradeType.CarAcceleration; });
			if (speedValues != null)
				FillAccelerationBinding.Value.FillUpgrade = Mathf.InverseLerp(Manager.FillAcceleration.Min, Manager.FillAcceleration.Max,
																	  selectedCarModel.ZeroToMaxSpeedInSeconds + speedValues.Value);

		
			var maxSpeedValues = values.Find((x) => { return x.Type == UpgradeType.MaxSpeed; });
			if (maxSpeedValues != null)
				FillSpeedBinding.Value.FillUpgrade = Mathf.InverseLerp(Manager.FillSpeed.Min, Manager.FillSpeed.Max,
																   selectedCarModel.MaxSpeedInKPH + maxSpeedValues.Value);


			ForceUpdateFillBindings();
		}
		
		
		/// <summary>
		/// Like ShowUpgradeFill, but it also adds the total of the already installed upgrades, so
		/// FillEndurance shows where each stat would land with this upgrade added. Example:
		/// handling range 0 to 5, base 2, installed +1, new +0.5 gives 0.7. UpdateBindings runs
		/// first so Fill and FillSum are current.
		/// </summary>
		public void ShowEnduranceUpgradeFill(Upgrade upgrade)
		{
			UpdateBindings();
			
			
			UpgradeBarColor.Value = EnduranceSelectionUpgradeColor;
			
			ForEachFill((x) => { x.FillEndurance = 0; });

			GameObject selectedCarObject = _carGameObjectList[CarIndex];
			CarModel selectedCarModel = _carModelDict[selectedCarObject];

			var values = upgrade.UpgradeNumbers;

			// Stats the upgrade does not change keep the 0 set by the ForEachFill above.
			var steeringValues = values.Find((x) => { return x.Type == UpgradeType.Steering; });
			
			if (steeringValues != null)
			{
				var currentValue = GetTotalUpgradedValue(UpgradeType.Steering);
				FillHandlingBinding.Value.FillEndurance = Mathf.InverseLerp(Manager.FillHandling.Min, Manager.FillHandling.Max,
					selectedCarModel.TurningStrength + currentValue + steeringValues.Value);
			}

			var fuelValues = values.Find((x) => { return x.Type == UpgradeType.MaxFuel; });

			if (fuelValues != null)
			{
				var currentValue = GetTotalUpgradedValue(UpgradeType.MaxFuel);
				FillFuelBinding.Value.FillEndurance = Mathf.InverseLerp(Manager.FillFuel.Min, Manager.FillFuel.Max,
					selectedCarModel.TankCapacity + currentValue + fuelValues.Value);
			}

			
			var nitroValues = values.Find((x) => { return x.Type == UpgradeType.NitroMaxSpeed; });
			
			if (nitroValues != null)
			{
				var currentValue = GetTotalUpgradedValue(UpgradeType.NitroMaxSpeed);
				FillNitroBinding.Value.FillEndurance = Mathf.InverseLerp(Manager.FillNitro.Min, Manager.FillNitro.Max,
					selectedCarModel.NitroData.MaxSpeedBuffInKPH + currentValue + nitroValues.Value);
			}
			
			var speedValues = values.Find((x) => { return x.Type == UpgradeType.CarAcceleration; });
			if (speedValues != null)
			{
				var currentValue = GetTotalUpgradedValue(UpgradeType.CarAcceleration);
				FillAccelerationBinding.Value.FillEndurance = Mathf.InverseLerp(Manager.FillAcceleration.Min, Manager.FillAcceleration.Max,
					selectedCarModel.ZeroToMaxSpeedInSeconds + currentValue + speedValues.Value);
			}

		
			var maxSpeedValues = values.Find((x) => { return x.Type == UpgradeType.MaxSpeed; });
			if (maxSpeedValues != null)
			{
				var currentValue = GetTotalUpgradedValue(UpgradeType.MaxSpeed);
				FillSpeedBinding.Value.FillEndurance = Mathf.InverseLerp(Manager.FillSpeed.Min, Manager.FillSpeed.Max,
					selectedCarModel.MaxSpeedInKPH + currentValue + maxSpeedValues.Value);
			}

			ForceUpdateFillBindings();
		}
		
		/// <summary>
		/// The title comes from the localized ItemName + "_name" key. A disabled non-tournament
		/// cell shows the locked condition built from an ordinal and the city the manager maps to
		/// this cell index, so IndexToCityDictionary must contain UpgradeIndex.
		/// </summary>
		void UpdateUpgradeDescTexts()
		{
			CarSelectionUpgradeViewModel currentUpgradeViewModel = UpgradeViewModelList[UpgradeIndex];
			UpgradeTitleBinding.Value = TextLocalization.Localize(currentUpgradeViewModel.UpgradeItem.ItemName + "_name");
			
			
			// Disabled tournament cells fall through to the normal description.
			if (currentUpgradeViewModel.Disabled.Value && currentUpgradeViewModel.UpgradeItem.Mode != Upgrade.UpgradeMode.Tournament)
			{
				string lockedString = TextLocalization.Localize("upgrade_locked_condition");
				
				string lockedCity = LocalizationManager.GetOrdinalSuffix(3);
				UpgradeDescBinding.Value =
					String.Format(lockedString, lockedCity,
						TextLocalization.Localize(Manager.IndexToCityDictionary[UpgradeIndex].ItemName));
			}
			else
			{
				UpgradeDescBinding.Value = TextLocalization.Localize(currentUpgradeViewModel.UpgradeItem.ItemName + "_description");
			}
		}

		void HidePlayerName()
		{
			ShowName.Value = false;
		}
		
		/// <summary>
		/// Hides the name even when the player is ready. With the grid closed and the car unlocked,
		/// it cycles the car colour forward. With the grid open in the Half template, it moves the
		/// highlight up a row instead. The two branches exclude each other through InspectUpgrade.
		/// </summary>
		void HandleUp()
		{
			HidePlayerName();

			if (ReadyBinding.Value)
				return;

			if (!InspectUpgrade.Value && CarColorDataList.Instance != null && !IsLockedGameObject(_carGameObjectList[CarIndex]))
			{
				CarColorDataList.Instance.SetToNextColor(_carGameObjectList[CarIndex].transform, InputHandler.Instance.Players[_playerNumber].User, true);
				UpArrowTrigger.Value.Dispatch();
			}

			// Other templates ignore vertical grid movement.
			if (Template == TemplateType.Half && InspectUpgrade.Value)
			{
				UpdateUpgradeIndex(UpdateUpgradeMode.Up);
			}
		}

		void HandleDown()
		{
			HidePlayerName();

			if (ReadyBinding.Value)
				return;

			if (!InspectUpgrade.Value && CarColorDataList.Instance != null && !IsLockedGameObject(_carGameObjectList[CarIndex]))
			{
				CarColorDataList.Instance.SetToNextColor(_carGameObjectList[CarIndex].transform, InputHandler.Instance.Players[_playerNumber].User, false);
				DownArrowTrigger.Value.Dispatch();
			}

			if (Template == TemplateType.Half && InspectUpgrade.Value)
			{
				UpdateUpgradeIndex(UpdateUpgradeMode.Down);
			}
		}

		/// <summary>
		/// With the grid open it steps the highlight left; otherwise it selects the previous car.
		/// The car change is skipped in the summer campaign, which has a single active car.
		/// </summary>
		void HandleLeft()
		{
			HidePlayerName();

			if (ReadyBinding.Value)
				return;

			if (InspectUpgrade.Value)
			{

				UpdateUpgradeIndex(UpdateUpgradeMode.Left);
			}
			else
			{
				// The same summer campaign check appears in HandleRight, and the side arrows are
				// hidden for it in EnableView.
				if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
				{
					if (ExtraCampaignGameModeData.GetLoadedCampaign() == ExtraCampaign.SummerVibesCampaign)
					{
						return;
					}
				}
				
				PreviousCar();
			}
		}
		
		
		void HandleRight()
		{
			HidePlayerName();

			if (ReadyBinding.Value)
				return;

			if (InspectUpgrade.Value)
			{
				UpdateUpgradeIndex(UpdateUpgradeMode.Right);
			}
			else
			{
				if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
				{
					if (ExtraCampaignGameModeData.GetLoadedCampaign() == ExtraCampaign.SummerVibesCampaign)
					{
						return;
					}
				}
				NextCar();
			}
		}

		/// <summary>
		/// Left and Right act as +1 and -1 steps in UpdateUpgradeIndex. The values of Up and Down
		/// only feed the step value that their branches do not read.
		/// </summary>
		enum UpdateUpgradeMode : int
		{
			SelectFirst= 0,
			Right = 1,
			Left = -1,
			Down = -2,
			Up = 2,
		}

		/// <summary>
		/// Static, so it is shared by all panels and outlives this instance. It is keyed by input
		/// user, written by SetPlayerCar and read by EnableView.
		/// </summary>
		public static readonly Dictionary<IInputUser, GameObject> LastCarSelectedDictionary = new AutoDictionary<IInputUser, GameObject>();
		
		/// <summary>
		/// _lastCarIndexIncrement starts at int.MaxValue, which is not negative, so before any car
		/// change the tween dispatches the right-going signal.
		/// </summary>
		private int _lastCarIndex = int.MaxValue;
		private int _lastCarIndexIncrement = int.MaxValue;

		/// <summary>
		/// Reset before the tween dispatches a new going signal, so only the latest direction is
		/// queued.
		/// </summary>
		private void ResetLockAnimatorsGoing()
		{
			VictoryLockAnimator.ResetTrigger(GoingLeftParam);
			VictoryLockAnimator.ResetTrigger(GoingRightParam);
		}

		private void ResetLockLeavingAnimators()
		{
			VictoryLockAnimator.ResetTrigger(LeavingLeft);
			VictoryLockAnimator.ResetTrigger(LeavingRight);
		}
		
		
		int _absoluteModelIndex = 0;

		/// <summary>
		/// Recycles one slot to the far side of the carousel. A positive increment moves the
		/// visible slot with the smallest world x right by the car count times 1100. Zero or a
		/// negative increment moves the slot with the largest x left by the same amount. Example
		/// with 5 cars: a shift is 5500 units.
		/// </summary>
		void MoveEdgeCar(int increment)
		{
			Transform carToMove = null;
			float limit;
			List<Transform> visibleCars = new List<Transform>();
			foreach (Transform model in CarModelContainer.transform)
			{
				if (model.gameObject.activeSelf)
				{
					visibleCars.Add(model);
				}
			}
			
			
			
			
			// Zero increment goes to the else branch, so UpdateCarModelContainer with increment 0
			// still moves the rightmost slot left.
			if (increment > 0)
			{
				limit = int.MaxValue;
				for (int i = 0; i < visibleCars.Count; i++)
				{
					if (visibleCars[i].position.x < limit)
					{
						carToMove = visibleCars[i];
						limit = visibleCars[i].position.x;
					}
				}
				
				if(carToMove != null)
				{
					RectTransform carModelRectTransform = carToMove.GetComponent<RectTransform>();
					Vector2 pos = carModelRectTransform.anchoredPosition;
					pos.x += 1100*_carGameObjectList.Count;
					carModelRectTransform.anchoredPosition = pos;
				}
				
			}
			else
			{
				limit = int.MinValue;
				for (int i = 0; i < visibleCars.Count; i++)
				{
					if (visibleCars[i].position.x > limit)
					{
						carToMove = visibleCars[i];
						limit = visibleCars[i].position.x;
					}
				}
				
				if(carToMove != null)
				{
					RectTransform carModelRectTransform = carToMove.GetComponent<RectTransform>();
					Vector2 pos = carModelRectTransform.anchoredPosition;
					pos.x -= 1100*_carGameObjectList.Count;
					carModelRectTransform.anchoredPosition = pos;
				}
				
			}
		}

		/// <summary>
		/// Subtracts the increment from the absolute index and moves the container to 1100 times
		/// it, so the next car (+1) shifts the container 1100 left. Example: index 0, increment +1,
		/// target x -1100. When not instant it also tweens the container there and schedules the
		/// unlock icon and condition text for the selected car.
		/// </summary>
		void UpdateCarModelContainer(bool instant = false, int increment = 0)
		{
			_absoluteModelIndex -= increment;
			Vector3 carContainerPosition = new Vector3(1100 * _absoluteModelIndex, 0, 0);

			// The edge slot is recycled before the tween starts, so the incoming side already has
			// a car to show.
			MoveEdgeCar(increment);

			if (instant)
			{
				CarModelContainer.transform.localPosition = carContainerPosition;
			}
			else
			{
				GameObject selectedCarObject = _carGameObjectList[CarIndex];
				CarModel selectedCarModel = _carModelDict[selectedCarObject];

				GameCompletionUtils.CarUnlockCondition condition = GameCompletionUtils.GetCarUnlockCondition(selectedCarModel.ItemId);

				Action localizeText = null;
				
				// Clears all icons after 0.1 seconds, and the switch below queues the chosen icon
				// with the same delay.
				EventProxy.InvokeLater(0.1f, () =>
				{
					TokenIcon.Value = false;
					GoldTrophyIcon.Value = false;
					ProTrophyIcon.Value = false;
				});

				switch (GameCompletionUtils.GetIconToUseUnlock(selectedCarModel.ItemId))
				{
					case CarModel.IconToUseUnlock.Token:
						EventProxy.InvokeLater(0.1f, () =>
						{
							TokenIcon.Value = true;
						});
						break;
					case CarModel.IconToUseUnlock.GoldenTrophy:
						EventProxy.InvokeLater(0.1f, () =>
						{
							GoldTrophyIcon.Value = true;
						});
						break;
					case CarModel.IconToUseUnlock.ProTrophy:
						EventProxy.InvokeLater(0.1f, () =>
						{
							ProTrophyIcon.Value = true;
						});
						break;
					case CarModel.IconToUseUnlock.None:
						EventProxy.InvokeLater(0.1f, () =>
						{
							TokenIcon.Value = false;
							GoldTrophyIcon.Value = false;
							ProTrophyIcon.Value = false;
						});
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}

				// The tween callback reads these fields when it fires, so a later call that sets
				// them again changes what an earlier, still-running tween dispatches.
				_leftToUse = VictoryGoingLeft;
				_righttoUse = VictoryGoingRight;
				
				// Each condition builds its text in a closure that runs later. Conditions not
				// listed leave localizeText null, so the condition label keeps its previous text.
				switch (condition)
				{
					case GameCompletionUtils.CarUnlockCondition.Currency:
						string localized = TextLocalization.Localize("car_locked_price_condition");
						var priceTounlock = GameCompletionUtils.GetCarUnlockingCost(selectedCarModel.ItemId);
						localizeText = () => { VictoryConditionBinding.Value = String.Format(localized, priceTounlock); };
					
						break;
					// The cup item id is replaced by the cup's localized name. If no cup is found,
					// the null passes into the format.
					case GameCompletionUtils.CarUnlockCondition.Victory:
						string localized2 = TextLocalization.Localize("car_locked_victory_condition");
						var cupToUnlock = GameCompletionUtils.GetCarUnlockingCup(selectedCarModel.ItemId);
					
						if (cupToUnlock != null)
						{
							var cupName = GameItemContainer.Instance.GetGameItem<Cup>(cupToUnlock).ItemName;
							cupToUnlock = cupName;

							cupToUnlock = TextLocalization.Localize(cupToUnlock);
						}
					
					
						localizeText = () => { VictoryConditionBinding.Value = String.Format(localized2, LocalizationManager.GetOrdinalSuffix(1), cupToUnlock); };
						break;
					case GameCompletionUtils.CarUnlockCondition.Custom:
						string keyToLocalize = GameCompletionUtils.GetCarUnlockCustomKey(selectedCarModel.ItemId);
						localizeText = () =>
						{
							VictoryConditionBinding.Value = TextLocalization.Localize(keyToLocalize);
						};
						break;
				}

				
				// Applies the condition text after 0.1 seconds and then passes the binding and car
				// id to OnChangedConditionLabel.
				if (localizeText != null)
				{
					EventProxy.InvokeLater(0.1f, () => {
						localizeText();
						OnChangedConditionLabel.SafeCall(VictoryConditionBinding, selectedCarModel.ItemId);
					});
				}

				bool hasDispatched = false;

				// Tweens the container over the manager's change time. Once ElapsedPercentage
				// passes PercentageToPlayIntro, the going signal fires once, chosen by the sign of
				// the last increment, and the per-call hasDispatched flag prevents repeats.
				Tweener carMove = CarModelContainer.transform.DOLocalMove(carContainerPosition, Manager.CarChangeAnimationTime);
				carMove.OnUpdate(() =>
				{
					if (carMove.ElapsedPercentage() > PercentageToPlayIntro && !hasDispatched)
					{
						hasDispatched = true;
						ResetLockAnimatorsGoing();
						if (_lastCarIndexIncrement < 0)
						{
							_leftToUse.Value.Dispatch();
						}
						else
						{
							_righttoUse.Value.Dispatch();
						}
					}
				});
				
			}
		}

		public Action<PropertyBinding<string>, string> OnChangedConditionLabel; 
		
		
		private PropertyBinding<Signal> _leftToUse;
		private PropertyBinding<Signal> _righttoUse;
		
		/// <summary>
		/// Does nothing with 0 or 1 car. CarIndex is updated before the container, the mode data
		/// and the bindings read it. The inspect hint follows whether the new car is locked.
		/// </summary>
		void IncrementCarSelection(int increment)
		{
			if (_carGameObjectList.Count <= 1)
				return;

			int carToSelect = CarIndex + increment;

			// Wraps at both ends. Example with 5 cars: index 0 minus 1 gives 4, and index 4 plus 1
			// gives 0.
			if (carToSelect < 0)
				carToSelect = _carGameObjectList.Count - 1;

			if (carToSelect > _carGameObjectList.Count - 1)
				carToSelect = 0;

			CarIndex = carToSelect;
			// This sets the hint from the lock state only, not from AvailableUpgradesCount.
			ShowInspectButton = !IsLockedGameObject(_carGameObjectList[CarIndex]);
			_lastCarIndex = CarIndex;
			_lastCarIndexIncrement = increment;

			ResetLockLeavingAnimators();

			if (increment < 0)
			{
				VictoryLeavingLeft.Value.Dispatch();
			}
			else
			{
				VictoryLeavingRight.Value.Dispatch();
			}

			UpdateCarModelContainer(increment:increment);
			SetPlayerCar();
			UpdateBindings();
			UpdateRightArrow(RightArrowToggle);
			UpdateLeftArrow(LeftArrowToggle);
			PropertyBinding<Signal> signalToDispatch = increment < 0 ? LeftArrowTrigger : RightArrowTrigger;
			signalToDispatch.Value.Dispatch();
		}

        void PreviousCar()
		{
			IncrementCarSelection(-1);
		}

		void NextCar()
		{
			IncrementCarSelection(1);
		}

		/// <summary>
		/// Ignored in endurance selection, on a locked car, and while the grid is open. Otherwise
		/// it hides the inspect and select hints and reports the player ready to the manager. The
		/// car-specific sound plays only when the player was not already ready. A missing sound
		/// group logs a warning instead of playing.
		/// </summary>
		public void HandleSubmit()
		{
			
			if (IsEnduranceUpgradeSelection())
			{
				return;
			}

			HidePlayerName();

			if (IsLockedGameObject(_carGameObjectList[CarIndex]))
			{
				return;
			}
			
			if (InspectUpgrade.Value)
			{
				return;
			}
			
			
			ShowInspectButton = false;
			ShowSelectButton = false;
			
			Manager.OnPlayerReadyStatusChanged(_playerNumber, true);
			
			InspectUpgrade.Value = false;
			// Checked before ReadyBinding is raised, so a repeated submit does not replay the
			// sound.
			if (!ReadyBinding.Value)
			{
				if (!DoctorAudio.HasRegisteredSoundGroup("sfx_ui_race_totalscoreshine_" + _carModelDict[_carGameObjectList[CarIndex]].ItemName))
				{
					Debug.LogWarning("sfx_ui_race_totalscoreshine_" + _carModelDict[_carGameObjectList[CarIndex]].ItemName + " not found at DoctorAudio.");
				}
				else
				{
					DoctorAudio.Play2D("sfx_ui_race_totalscoreshine_" + _carModelDict[_carGameObjectList[CarIndex]].ItemName);
				}

			}
			ReadyBinding.Value = true;
		}

		/// <summary>
		/// Works in three stages: close the grid if open, leave the screen if not ready, otherwise
		/// clear ready and restore the hints. It is ignored during endurance selection.
		/// </summary>
		public void HandleCancel()
		{
			if (IsEnduranceUpgradeSelection())
			{
				return;
			}
			HidePlayerName();

			if (InspectUpgrade.Value)
			{
				
				ToggleUpgrades();
			}
			else if (!ReadyBinding.Value)
			{
				UIStateManager.ShowPrevious();
			}
			else
			{
				Manager.OnPlayerReadyStatusChanged(_playerNumber, false);
				ReadyBinding.Value = false;
				ShowInspectButton = AvailableUpgradesCount > 0;
				ShowSelectButton = true;
			}
		}

		public void HideAllActions()
		{
			ShowBackButton = false;
			ShowInspectButton = false;
			ShowSelectButton = false;
		}

		/// <summary>
		/// Skipped when PlayerCars has no entry for this player. Example: a Count of 1 with
		/// _playerNumber 1. Otherwise it writes the selected car's item id into the shared mode
		/// data and remembers the object for this user.
		/// </summary>
		void SetPlayerCar()
		{			
			// PlayerCars is indexed by player number, so it must already hold one entry per
			// player.
			if (StaticData.GameModeData.PlayerCars.Count - 1 < _playerNumber)
				return;

			CarColorDataList.Instance.RefreshColorIndex(_carGameObjectList[CarIndex].transform, InputHandler.Instance.Players[_playerNumber].User);
			
			StaticData.GameModeData.PlayerCars[_playerNumber] = _carModelDict[_carGameObjectList[CarIndex]].ItemId;
			
			_lastSelectedCarGameObject = _carGameObjectList[CarIndex];

			if (LastCarSelectedDictionary.ContainsKey(_playerInput.InputHandler.User))
			{
				LastCarSelectedDictionary[_playerInput.InputHandler.User] = _lastSelectedCarGameObject;
			}
			else
			{
				LastCarSelectedDictionary.Add(_playerInput.InputHandler.User, _lastSelectedCarGameObject);
			}
		}
		
		void UpdateRightArrow(PropertyBinding<bool> arrowToggle)
		{
			arrowToggle.Value = true;
		}

		void UpdateLeftArrow(PropertyBinding<bool> arrowToggle)
		{
			arrowToggle.Value = true;
		}

		void DisableSideArrows()
		{
			LeftArrowToggle.Value = false;
			RightArrowToggle.Value = false;
		}

		void DisableBothArrows()
		{
			UpArrowToggle.Value = false;
			DownArrowToggle.Value = false;
		}

		/// <summary>
		/// An object missing from the dictionary counts as locked. In ExtraCampaign a car is locked
		/// unless the campaign uses a custom car list, and ownership is not checked. A live trials
		/// custom list unlocks every car. Otherwise the profile decides.
		/// </summary>
		public bool IsLockedGameObject(GameObject obj)
		{
			if (!_carModelDict.ContainsKey(obj))
			{
				return true;
			}

			CarModel carModel = _carModelDict[obj];

			// The custom car list check replaces the ownership check, so an owned car can still be
			// locked here.
			if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
			{
				return !ExtraCampaignGameModeData.GetInstance().IsUsingCustomCarList;

			}
			else
			{
				LiveTrialsGameModeData lt = StaticData.GameModeData as LiveTrialsGameModeData;
				if (lt != null && lt.IsUsingCustomCarList)
				{
					return false;
				}
			}

			return !UserProfilePersistence.Instance.HasUnlockedCar(carModel);
		}

		bool IsCurrentCarLocked()
		{
			return IsLockedGameObject(_carGameObjectList[CarIndex]);
		}

		/// <summary>
		/// Recomputes everything shown for the selected car. A locked car updates only
		/// AvailableToggle and returns, so the other texts and fills keep the last unlocked car's
		/// values. Otherwise it sets the colours for the mode, the name, the description, the
		/// position text and all five stats.
		/// </summary>
		void UpdateBindings()
		{
			AvailableToggle.Value = !IsCurrentCarLocked();

			// The early return also skips ForceUpdateFillBindings, so the fill views are not
			// notified.
			if (!AvailableToggle.Value)
			{
				return;
			}


			switch (Data.StaticData.GameModeData.Mode)
			{
				case EGameMode.None:
					break;
				case EGameMode.Campaign:
					UpgradeBarColor.Value = RegularUpgradeBarColor;
					UpgradeInspectColor.Value = RegularInspectUpgradeColor;
					break;
				case EGameMode.LiveTrials:
					if (Data.StaticData.GameModeData.OverrideUpgrade)
					{
						UpgradeBarColor.Value = SpecialUpgradeBarColor;
						UpgradeInspectColor.Value = SpecialUpgradeBarColor;
					}
					else
					{
						UpgradeBarColor.Value = RegularUpgradeBarColor;
						UpgradeInspectColor.Value = RegularInspectUpgradeColor;
					}
					
					break;
				case EGameMode.Tournament:
					UpgradeBarColor.Value = SpecialUpgradeBarColor;
					UpgradeInspectColor.Value = SpecialUpgradeBarColor;
					break;
				case EGameMode.Endurance:
					UpgradeBarColor.Value = EnduranceInspectUpgradeColor;
					UpgradeEnduranceColor.Value = EnduranceInspectUpgradeColor;
					break;
				case EGameMode.ExtraCampaign:
					if (Data.StaticData.GameModeData.OverrideUpgrade)
					{
						UpgradeBarColor.Value = SpecialUpgradeBarColor;
						UpgradeInspectColor.Value = SpecialUpgradeBarColor;
					}
					else
					{
						UpgradeBarColor.Value = RegularUpgradeBarColor;
						UpgradeInspectColor.Value = RegularInspectUpgradeColor;
					}
					
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			
			GameObject selectedCarObject = _carGameObjectList[CarIndex];
			CarModel selectedCarModel = _carModelDict[selectedCarObject];

			Name.Value = TextLocalization.Localize(string.Format("{0}_name", selectedCarModel.Name));
			Info.Value = TextLocalization.Localize(string.Format("{0}_description", selectedCarModel.Name));
			// One-based position. Example: CarIndex 2 of 8 cars shows "3 / 8".
			Amount.Value = String.Format("{0} / {1}", CarIndex+1, _carGameObjectList.Count);

			float currentValue = GetTotalUpgradedValue(UpgradeType.MaxSpeed);
			
			float speed = selectedCarModel.MaxSpeedInKPH + currentValue;
			if (UserProfilePersistence.Instance.UserProfile.FavoriteSpeedUnity == SpeedConverterUtils.SpeedUnity.MilesPerHour)
			{
				speed = SpeedConverterUtils.ConvertSpeed(SpeedConverterUtils.SpeedUnity.KilometersPerHour, SpeedConverterUtils.SpeedUnity.MilesPerHour, speed);
			}
			
			// The shown speed is base plus installed MaxSpeed upgrades, converted to miles per
			// hour if the profile prefers it, multiplied by 0.55 and rounded up. Example in
			// kilometres per hour: 200 gives 110. The unit suffix comes from the lowercased enum
			// name plus "_abbreviation".
			FillSpeedBinding.Value.Stat = Mathf.CeilToInt(speed * 0.55f) + TextLocalization.Localize(UserProfilePersistence.Instance.UserProfile.FavoriteSpeedUnity.ToString().ToLower() + "_abbreviation");
			
			float accelerationValue = GetTotalUpgradedValue(UpgradeType.CarAcceleration);
			float acceleration = CarModelUtils.GetZeroTo100(selectedCarModel, Manager.PlayerCarData.GearCurve, accelerationValue);

			string time;
			if (UserProfilePersistence.Instance.UserProfile.FavoriteSpeedUnity == SpeedConverterUtils.SpeedUnity.MilesPerHour)
			{
				time = acceleration.ToString("0.#") + TextLocalization.Localize("time_to_60mph");
			}
			else
			{
				time = acceleration.ToString("0.#") + TextLocalization.Localize("time_to_100kph");
			}
			
			FillAccelerationBinding.Value.Stat = time;
			SetSpeedFill(selectedCarModel);
			SetAccelerationFill(selectedCarModel);
			SetHandlingFill(selectedCarModel);
			SetNitroFill(selectedCarModel);
			SetFuelFill(selectedCarModel);
			// These three stats show FillSum times ten with one decimal. Example: FillSum 0.75
			// shows "7.5". The setters above must run first so FillSum is current.
			FillHandlingBinding.Value.Stat = (FillHandlingBinding.Value.FillSum * 10).ToString("N1");
			FillFuelBinding.Value.Stat = (FillFuelBinding.Value.FillSum * 10).ToString("N1");
			FillNitroBinding.Value.Stat = (FillNitroBinding.Value.FillSum * 10).ToString("N1");

			ForceUpdateFillBindings();
		}

		/// <summary>
		/// Fill is the base stat within the manager's range, and FillSum adds the installed upgrade
		/// total. The four setters below follow the same pattern for their stats.
		/// </summary>
		private void SetFuelFill(CarModel selectedCarModel)
		{
			float currentValue = GetTotalUpgradedValue(UpgradeType.MaxFuel);
			
			FillFuelBinding.Value.Fill = Mathf.InverseLerp(Manager.FillFuel.Min, Manager.FillFuel.Max, selectedCarModel.TankCapacity);
			FillFuelBinding.Value.FillSum = Mathf.InverseLerp(Manager.FillFuel.Min, Manager.FillFuel.Max, selectedCarModel.TankCapacity + currentValue);
		}
		
		private void SetNitroFill(CarModel selectedCarModel)
		{
			float currentValue = GetTotalUpgradedValue(UpgradeType.NitroMaxSpeed);
			
			FillNitroBinding.Value.Fill = Mathf.InverseLerp(Manager.FillNitro.Min, Manager.FillNitro.Max, selectedCarModel.NitroData.MaxSpeedBuffInKPH);
			FillNitroBinding.Value.FillSum = Mathf.InverseLerp(Manager.FillNitro.Min, Manager.FillNitro.Max, selectedCarModel.NitroData.MaxSpeedBuffInKPH + currentValue);
		}

		void SetHandlingFill(CarModel selectedCarModel)
		{
			float currentValue = GetTotalUpgradedValue(UpgradeType.Steering);
			FillHandlingBinding.Value.Fill = Mathf.InverseLerp(Manager.FillHandling.Min, Manager.FillHandling.Max, selectedCarModel.TurningStrength);
			FillHandlingBinding.Value.FillSum = Mathf.InverseLerp(Manager.FillHandling.Min, Manager.FillHandling.Max, selectedCarModel.TurningStrength + currentValue);
		}

		void SetAccelerationFill(CarModel selectedCarModel)
		{
			float currentValue = GetTotalUpgradedValue(UpgradeType.CarAcceleration);
			FillAccelerationBinding.Value.Fill = Mathf.InverseLerp(Manager.FillAcceleration.Min, Manager.FillAcceleration.Max, selectedCarModel.ZeroToMaxSpeedInSeconds);
			FillAccelerationBinding.Value.FillSum = Mathf.InverseLerp(Manager.FillAcceleration.Min, Manager.FillAcceleration.Max, selectedCarModel.ZeroToMaxSpeedInSeconds + currentValue);
		}

		void SetSpeedFill(CarModel selectedCarModel)
		{
			float currentValue = GetTotalUpgradedValue(UpgradeType.MaxSpeed);
			FillSpeedBinding.Value.Fill = Mathf.InverseLerp(Manager.FillSpeed.Min, Manager.FillSpeed.Max, selectedCarModel.MaxSpeedInKPH);
			FillSpeedBinding.Value.FillSum = Mathf.InverseLerp(Manager.FillSpeed.Min, Manager.FillSpeed.Max, selectedCarModel.MaxSpeedInKPH + currentValue);
		}

		/// <summary>
		/// Maps a value to a rating key by ascending thresholds, each inclusive. Example with Low 3
		/// and Medium 6: 4 is above Low and at most Medium, so it gives "medium".
		/// </summary>
		string GetLocalizedStatValue(float max)
		{
			string key;
			if (max <= Manager.VeryLow)
				key = "very_low";
			else if (max <= Manager.Low)
				key = "low";
			else if (max <= Manager.Medium)
				key = "medium";
			else if (max <= Manager.High)
				key = "high";
			else
				key = "very_high";

			return TextLocalization.Localize(key);
		}

		/// <summary>
		/// The isRight flag separates the two halves of a shared keyboard. The right-side version
		/// is ignored from a left-side keyboard and the plain version from a right-side one, and
		/// other devices pass either. The grid then opens or closes unless the player has no
		/// upgrades, the car is locked, or the player is ready.
		/// </summary>
		public void ToggleUpgrades(bool isRight = false)
		{
			if (isRight)
			{
				KeyboardDevice kd = _playerInput.Device as KeyboardDevice;
				if (kd != null && kd.Side == EKeyboardSide.Left)
					return;
			}
			else
			{
				KeyboardDevice kd = _playerInput.Device as KeyboardDevice;
				if (kd != null && kd.Side == EKeyboardSide.Right)
					return;
			}
			
			
			// Runs before the early returns, so even a refused toggle clears the upgrade previews.
			HideAllUpgradeFill();

			if (AvailableUpgradesCount == 0)
			{
				return;
			}

			if (IsCurrentCarLocked())
			{
				return;
			}

			if (ReadyBinding.Value)
				return;

			// Special styling applies in Tournament or whenever the mode overrides upgrades.
			SpecialUpgrade.Value = Data.StaticData.GameModeData.Mode == EGameMode.Tournament || Data.StaticData.GameModeData.OverrideUpgrade;

			InspectUpgrade.Value = !InspectUpgrade.Value;

			ToggleUpgradeMouseControls();

			if (InspectUpgrade.Value)
			{
				HidePlayerName();
				UpdateUpgradeIndex(UpdateUpgradeMode.SelectFirst);
				
				
				ShowInspectButton = false;
				ShowSelectButton = false;
			}
			else
			{
				foreach (var upgrade in UpgradeViewModelList)
				{
					if (upgrade.gameObject.activeInHierarchy)
					{
						upgrade.ResetAllNormalTriggers();
						upgrade.Normal.Value.Dispatch();	
					}
				}
				
				ShowInspectButton = true;
				ShowSelectButton = true;
			}

			// Tournament overwrites both counts by difficulty (Easy 1, Medium 2, Hard 3) after the
			// toggle, so the text below uses these values.
			var td = Data.StaticData.GameModeData as TournamentGameModeData;
			if (td != null)
			{
				switch (td.Difficulty)
				{
					case UserProfile.ETournamentMode.Easy:
						AvailableUpgradesCount = 1;
						_shownUpgradesCount = 1;
						break;
					case UserProfile.ETournamentMode.Medium:
						AvailableUpgradesCount = 2;
						_shownUpgradesCount = 2;
						break;
					case UserProfile.ETournamentMode.Hard:
						AvailableUpgradesCount = 3;
						_shownUpgradesCount = 3;
						break;
				}
			}
			
			LiveTrialsGameModeData ltModeData = Data.StaticData.GameModeData as LiveTrialsGameModeData;
			
			if (ltModeData != null && ltModeData.OverrideUpgrade)
			{
				string localized = TextLocalization.Localize("x_upgrades_installed");
				UpgradeInspectTextBinding.Value = String.Format(localized,
					ltModeData.GetPlayerCarUpgrades(_playerInput.InputHandler.User).ToList().Count);
			}
			else
			{
				string localized = TextLocalization.Localize("x_of_y_upgrades_installed");
				UpgradeInspectTextBinding.Value = String.Format(localized, AvailableUpgradesCount, _shownUpgradesCount);
			}
			
			// ExtraCampaign writes the text last, replacing whichever text the branch above chose.
			if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
			{
				string localized = TextLocalization.Localize("x_upgrades_installed");
				UpgradeInspectTextBinding.Value = String.Format(localized,
					ExtraCampaignGameModeData.GetInstance().GetPlayerCarUpgrades(_playerInput.InputHandler.User).ToList().Count);
			}
		}

		/// <summary>
		/// The mouse inspect button is hidden while the grid is open and shown when it is closed.
		/// Without a button assigned, this does nothing.
		/// </summary>
		void ToggleUpgradeMouseControls()
		{
			if (InspectUpgradeMouseButton == null)
				return;

			InspectUpgradeMouseButton.gameObject.SetActive(!InspectUpgrade.Value);
		}

		void ForceCloseUpgrades()
		{
			if (InspectUpgrade.Value)
			{
				ToggleUpgrades();
			}
		}

		/// <summary>
		/// A mouse click on the car closes an open grid; otherwise it submits like the confirm
		/// input.
		/// </summary>
		public void ClickCar()
		{
			if (InspectUpgrade.Value)
			{
				ToggleUpgrades();
			}
			else
			{
				HandleSubmit();
			}
		}

		/// <summary>
		/// Closes the grid first so the click changes the car instead of the highlight. It does not
		/// consult ReadyBinding or the campaign checks that HandleLeft applies.
		/// </summary>
		public void LeftArrowClick()
		{
			ForceCloseUpgrades();
			PreviousCar();
		}

		public void RightArrowClick()
		{
			ForceCloseUpgrades();
			NextCar();
		}

		public void UpArrowClick()
		{
			if (!InspectUpgrade.Value && CarColorDataList.Instance != null && !IsLockedGameObject(_carGameObjectList[CarIndex]))
			{
				CarColorDataList.Instance.SetToNextColor(_carGameObjectList[CarIndex].transform, InputHandler.Instance.Players[_playerNumber].User, true);
				UpArrowTrigger.Value.Dispatch();
			}
		}

		public void DownArrowClick()
		{
			if (!InspectUpgrade.Value && CarColorDataList.Instance != null && !IsLockedGameObject(_carGameObjectList[CarIndex]))
			{
				CarColorDataList.Instance.SetToNextColor(_carGameObjectList[CarIndex].transform, InputHandler.Instance.Players[_playerNumber].User, false);
				DownArrowTrigger.Value.Dispatch();
			}
		}

		/// <summary>
		/// Finds the clicked cell by object name and ignores upgrades the player does not have.
		/// Every owned cell is reset to normal, UpgradeIndex moves to the clicked cell, and the
		/// highlight, arrow, preview fill and description follow it.
		/// </summary>
		public void SelectUpgradeClick(GameObject upgradeGameObject)
		{
			CarSelectionUpgradeViewModel upgradeViewModel =
				UpgradeViewModelList.Find((x) => { return x.gameObject.name == upgradeGameObject.name; });

			if (!HasUpgrade(upgradeViewModel.gameObject.name))
			{
				return;
			}
			
			for (int i = 0; i < UpgradeViewModelList.Count; i++)
			{
				CarSelectionUpgradeViewModel viewModel = UpgradeViewModelList[i];
				// Cells for upgrades the player lacks keep their current state, such as disabled.
				if (!HasUpgrade(viewModel.gameObject.name))
				{
					continue;
				}
				viewModel.ResetAllNormalTriggers();
				viewModel.Normal.Value.Dispatch();

				if (upgradeViewModel == viewModel)
				{
					_lastUpgradeIndex = UpgradeIndex;
					UpgradeIndex = i;
				}
			}

			upgradeViewModel.Highlighted.Value.Dispatch();
			
			if (UpgradeDescriptionArrow != null)
			{
				UpgradeDescriptionArrow.Follow(upgradeViewModel.GetComponent<RectTransform>());
			}
			
			ShowUpgradeFill();
			UpdateUpgradeDescTexts();
		}

		/// <summary>
		/// Sums the values of the given type over every cell whose upgrade the player has, hidden
		/// cells included. Example: owned upgrades with MaxSpeed +5 and +10 give 15. HasUpgrade
		/// rebuilds the player's list once per cell.
		/// </summary>
		public float GetTotalUpgradedValue(UpgradeType upgradeType)
		{
			float currentValue = 0;
			for (int i = 0; i < UpgradeViewModelList.Count; i++)
			{
				if (HasUpgrade(UpgradeViewModelList[i].UpgradeItem.ItemId))
				{
					foreach (var value in UpgradeViewModelList[i].UpgradeItem.UpgradeNumbers)
					{
						if (value.Type == upgradeType)
						{
							currentValue += value.Value;
						}
					}
				}
			}

			return currentValue;
		}

		/// <summary>
		/// Restores the filtered car list first, so the next OnEnable starts from the full set. The
		/// input delegates are cleared by assignment, which drops every handler on them, including
		/// the endurance panel's left and right handlers.
		/// </summary>
		void OnDisable()
		{
			
			RestoreCarSelection();
			if (_playerInput == null)
				return;

			// Assigning null rather than using -= means EnableView can add its handlers again
			// without piling up duplicates.
			_playerInput.OnLeft = null;
			_playerInput.OnRight = null;
			_playerInput.OnUp = null;
			_playerInput.OnDown = null;
			_playerInput.OnInspectUpgrade = null;
			
			InputHandler.Instance.OnFocusedDeviceTypeChanged -= OnFocusedDeviceTypeChanged;

		}

		/// <summary>
		/// True outside ExtraCampaign. Inside ExtraCampaign it is true unless the rookie campaign
		/// is loaded.
		/// </summary>
		public void SetRookieHud()
		{
			if (StaticData.SelectedGameMode != EGameMode.ExtraCampaign)
			{
				RookieHud.Value = true;
			}
			else
			{
				RookieHud.Value = ExtraCampaignGameModeData.GetLoadedCampaign() !=
				                     ExtraCampaign.RookieModeCampaign;
			}

		}
	}
}
