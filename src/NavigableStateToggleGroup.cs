/*
 * A Selectable that acts as one navigation stop for a group of toggles while tracking which member
 * is current by index. Moving with the arrows along the group's axis while it is selected,
 * pressing the Previous or Next buttons of the focused player, or switching a toggle changes that
 * index. UpdateSelection then asks the UIManager to enter the UI state at the same index in
 * States, which must run parallel to Members. It also sets an animator bool on each member so that
 * only the current one is highlighted while the group is selected.
 */
using System.Collections;
using System.Collections.Generic;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.UI.Base;
using Branevia.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A container of toggles animated by a state machine. It keeps the reference to the selected toggle so that
/// it can make all its state machines transition to the 'Selected' state. The last thing is the default
/// behaviour.
/// Navigation inside the group is possible.
/// </summary>
public class NavigableStateToggleGroup : Selectable
{
    public enum EDirection
    {
        Horizontal,
        Vertical
    }

    public List<Toggle> Members = new List<Toggle>();

    public List<string> States = new List<string>();

    public Toggle DefaultSelection;

    public EDirection Direction;

    public bool WrapNavigation;

    public string HighlightedAnimatorParameter;

    public InputButton PreviousButton;

    public InputButton NextButton;

    private int _currentSelectedIndex = 0;

    private int _stateLayer;

    private bool _groupIsSelected;

    /// <summary>
    /// An out-of-range index reads as null. Setting a toggle that is not in Members stores -1, so
    /// it also reads as null.
    /// </summary>
    private Toggle _currentSelection
    {
        get
        {
            if (_currentSelectedIndex < 0 || _currentSelectedIndex >= Members.Count)
            {
                return null;
            }

            return Members[_currentSelectedIndex];
        }
        set { _currentSelectedIndex = Members.IndexOf(value); }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if (Application.isPlaying)
        {
            if (_currentSelection == null)
            {
                _currentSelection = DefaultSelection;

                // Deferred by one frame through EventProxy.
                EventProxy.InvokeNextFrame(UpdateSelection);
            }

            foreach (Toggle member in Members)
            {
                member.onValueChanged.AddListener(OnToggleChanged);
            }
        }
    }

    /// <summary>
    /// Ignores the argument and rescans the whole list. If several members are on, the last one
    /// wins.
    /// </summary>
    private void OnToggleChanged(bool selected)
    {
        for (int i = 0; i < Members.Count; i++)
        {
            if (Members[i].isOn)
            {
                _currentSelectedIndex = i;
            }
        }
    }

    private void Update()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        if (InputHandler.Instance.FocusedPlayer == null)
        {
            return;
        }


        PlayerInputHandler player = InputHandler.Instance.FocusedPlayer;

        // Select gives this group focus after a button press. The return keeps Previous and Next
        // from both firing in the same frame.
        if (player.WasPressed(PreviousButton))
        {
            Move(-1);
            Select();
            return;
        }

        if (player.WasPressed(NextButton))
        {
            Move(1);
            Select();
        }
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);

        _groupIsSelected = true;

        UpdateSelection();
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);

        _groupIsSelected = false;

        UpdateSelection();
    }

    /// <summary>
    /// Steps at most Members.Count times, skipping inactive members. With wrapping on and 4
    /// members, index 3 plus 1 becomes 0. Without wrapping, the index is clamped, so at an edge the
    /// search lands back on the current member. If no active member is found, the index is left
    /// unchanged.
    /// </summary>
    private void Move(int increment)
    {
        int index = _currentSelectedIndex;

        bool foundValidSelection = false;
        for (int i = 0; i < Members.Count; i++)
        {
            index += increment;
            if (WrapNavigation)
            {
                index = (index + Members.Count)%Members.Count;
            }
            else
            {
                index = Mathf.Clamp(index, 0, Members.Count - 1);
            }

            if (Members[index].isActiveAndEnabled)
            {
                foundValidSelection = true;
                break;
            }
        }

        if (foundValidSelection)
        {
            _currentSelectedIndex = index;
            UpdateSelection();
        }
    }

    /// <summary>
    /// Only moves along the group's own axis, with Left and Up counting as -1. The other axis, an
    /// empty list or an unselected group goes to the base Selectable navigation, so focus can leave
    /// the group.
    /// </summary>
    public override void OnMove(AxisEventData eventData)
    {
        if (Members == null || Members.Count == 0 || !_groupIsSelected)
        {
            base.OnMove(eventData);
            return;
        }

        MoveDirection direction = eventData.moveDir;
        int increment = 0;

        if (Direction == EDirection.Horizontal)
        {
            if (direction == MoveDirection.Left || direction == MoveDirection.Right)
            {
                increment = (direction == MoveDirection.Left) ? -1 : 1;
            }
            else
            {
                base.OnMove(eventData);
                return;
            }
        }

        if (Direction == EDirection.Vertical)
        {
            if (direction == MoveDirection.Up || direction == MoveDirection.Down)
            {
                increment = (direction == MoveDirection.Up) ? -1 : 1;
            }
            else
            {
                base.OnMove(eventData);
                return;
            }
        }

        Move(increment);
    }

    private IEnumerator UpdateAnimatorsRoutine()
    {
        for (int i = 0; i < Members.Count; i++)
        {
            var memberAnimator = Members[i].GetComponent<Animator>();
            if (memberAnimator != null)
            {
                // Waits one frame before setting a parameter on an animator that has not yet been
                // initialized.
                if (!memberAnimator.isInitialized)
                {
                    yield return null;
                }

                memberAnimator.SetBool(HighlightedAnimatorParameter,
                    _groupIsSelected && Members[i] == _currentSelection);
            }
        }
    }

    /// <summary>
    /// Takes the state layer from the first entry in States. The state changes only when that layer
    /// index is below the count of current states and the state is not already active. Animators
    /// are updated only when a parameter name is set.
    /// </summary>
    public void UpdateSelection()
    {
        if (_currentSelection != null)
        {
            string state = States[_currentSelectedIndex];
            
            UIManager ui = UIManager.Instance;

            _stateLayer = ui.PossibleStateMap[States[0]];

            if (_stateLayer < ui.CurrentStates.Count && !ui.CurrentStates.Contains(state))
            {
                ui.ChangeState(state);
            }
        }

        if (!string.IsNullOrEmpty(HighlightedAnimatorParameter))
        {
            EventProxy.StartCoroutine(UpdateAnimatorsRoutine());
        }
    }
}
