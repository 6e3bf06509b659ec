using System;
using System.Collections.Generic;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.Utilities;

[RequireComponent(typeof (BaseInputModule))]
public class InputModuleController : MonoBehaviour
{

    private int _selectionIsNullFrameCounter;
    private int _selectionIsDisabledFrameCounter;

    private Vector2 _mouseRestPosition;
    private float _mouseRestTime;

    private static InputModuleController _instance;


    public int SelectionHistorySize = 512;
    public float MouseIdleMoveThreshold = 0.03f;
    public float MouseIdleTimeThreshold = 1;
    public bool HideMouseCursorOnKeyPress = true;
    public static bool AutoRestoreFocus = false;

    public static PlayerTwoAxisAction MoveAction {
        get {
            return _instance._inputModule.MoveAction;
        }
    }

    public static PlayerAction SubmitAction {
        get {
            return _instance._inputModule.SubmitAction;
        }
    }

    public static PlayerAction CancelAction
    {
        get
        {
            return _instance._inputModule.CancelAction;
        }
    }

    public static bool FocusMouseOnHover
    {
        get { return _instance._inputModule.focusOnMouseHover;}
        set { _instance._inputModule.focusOnMouseHover = value; }
    }

    public static void FlushHistory()
    {
        _instance._selectionHistory.Clear();
    }

    private readonly List<GameObject> _selectionHistory = new List<GameObject>();

    private InControlInputModule _inputModule
    {
        get
        {
            return GetComponent<InControlInputModule>();
        }
    }

    public static GameObject LastSelected {
        get {
            // Scans newest to oldest and skips inactive objects, so hidden menu items are never
            // restored; returns null when the history is empty or all entries are inactive.
            for (int i = _instance._selectionHistory.Count - 1; i >= 0; i--) {
                if (_instance._selectionHistory[i].activeInHierarchy) {
                    return _instance._selectionHistory[i];
                }
            }
            return null;
        }
    }

    /// <summary>
    /// The last instance to wake becomes the static target; the static accessors throw if none has
    /// woken yet.
    /// </summary>
    void Awake() {
        _instance = this;
        AutoRestoreFocus = true;
        // Submit and cancel are gated so that a submit and a cancel are not both sent within three
        // frames; a per-player screen action may take the same press in the same frame.
        _inputModule.CanSendSubmitEvent = () => UIStateManager.CheckOneInputPerFrame(EMenuAction.Submit);
        _inputModule.CanSendCancelEvent = () => UIStateManager.CheckOneInputPerFrame(EMenuAction.Cancel);
    }
    
    void Update() {

        //This memoguy is used to restore keyboard/gamepad selection in case the player
        //is no longer using the mouse, and the last mouse-hovered item is no longer
        //selectable..
        for (var i = 0; i < _selectionHistory.Count; i++) {
            // Destroyed objects compare equal to null in Unity, so they are pruned here; the index
            // steps back after each removal so the shifted next entry is not skipped.
            if (_selectionHistory[i] == null) {
                _selectionHistory.RemoveAt(i--);
            }
        }

        if (EventSystem.current == null) {
            return;
        }

        GameObject currentSelection = EventSystem.current.currentSelectedGameObject;

        //These are for determining if the selection is null or disabled, and restore selection state...
        if (currentSelection == null) {
            _selectionIsNullFrameCounter++;
            _selectionIsDisabledFrameCounter = 0; // a cleared selection (a new one pending) ends a disabled one
        } else {
            _selectionIsNullFrameCounter = 0;
            if (!currentSelection.activeInHierarchy) {
                _selectionIsDisabledFrameCounter++;
            } else {
                _selectionIsDisabledFrameCounter = 0;
            }
        }

        // Requiring more than one frame of a disabled selection gives scripts that briefly hide
        // and re-show an item a frame to do so before focus jumps elsewhere.
        if (_selectionIsDisabledFrameCounter > 1 && _selectionHistory.Count > 0) {
            if (LastSelected != null) {
                SelectionHelper.Select(LastSelected);
            }
        } else if (currentSelection != null && currentSelection != LastSelected && currentSelection.activeInHierarchy) {
            // Moving an existing entry to the end keeps each object in the history once and makes
            // the end of the list the most recent active selection.
            if (_selectionHistory.Contains(currentSelection)) {
                _selectionHistory.Remove(currentSelection);
            }
            _selectionHistory.Add(currentSelection);
        }
        //...end of logic for restoring selcetion on lost/hidden selectables

        //Mousehover works well when the player is using mouse. But when it doesn't and moves
        //around again pickng up keyboard/gamepad, the movments should match last selection state
        if (AutoRestoreFocus && _selectionIsNullFrameCounter > 1 && _inputModule.MoveAction != null && LastSelected != null) {
            // A squared magnitude above 0.5 needs a stick or key push of roughly 0.71, so small
            // analog drift does not pull focus back.
            if (_inputModule.MoveAction.Value.sqrMagnitude > 0.5f) {
                SelectionHelper.Select(LastSelected);
            }
        }

        UpdateMousePointerState();
    }

    private bool AnyPressExceptMouse()
    {
        // A left click also sets anyKeyDown, so it is excluded to keep clicks from hiding the
        // cursor.
        if (UnityEngine.Input.anyKeyDown && !UnityEngine.Input.GetMouseButtonDown(0)) {
            return true;
        }
        if (InputHandler.Instance.FocusedMenuInputActions != null)
        {
            if (InputHandler.Instance.FocusedMenuInputActions.Movement.HasChanged || InputHandler.Instance.FocusedMenuInputActions.AnalogRight.HasChanged)
            {
                return true;
            }
        }
        return false;
    }

    void UpdateMousePointerState() {
        
        //Using standarized screen scale resolution for idle movement threshold calculations
        var normalizedMousePos = UnityEngine.Input.mousePosition;
        // Dividing by screen size makes the threshold resolution independent: 0.03 means 3 percent
        // of the width or height, about 58 pixels horizontally on a 1920-wide screen.
        normalizedMousePos.x /= Screen.width;
        normalizedMousePos.y /= Screen.height;

        bool moving = Vector2.Distance(normalizedMousePos, _mouseRestPosition) > MouseIdleMoveThreshold;

        //If not moving, count up idle time, otherwise reset.
        if (moving) {
            _mouseRestTime = 0;
            // The rest position only moves when the threshold is crossed, so slow creeping under
            // 0.03 per frame still accumulates idle time.
            _mouseRestPosition = normalizedMousePos;
        } else {
            // Unscaled time keeps the idle timer running while the game is paused with a zero time
            // scale.
            _mouseRestTime += Time.unscaledDeltaTime;
        }

        //Decide wether to show the mouse cursor based on mouse idle time and keypress
        if (Cursor.visible) {
            // The && binds tighter than ||, so the cursor hides either after an idle rest or on
            // any non-mouse press, whichever comes first.
            if (!moving && _mouseRestTime > MouseIdleTimeThreshold || HideMouseCursorOnKeyPress && AnyPressExceptMouse()) {
                Cursor.visible = false;
                // Mouse input is switched off together with the cursor so a hidden pointer cannot
                // keep hovering and stealing focus from gamepad selection.
                _inputModule.allowMouseInput = false;
            }
        } else {
            if (moving) {
                Cursor.visible = true;
                _inputModule.allowMouseInput = true;
            }
        }
    }

    public static void ToggleInput(bool toggle)
    {
        // Unlike the other static accessors, this one tolerates a missing instance and does
        // nothing.
        if (_instance == null) return;

        _instance._inputModule.enabled = toggle;
    }

}
