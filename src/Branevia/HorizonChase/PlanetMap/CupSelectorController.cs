/*
 * Drives cup selection on the campaign globe. Each frame it reads menu input and moves the current
 * cup index by bumpers, by D-pad neighbours, or by tracking which cup is nearest the free-look
 * point. Each choice is shown through the cup's view bindings, its arrow targets and the world
 * animator's campaign integer. Setup runs in two phases called from outside: BeforeProfileStart
 * maps each cup container to its GlobeCupAngle and GlobeArrowTargets, and AfterProfileStart binds
 * the views once the profile is ready. Selecting a cup sets GlobeState.InsideCup, stores the cup
 * in StaticData, zooms in and switches UI states, and ZoomOut reverses this.
 */
using Branevia.DataStructures;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.Sound;
using System.Collections;
using System.Collections.Generic;
using com.branevia.retroracers.model.item.game.cup;
using Branevia.UI.Base;
using Branevia.Util;
using InControl;
using UnityEngine;
using UnityEngine.UI;

namespace Branevia.HorizonChase.PlanetMap
{
    public class CupSelectorController : MonoBehaviour
    {
        /// <summary>
        /// Pairs a cup container in the scene with its view model. AfterProfileStart fills View
        /// from the container's children.
        /// </summary>
        [System.Serializable]
        public class CupData
        {
            public GameObject ContainerGameObject;
            public CupViewModel View;
        }

        /// <summary>
        /// Static handle set in Awake, so the instance that awoke last is the one other code
        /// reaches.
        /// </summary>
        public static CupSelectorController Instance;

        public CitySelectorController CitySelector;

        /// <summary>
        /// Index into CupDataList. Every lookup of the current cup goes through it, so it must stay
        /// within 0..Count-1 whenever it is read.
        /// </summary>
        [ReadOnly] private int _currentCupIndex;
        public int CurrentCupIndex
        {
            get
            {
                return _currentCupIndex;
            }
            // Outside ExtraCampaign mode, every assignment is copied to
            // StaticData.LastSelectedCupAnimIndex, intermediate ones included. For example,
            // NextCup with 4 cups at index 3 writes 4 and then 0.
            set
            {
                _currentCupIndex = value;
                if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
                {
                    return;
                }
                StaticData.LastSelectedCupAnimIndex = _currentCupIndex;
            }
        }

        /// <summary>
        /// Distance from the free-look point to the current cup container's first child, kept by
        /// Update in free mode. It is set to Infinity when another cup becomes closest and to 0
        /// when the point moves nearer.
        /// </summary>
        [ReadOnly] public float CurrentCupDistance;
        /// <summary>
        /// Index of the cup view nearest the free-look point. Update recomputes it in free mode and
        /// SnapToClosestCup commits it. It starts at 0.
        /// </summary>
        [ReadOnly] public int ClosestCupIndex;
        
        /// <summary>
        /// Per-frame copies of each input's WasPressed. They are overwritten only on frames that
        /// get past Update's blocking checks.
        /// </summary>
        private bool _leftBumperPressed,
                     _rightBumperPressed,
                     _leftDPadPressed,
                     _rightDPadPressed,
                     _upDPadPressed,
                     _downDPadPressed;

        [Header("Free Control")]
        public GlobeFreeModeControl FreeControl;

        public List<CupData> CupDataList = new List<CupData>();

        /// <summary>
        /// Index of the cup last snapped to. SnapToCupByAngle compares it with CurrentCupIndex to
        /// choose between re-snapping to the current cup and following the globe angle.
        /// </summary>
        private int _lastSnappedCity;

        /// <summary>
        /// Both lookups are keyed by cup container and rebuilt in BeforeProfileStart.
        /// _cityAngleDictionary is a plain Dictionary, so Update throws KeyNotFoundException for a
        /// container added to CupDataList after that call.
        /// </summary>
        private Dictionary<GameObject, GlobeCupAngle> _cityAngleDictionary = new Dictionary<GameObject, GlobeCupAngle>();
        private Dictionary<GameObject, GlobeArrowTargets> _cupArrowsDictionary = new AutoDictionary<GameObject, GlobeArrowTargets>();

        [Header("Delays")]
        public float ZoomDelay;
        public float UnpressDelay;

        /// <summary>
        /// Handles to running coroutines, kept so that a new press stops the previous run before
        /// starting another.
        /// </summary>
        private Coroutine _zoomCoroutine,
                          _unpressCoroutine,
                          _unavailablePressed;

        /// <summary>
        /// When true, Update ignores all input. OnBeforeViewStateChange sets it and
        /// TryToUnlockMovement clears it.
        /// </summary>
        private bool _blockMovement;

        /// <summary>
        /// UI states in which globe input is allowed. Any other state blocks movement.
        /// </summary>
        private readonly List<string> AllowedPlanetControlStates = new List<string>{"CAMPAIGN", "ROOKIE_CAMPAIGN"};

        /// <summary>
        /// Subscriptions are made once per instance, not per enable, so state changes are tracked
        /// even while the component is disabled.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            UIManager.Instance.OnBeforeViewStateChange += OnBeforeViewStateChange;
            UIStateManager.OnAfterDisableLayer += OnAfterDisableLayer;
        }

        /// <summary>
        /// Fires when a UI layer closes. Movement may resume only when no layer above the base
        /// remains (top layer 0) and a campaign state is active.
        /// </summary>
        private void OnAfterDisableLayer(int layer) {
            if (UIStateManager.GetTopActiveLayer() == 0) {
                TryToUnlockMovement();
            }
        }
        
        private void OnDestroy()
        {
            UIManager.Instance.OnBeforeViewStateChange -= OnBeforeViewStateChange;
        }
        
        /// <summary>
        /// Recomputed on every state change. For example, OnSelect's switch to CAMPAIGN_TRANSITION
        /// sets it to true, and ContinueZoomOut's switch back to CAMPAIGN or ROOKIE_CAMPAIGN clears
        /// it.
        /// </summary>
        private void OnBeforeViewStateChange(string previousState, string newState, int layer, object context)
        {
            _blockMovement = !(AllowedPlanetControlStates.Contains(newState));
        }

        /// <summary>
        /// Waits three frames so UI state can settle. It then unblocks only if no overlay layer is
        /// open and one of the allowed states is active, and blocks in every other case.
        /// </summary>
        private IEnumerator SetBlockMovementDelayed()
        {
            yield return null;
            yield return null;
            yield return null;
            
            if (UIStateManager.GetTopActiveLayer() == 0)
            {
                foreach (var state in AllowedPlanetControlStates)
                {
                    if (UIStateManager.IsStateActive(state))
                    {
                        _blockMovement = false;
                        yield break;
                    }   
                }
            }
        
            _blockMovement = true;
        }

        private void TryToUnlockMovement()
        {
            if (!UIStateManager.IsStateActive("CAMPAIGN") && !UIStateManager.IsStateActive("ROOKIE_CAMPAIGN"))
            {
                return;
            }

            _blockMovement = false;
        }

        /// <summary>
        /// Rebuilds both lookups from CupDataList. The true argument makes GetComponentInChildren
        /// search inactive children too, so hidden cups still resolve. The first loop's
        /// Dictionary.Add throws if two entries share a container.
        /// </summary>
        public void BeforeProfileStart()
        {
            _cityAngleDictionary.Clear();

            for (int i = 0; i < CupDataList.Count; i++)
            {
                CupData data = CupDataList[i];
                _cityAngleDictionary.Add(data.ContainerGameObject, data.ContainerGameObject.transform.GetComponentInChildren<GlobeCupAngle>(true));
            }

            _cupArrowsDictionary.Clear();
            for (int i = 0; i < CupDataList.Count; i++)
            {
                CupData data = CupDataList[i];
                _cupArrowsDictionary.Add(data.ContainerGameObject, data.ContainerGameObject.transform.GetComponentInChildren<GlobeArrowTargets>(true));
            }
        }

        /// <summary>
        /// Refreshes one cup view per frame to spread the work, waiting one frame before the first
        /// cup as well.
        /// </summary>
        private IEnumerator UpdateCompletedStatus()
        {
            foreach (CupData cityData in CupDataList)
            {
                yield return null;
                cityData.View.UpdateCompletedStatus();
            }
        }

        /// <summary>
        /// Requires BeforeProfileStart and a loaded profile. It binds each View from its
        /// container's inactive-inclusive children, marks it available, and starts a status refresh
        /// coroutine inside the loop, so one run over the whole list is started per cup.
        /// </summary>
        public void AfterProfileStart()
        {
            ResetState();

            foreach (CupData data in CupDataList)
            {
                data.View = data.ContainerGameObject.GetComponentInChildren<CupViewModel>(true);
                data.View.AvailableBinding.Value = true;
                EventProxy.StartCoroutine(UpdateCompletedStatus());
            }
        }

        /// <summary>
        /// Each enable clears the globe flags and silently re-selects the cup stored in
        /// StaticData.LastSelectedCup, so returning to the map restores the last choice.
        /// </summary>
        private void OnEnable()
        {
            ResetState();
            
            if (StaticData.LastSelectedCup != null)
            {
                SelectAndSnapToCup(StaticData.LastSelectedCup, false);
            }

            EventProxy.StartCoroutine(UpdateCompletedStatus());
        }

        private void ResetState()
        {
            GlobeState.Instance.ResetState();
        }

        /// <summary>
        /// Selects and frames index 0. It does nothing if the list is null or empty.
        /// </summary>
        private void SelectAndSnapToFirstCup()
        {
            if (CupDataList == null)
            {
                return;
            }

            if (CupDataList.Count == 0)
            {
                return;
            }

            var cupIndex = 0;
            _lastSnappedCity = cupIndex;
            CurrentCupIndex = cupIndex;
            SetSelectedCup(CupDataList[cupIndex].View, true);
            SetCameraPositon(cupIndex);
        }

        /// <summary>
        /// Any of these checks skips the whole frame, free-mode tracking included: movement
        /// blocked, inside a cup, input blocked globally, or an overlay layer open.
        /// </summary>
        private void Update()
        {
            if (_blockMovement)
                return;

            if (GlobeState.Instance.InsideCup)
                return;

            if (InputHandler.IsInputBlocked || UIStateManager.GetTopActiveLayer() > 0)
            {
                return;
            }

            MenuInputActions lInputActions = InputHandler.Instance.FocusedMenuInputActions;
            _leftDPadPressed = lInputActions.DigitalLeft.WasPressed;
            _rightDPadPressed = lInputActions.DigitalRight.WasPressed;
            _upDPadPressed = lInputActions.DigitalUp.WasPressed;
            _downDPadPressed = lInputActions.DigitalDown.WasPressed;
            
            _leftBumperPressed = lInputActions.LeftShoulder.WasPressed;
            _rightBumperPressed = lInputActions.RightShoulder.WasPressed;

            // Bumpers step through list order with wrap-around. If both fire in one frame,
            // PreviousCup then NextCup leaves the index where it started.
            if(_leftBumperPressed)
                PreviousCup();

            if(_rightBumperPressed) 
                NextCup();

            // D-pad targets come from the current cup's GlobeCupAngle. Several directions pressed
            // in one frame apply in turn, each from the index the previous one left.
            if (_rightDPadPressed) {
                var cupTransform = _cityAngleDictionary[CupDataList[CurrentCupIndex].ContainerGameObject].DPadTargets.Right;
                SnapToCupByDPad(cupTransform);
            }

            if (_leftDPadPressed) {
                var cupTransform = _cityAngleDictionary[CupDataList[CurrentCupIndex].ContainerGameObject].DPadTargets.Left;
                SnapToCupByDPad(cupTransform);
            }

            if(_upDPadPressed) {
                var cupTransform = _cityAngleDictionary[CupDataList[CurrentCupIndex].ContainerGameObject].DPadTargets.Up;
                SnapToCupByDPad(cupTransform);
            }

            if(_downDPadPressed) {
                var cupTransform = _cityAngleDictionary[CupDataList[CurrentCupIndex].ContainerGameObject].DPadTargets.Down;
                SnapToCupByDPad(cupTransform);
            }

            // Proximity tracking below runs only in free-look mode. Every snap calls
            // SetCameraPositon, which turns free mode off.
            if (!FreeControl.FreeModeEnabled)
            {
                return;
            }

            //Snapping
            float shortestDistance = Mathf.Infinity;
            // Only a strictly shorter distance replaces the closest, so ties keep the earlier
            // index. The reset test uses the running closest index, not the final one. For
            // example, with current index 2 and cup 2 nearest, cups 0 and 1 are reset but cup 2
            // and later ones are not.
            ClosestCupIndex = 0;
            for (int i = 0; i < CupDataList.Count; i++)
            {
                CupData cupData = CupDataList[i];
                float distance = Vector3.Distance(cupData.View.transform.position, FreeControl.GetLookingAtPoint());
                if (distance < shortestDistance)
                {
                    shortestDistance = distance;
                    ClosestCupIndex = i;
                }

                if (CurrentCupIndex != ClosestCupIndex)
                {
                    ResetCupView(cupData.View);
                }
            }

            // While the same cup stays closest, the stored distance drops to 0 and the hint shows
            // once the point moves nearer. Traced: 5 is stored, the next frame measures 4, so the
            // value becomes 0; the frame after, 4 is not below 0, so 4 is stored.
            if (CurrentCupIndex == ClosestCupIndex)
            {
                var newDistanceFromFirstPoint = Vector3.Distance(FreeControl.GetLookingAtPoint(), CupDataList[ClosestCupIndex].ContainerGameObject.transform.GetChild(0).position);

                if (newDistanceFromFirstPoint < CurrentCupDistance)
                {
                    CurrentCupDistance = 0f;
                    CupDataList[ClosestCupIndex].View.HintBinding.Value = true;
                }
                else
                {
                    CurrentCupDistance = newDistanceFromFirstPoint;
                }
            }
            else
            {
                CupDataList[ClosestCupIndex].View.HintBinding.Value = true;
                CupDataList[CurrentCupIndex].View.HintBinding.Value = false;
                CurrentCupDistance = Mathf.Infinity;
            }
        }

        /// <summary>
        /// Ignored while disabled or in free mode. An unavailable cup only flashes its pressed
        /// state, and nothing happens while a rookie cup-unlock event is unfolding. Otherwise it
        /// marks the cup pressed, records it, starts the delayed zoom, stops Update through
        /// InsideCup, and enters CAMPAIGN_TRANSITION, which blocks movement. After 0.6 s it moves
        /// to the cup state.
        /// </summary>
        public void OnSelect()
        {
            if (!isActiveAndEnabled || FreeControl.FreeModeEnabled)
            {
                return;
            }

            if (CupDataList == null)
            {
                return;
            }

            if (CupDataList.Count < CurrentCupIndex)
            {
                return;
            }

            if (CupDataList[CurrentCupIndex].View == null)
            {
                return;
            }

            if (!CupDataList[CurrentCupIndex].View.Available)
            {
                if (_unavailablePressed != null)
                {
                    StopCoroutine(_unavailablePressed);
                }
                _unavailablePressed = StartCoroutine(UnavailablePressedDelayed());
                return;
            }

            

            if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign
                && ExtraCampaignGameModeData.GetLoadedCampaign() == ExtraCampaign.RookieModeCampaign
                && RookieProgressController.GetInstance().GetUnfoldingEvent() is RookieProgressController.RookieCupUnlock)
            {
                return;
            }
            CupDataList[CurrentCupIndex].View.PressedBinding.Value = true;

            if (_zoomCoroutine != null)
            {
                StopCoroutine(_zoomCoroutine);
            }

            // GameItemContainer's cup list is indexed with CurrentCupIndex, so its order must
            // match CupDataList.
            StaticData.LastSelectedCup = GameItemContainer.Instance.GetCupsList()[CurrentCupIndex];
            _zoomCoroutine = EventProxy.StartCoroutine(ZoomInDelayed());
            GlobeState.Instance.InsideCup = true;
            UIStateManager.ChangeState("CAMPAIGN_TRANSITION");

            EventProxy.StartCoroutine(EnableCityControlDelayed());
        }

        /// <summary>
        /// Sends 0 to the animator, a value no cup produces since SetCameraPositon sends index + 1.
        /// It then fires the mode-selection trigger, clears arrows and highlights, and returns to
        /// the previous UI state.
        /// </summary>
        public void OnBack()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            WorldAnimationViewModel.Instance.SetCampaignInt(0);
            WorldAnimationViewModel.Instance.ModeSelectionTriggerBinding.Value.Dispatch();
            DisableAllArrows();
            UnSelectAllCups();
            UIStateManager.ShowPrevious();
        }

        /// <summary>
        /// Editor line from the look point to the closest cup container's first child, the same
        /// point Update measures CurrentCupDistance against.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(FreeControl.GetLookingAtPoint(), CupDataList[ClosestCupIndex].ContainerGameObject.transform.GetChild(0).position);
        }

        /// <summary>
        /// Reactivates this object and waits for the end of the frame. The continuation then starts
        /// on this object, which is active by that point.
        /// </summary>
        public IEnumerator ZoomOut()
        {
            gameObject.SetActive(true);
            yield return new WaitForEndOfFrame();
            StartCoroutine(ContinueZoomOut());
        }

        /// <summary>
        /// Clears the cup animation flag, schedules the pressed state to clear, and clears
        /// InsideCup so Update runs again. It then enters the campaign state for the loaded mode,
        /// which also unblocks movement through OnBeforeViewStateChange.
        /// </summary>
        private IEnumerator ContinueZoomOut()
        {
            yield return new WaitForEndOfFrame();
            WorldAnimationViewModel.Instance.CampaignCupBoolBinding.Value = false;

            if (_unpressCoroutine != null)
            {
                StopCoroutine(_unpressCoroutine);
            }
            _unpressCoroutine = StartCoroutine(UnpressDelayed());
            GlobeState.Instance.InsideCup = false;

            if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
            {
                if (ExtraCampaignGameModeData.GetLoadedCampaign() == ExtraCampaign.RookieModeCampaign)
                {
                    UIStateManager.ChangeState("ROOKIE_CAMPAIGN");
                }
                else
                {
                    UIStateManager.ChangeState("CAMPAIGN");
                }
                
            }
            else
            {
                UIStateManager.ChangeState("CAMPAIGN");
            }
            
        }

        private IEnumerator ZoomInDelayed()
        {
            yield return new WaitForSeconds(ZoomDelay);

            WorldAnimationViewModel.Instance.CampaignCupBoolBinding.Value = true;
        }

        /// <summary>
        /// Reads CurrentCupIndex only after the wait, so the cup that is current at that moment is
        /// the one unpressed.
        /// </summary>
        private IEnumerator UnpressDelayed()
        {
            yield return new WaitForSeconds(UnpressDelay);
            CupDataList[CurrentCupIndex].View.PressedBinding.Value = false;
        }

        /// <summary>
        /// Sets pressed, then clears it after a zero-second wait, giving a one-frame press flash.
        /// </summary>
        private IEnumerator UnavailablePressedDelayed()
        {
            CupDataList[CurrentCupIndex].View.PressedBinding.Value = true;
            yield return new WaitForSeconds(0f);
            CupDataList[CurrentCupIndex].View.PressedBinding.Value = false;
        }

        /// <summary>
        /// Runs 0.6 s after selection. It enters the cup state for the loaded mode and hands
        /// CitySelector the index read after the wait.
        /// </summary>
        private IEnumerator EnableCityControlDelayed()
        {
            yield return new WaitForSeconds(0.6f);

            if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
            {
                if (ExtraCampaignGameModeData.GetLoadedCampaign() == ExtraCampaign.RookieModeCampaign)
                {
                    UIStateManager.ChangeState("ROOKIE_CAMPAIGN_CUP");
                }
                else
                {
                    UIStateManager.ChangeState("CAMPAIGN_CUP");
                }
                
            }
            else
            {
                UIStateManager.ChangeState("CAMPAIGN_CUP");
            }

            CitySelector.HandleCupSelection(CurrentCupIndex, true);
        }

        /// <summary>
        /// If the current index moved since the last snap, it re-snaps to that index. Otherwise it
        /// asks the current cup's GlobeCupAngle which container it points at and snaps to the
        /// matching entry. When no entry matches, nothing changes.
        /// </summary>
        public void SnapToCupByAngle()
        {
            if (_lastSnappedCity != CurrentCupIndex)
            {
                SetSelectedCup(CupDataList[CurrentCupIndex].View, true);
                SetCameraPositon(CurrentCupIndex);
                return;
            }

            GlobeCupAngle cupComponent = _cityAngleDictionary[CupDataList[CurrentCupIndex].ContainerGameObject];
            Transform cup = cupComponent.GetSelectedCity();
            
            for (int i = 0; i < CupDataList.Count; i++)
            {
                CupData citySnapData = CupDataList[i];
                if (cup == citySnapData.ContainerGameObject.transform)
                {
                    CurrentCupIndex = i;
                    SetSelectedCup(citySnapData.View, true);
                    SetCameraPositon(i);
                }
            }
        }

        /// <summary>
        /// Snaps to the entry whose container is the target transform and stops at the first match.
        /// A target outside the list leaves the selection as it is.
        /// </summary>
        private void SnapToCupByDPad(Transform cup)
        {
            for (int i = 0; i < CupDataList.Count; i++)
            {
                if (cup == CupDataList[i].ContainerGameObject.transform)
                {
                    _lastSnappedCity = CurrentCupIndex;
                    CurrentCupIndex = i;
                    SetSelectedCup(CupDataList[i].View, true);
                    SetCameraPositon(i);
                    break;
                }
            }
        }

        public void DeselectCurrentCity()
        {
            ResetCupView(CupDataList[CurrentCupIndex].View);
        }

        /// <summary>
        /// Wraps past the end. For example, with 4 cups, index 3 goes to 4 and then to 0.
        /// </summary>
        public void NextCup()
        {
            CurrentCupIndex++;
            if (CurrentCupIndex >= CupDataList.Count)
            {
                CurrentCupIndex = 0;
            }
            SetSelectedCup(CupDataList[CurrentCupIndex].View, true);
            SetCameraPositon(CurrentCupIndex);
        }

        /// <summary>
        /// Wraps below zero. For example, index 0 goes to -1 and then to Count - 1.
        /// </summary>
        public void PreviousCup()
        {
            CurrentCupIndex--;
            if (CurrentCupIndex < 0)
            {
                CurrentCupIndex = CupDataList.Count - 1;
            }
            SetSelectedCup(CupDataList[CurrentCupIndex].View, true);
            SetCameraPositon(CurrentCupIndex);
        }

        /*
         * Used when a player enters the compaign mode and the map is reset to its original position
         * */
        public void EnableSnap()
        {
            SetSelectedCup(CupDataList[CurrentCupIndex].View, true);
            SetCameraPositon(CurrentCupIndex);
        }

        /// <summary>
        /// Commits the index from Update's last free-mode scan. Before any scan, ClosestCupIndex is
        /// 0.
        /// </summary>
        public void SnapToClosestCup()
        {
            SetSelectedCup(CupDataList[ClosestCupIndex].View, true);
            SetCameraPositon(ClosestCupIndex);
            CurrentCupIndex = ClosestCupIndex;
            _lastSnappedCity = this.CurrentCupIndex;
        }

        public bool IsTheNearestCupTheCurrent()
        {
            return CurrentCupIndex == ClosestCupIndex;
        }

        private void ResetCupView(CupViewModel view)
        {
            view.ResetStatus();
        }

        /// <summary>
        /// Resets every cup view and arrow set, then highlights the given view and plays the toggle
        /// sound if asked. It then sets CurrentCupIndex to that view's list position and lights
        /// that cup's arrows for its CupItem. A null view returns before anything is reset.
        /// </summary>
        private void SetSelectedCup(CupViewModel view, bool playSound = true)
        {
            for (int i = 0; i < CupDataList.Count; i++)
            {
                CupData cupData = CupDataList[i];
                if (view == null)
                {
                    return;
                }
                ResetCupView(cupData.View);
                _cupArrowsDictionary[cupData.ContainerGameObject].TurnOffArrows();
            }
            if(playSound)
                DoctorAudio.Play2D("sfx_ui_buttontoggle");

            view.HintBinding.Value = true;
            view.HighlightedBinding.Value = true;
            // Takes CurrentCupIndex as the caller set it, before the search below. Every caller
            // here assigns CurrentCupIndex first.
            _lastSnappedCity = CurrentCupIndex;
            // The view must have a Selectable in its children, or this throws. Selecting it moves
            // UI focus to this cup.
            view.gameObject.GetComponentInChildren<Selectable>().Select();

            for (int i = 0; i < CupDataList.Count; i++)
            {
                var data = CupDataList[i];
                if (view == data.View)
                {
                    CurrentCupIndex = i;
                    break;
                }
            }

            _cupArrowsDictionary[CupDataList[CurrentCupIndex].ContainerGameObject].TurnOnArrows(view.CupItem);
        }

        /// <summary>
        /// Matches by ItemId rather than reference, so a Cup object read back from StaticData still
        /// finds its view. It logs and changes nothing when no view matches.
        /// </summary>
        public void SelectAndSnapToCup(Cup cup, bool playSound = true)
        {
            for (int i = 0; i < CupDataList.Count; i++)
            {
                CupData data = CupDataList[i];
                if (data.View.CupItem.ItemId == cup.ItemId)
                {
                    _lastSnappedCity = i;
                    CurrentCupIndex = i;
                    SetSelectedCup(data.View, playSound);
                    SetCameraPositon(i);
                    return;
                }
            }
            Debug.Log("[CupSelectorController] Cup <b>NOT</b> Found");
        }

        /// <summary>
        /// Unlocks only the first view whose ItemId matches. With no match it does nothing.
        /// </summary>
        public void UnlockCup(Cup cup)
        {
            for (int i = 0; i < CupDataList.Count; i++)
            {
                CupData data = CupDataList[i];
                if (data.View.CupItem.ItemId == cup.ItemId)
                {
                    data.View.UnlockCup();
                    return;
                }
            }
        }

        private void UnSelectAllCups()
        {
            for (int i = 0; i < CupDataList.Count; i++)
            {
                var cupData = CupDataList[i];
                ResetCupView(cupData.View);
            }
        }

        /// <summary>
        /// Leaves free mode and sends index + 1 to the animator. For example, cup index 2 sends 3.
        /// </summary>
        private void SetCameraPositon(int index)
        {
            FreeControl.FreeModeEnabled = false;
            WorldAnimationViewModel.Instance.SetCampaignInt(index + 1);
        }

        /// <summary>
        /// Moves the camera and index only, without the highlight, sound or arrows that
        /// SetSelectedCup applies. An object matching no container changes nothing.
        /// </summary>
        public void GoToCup(GameObject city)
        {
            for (int i = 0; i < CupDataList.Count; i++)
            {
                if (CupDataList[i].ContainerGameObject == city)
                {
                    SetCameraPositon(i);
                    CurrentCupIndex = i;
                }
            }
        }

        public void DisableAllArrows()
        {
            foreach (var globeArrow in _cupArrowsDictionary)
            {
                globeArrow.Value.TurnOffArrows();
            }
        }
    }
}
