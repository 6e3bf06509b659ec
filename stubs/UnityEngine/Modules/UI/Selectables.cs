// Stand-in for UnityEngine.UI selectables (engine API): Selectable with navigation, Button, Toggle(Group), ScrollRect, InputField, Dropdown.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
        public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }
    }

    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        private static readonly List<Selectable> s_List = new List<Selectable>();
        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
        /// <summary>
        /// The transition is only stored. No state change here ever tints the target graphic, swaps
        /// a sprite or triggers the animator, while Unity does one of these on each state change.
        /// </summary>
        [SerializeField] private Transition m_Transition = Transition.ColorTint;
        [SerializeField] private Graphic m_TargetGraphic;
        [SerializeField] private bool m_Interactable = true;

        public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }
        public Transition transition { get { return m_Transition; } set { m_Transition = value; } }
        public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }
        public Animator animator { get { return GetComponent<Animator>(); } }
        protected bool hasSelection { get; set; }
        protected bool isPointerInside { get; set; }
        protected bool isPointerDown { get; set; }

        /// <summary>Turning it off while selected clears the selection, as the engine does.</summary>
        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
            }
        }

        protected override void Awake() { if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_List.Add(this);
            hasSelection = EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;
        }

        protected override void OnDisable()
        {
            s_List.Remove(this);
            hasSelection = isPointerInside = isPointerDown = false;
            base.OnDisable();
        }

        /// <summary>Its own flag and every enabled CanvasGroup above it, up to one that ignores parent groups.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !g.interactable) return false;
                    stop |= g.ignoreParentGroups;
                }
                if (stop) break;
            }
            return true;
        }

        /// <summary>The engine's search: the interactable, navigable selectable that lies most along dir, nearest first.</summary>
        public virtual Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            var rt = transform as RectTransform;
            Vector3 localDir = Quaternion.Inverse(transform.rotation) * dir;
            Vector3 pos = transform.TransformPoint(EdgePoint(rt, localDir));
            float maxScore = float.NegativeInfinity;
            Selectable best = null;
            foreach (var sel in s_List)
            {
                if (sel == this || sel == null || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) continue;
                var selRect = sel.transform as RectTransform;
                Vector3 center = selRect != null ? new Vector3(selRect.rect.x + selRect.rect.width * 0.5f, selRect.rect.y + selRect.rect.height * 0.5f) : Vector3.zero;
                Vector3 v = sel.transform.TransformPoint(center) - pos;
                float dot = Vector3.Dot(dir, v);
                if (dot <= 0f) continue;
                float score = dot / v.sqrMagnitude;
                if (score > maxScore) { maxScore = score; best = sel; }
            }
            return best;
        }

        private static Vector3 EdgePoint(RectTransform rect, Vector2 dir)
        {
            if (rect == null) return Vector3.zero;
            if (dir != Vector2.zero) dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
            Rect r = rect.rect;
            return new Vector2(r.x + r.width * (dir.x + 1f) * 0.5f, r.y + r.height * (dir.y + 1f) * 0.5f);
        }

        private Selectable Find(Selectable explicitTarget, Navigation.Mode axis, Vector3 dir)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
            return (m_Navigation.mode & axis) != 0 ? FindSelectable(transform.rotation * dir) : null;
        }

        public virtual Selectable FindSelectableOnLeft() { return Find(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left); }
        public virtual Selectable FindSelectableOnRight() { return Find(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right); }
        public virtual Selectable FindSelectableOnUp() { return Find(m_Navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up); }
        public virtual Selectable FindSelectableOnDown() { return Find(m_Navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down); }

        /// <summary>Follows the navigation and selects the target through the event system.</summary>
        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable target = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Right: target = FindSelectableOnRight(); break;
                case MoveDirection.Up: target = FindSelectableOnUp(); break;
                case MoveDirection.Left: target = FindSelectableOnLeft(); break;
                case MoveDirection.Down: target = FindSelectableOnDown(); break;
            }
            if (target != null && target.IsActive()) eventData.selectedObject = target.gameObject;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) isPointerDown = false; }
        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        private void Press() { if (IsActive() && IsInteractable()) m_OnClick.Invoke(); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ToggleTransition { None, Fade }
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] private ToggleGroup m_Group;
        [SerializeField] private bool m_IsOn;

        public ToggleGroup group { get { return m_Group; } set { SetToggleGroup(value, true); } }
        public bool isOn { get { return m_IsOn; } set { Set(value); } }

        protected override void OnEnable() { base.OnEnable(); SetToggleGroup(m_Group, false); PlayEffect(true); }
        protected override void OnDisable() { SetToggleGroup(null, false); base.OnDisable(); }

        private void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            ToggleGroup oldGroup = m_Group;
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
            if (newGroup != null && newGroup != oldGroup && isOn && IsActive()) newGroup.NotifyToggleOn(this);
        }

        /// <summary>A group that may not be all off keeps this toggle on; turning on turns the group's others off.</summary>
        private void Set(bool value)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && IsActive() && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
            {
                m_IsOn = true;
                m_Group.NotifyToggleOn(this);
            }
            PlayEffect(toggleTransition == ToggleTransition.None);
            onValueChanged.Invoke(m_IsOn);
        }

        private void PlayEffect(bool instant) { if (graphic != null) graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, instant ? 0f : 0.1f, true); }
        private void InternalToggle() { if (IsActive() && IsInteractable()) isOn = !isOn; }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) InternalToggle(); }
        public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;
        private readonly List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }
        public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
        public void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }
        public void NotifyToggleOn(Toggle toggle) { foreach (var t in m_Toggles.ToArray()) if (t != toggle) t.isOn = false; }
        public bool AnyTogglesOn() { return m_Toggles.Any(t => t.isOn); }
    }

    /// <summary>Keeps the scroll state; with no layout the normalized positions are stored as set.</summary>
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public Vector2 velocity { get; set; }
        /// <summary>
        /// Normalized positions are stored as set in this stub. Unity computes them from the
        /// content and viewport bounds, and setting one moves the content.
        /// </summary>
        public float horizontalNormalizedPosition { get; set; }
        public float verticalNormalizedPosition { get; set; }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; }
        }
    }

    /// <summary>Single-line text entry. Keys come through ProcessEvent, or from the keyboard while focused and selected (OnUpdateSelected).</summary>
    public class InputField : Selectable, IUpdateSelectedHandler, ISubmitHandler
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private bool m_ReadOnly;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] protected string m_Text = string.Empty;
        private bool m_AllowInput, m_WasCanceled;
        private string m_OriginalText = string.Empty;
        private int m_Anchor, m_Caret;

        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public bool isFocused { get { return m_AllowInput; } }

        public string text
        {
            get { return m_Text; }
            set
            {
                if (m_Text == value) return;
                value = (value ?? "").Replace("\0", "").Replace("\n", "").Replace("\t", "");
                m_Text = m_CharacterLimit > 0 && value.Length > m_CharacterLimit ? value.Substring(0, m_CharacterLimit) : value;
                m_Caret = Math.Min(m_Caret, m_Text.Length);
                m_Anchor = Math.Min(m_Anchor, m_Text.Length);
                Changed();
            }
        }

        private void Changed() { m_OnValueChanged.Invoke(m_Text); UpdateLabel(); }

        private void UpdateLabel()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        public void ForceLabelUpdate() { UpdateLabel(); }

        /// <summary>Focuses the field (selecting it in the event system) with all its text selected.</summary>
        public void ActivateInputField()
        {
            // In this stub focus starts at once. Unity only requests it and focuses in the next
            // LateUpdate, and it also returns early when there is no text component with a font.
            if (!IsActive() || !IsInteractable() || m_AllowInput) return;
            m_AllowInput = true;
            m_OriginalText = m_Text;
            m_WasCanceled = false;
            m_Anchor = 0;
            m_Caret = m_Text.Length;
            var es = EventSystem.current;
            if (es != null && es.currentSelectedGameObject != gameObject && !es.alreadySelecting) es.SetSelectedGameObject(gameObject);
            UpdateLabel();
        }

        /// <summary>Ends editing: a cancel restores the text from before; onEndEdit gets the text.</summary>
        public void DeactivateInputField()
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            if (IsInteractable())
            {
                if (m_WasCanceled) text = m_OriginalText;
                m_Anchor = m_Caret = 0;
                m_OnEndEdit.Invoke(m_Text);
            }
            UpdateLabel();
        }

        public void MoveTextEnd(bool shift) { m_Caret = m_Text.Length; if (!shift) m_Anchor = m_Caret; UpdateLabel(); }
        public void ProcessEvent(Event e) { KeyPressed(e.keyCode, e.character); }

        private bool DeleteSelection()
        {
            if (m_Anchor == m_Caret) return false;
            int start = Math.Min(m_Anchor, m_Caret);
            m_Text = m_Text.Remove(start, Math.Abs(m_Anchor - m_Caret));
            m_Anchor = m_Caret = start;
            return true;
        }

        /// <summary>Edits for one key; false when the key ends editing (Return, Escape).</summary>
        private bool KeyPressed(KeyCode key, char c)
        {
            bool sel = m_Anchor != m_Caret;
            switch (key)
            {
                case KeyCode.Backspace:
                    if (m_ReadOnly) return true;
                    if (!DeleteSelection() && m_Caret > 0) { m_Text = m_Text.Remove(m_Caret - 1, 1); m_Anchor = --m_Caret; }
                    Changed();
                    return true;
                case KeyCode.LeftArrow: m_Caret = m_Anchor = sel ? Math.Min(m_Anchor, m_Caret) : Math.Max(0, m_Caret - 1); return true;
                case KeyCode.RightArrow: m_Caret = m_Anchor = sel ? Math.Max(m_Anchor, m_Caret) : Math.Min(m_Text.Length, m_Caret + 1); return true;
                case KeyCode.Return: case KeyCode.KeypadEnter: return false;
                case KeyCode.Escape: m_WasCanceled = true; return false;
            }
            if (m_ReadOnly || c == '\0' || c == '\t' || c == '\r' || c == '\n' || c == (char)127) return true;
            bool changed = DeleteSelection();
            if (m_CharacterLimit <= 0 || m_Text.Length < m_CharacterLimit) { m_Text = m_Text.Insert(m_Caret, c.ToString()); m_Anchor = ++m_Caret; changed = true; }
            if (changed) Changed();
            return true;
        }

        /// <summary>Typing from the keyboard while focused: the frame's input string, arrows and Escape.</summary>
        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
            if (!isFocused) return;
            foreach (char c in Input.inputString)
                if (!KeyPressed(c == '\b' ? KeyCode.Backspace : c == '\n' || c == '\r' ? KeyCode.Return : KeyCode.None, c)) { DeactivateInputField(); break; }
            if (isFocused && Input.GetKeyDown(KeyCode.LeftArrow)) KeyPressed(KeyCode.LeftArrow, '\0');
            if (isFocused && Input.GetKeyDown(KeyCode.RightArrow)) KeyPressed(KeyCode.RightArrow, '\0');
            if (isFocused && Input.GetKeyDown(KeyCode.Escape)) { m_WasCanceled = true; DeactivateInputField(); }
            eventData.Use();
        }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        public virtual void OnSubmit(BaseEventData eventData) { if (IsActive() && IsInteractable() && !isFocused) ActivateInputField(); }
        protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }
    }

    /// <summary>Options with a value. Show builds a "Dropdown List" child with one toggle item per option; picking an item sets the value.</summary>
    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            [SerializeField] private Sprite m_Image;
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public OptionData(Sprite image) { m_Image = image; }
            public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }
            public string text { get { return m_Text; } set { m_Text = value; } }
            public Sprite image { get { return m_Image; } set { m_Image = value; } }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private Text m_CaptionText;
        [SerializeField] private Image m_CaptionImage;
        [SerializeField] private int m_Value;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();
        private GameObject m_Dropdown;

        public List<OptionData> options { get { return m_Options; } set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        /// <summary>Clamped to the options; a change calls onValueChanged.</summary>
        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            OptionData data = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)] : new OptionData();
            if (m_CaptionText != null) m_CaptionText.text = data.text ?? "";
            if (m_CaptionImage != null) { m_CaptionImage.sprite = data.image; m_CaptionImage.enabled = data.image != null; }
        }

        public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { m_Options.AddRange(options.Select(o => new OptionData(o))); RefreshShownValue(); }

        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_Dropdown != null) return;
            m_Dropdown = new GameObject("Dropdown List");
            m_Dropdown.transform.parent = transform;
            var items = new List<Toggle>();
            for (int i = 0; i < m_Options.Count; i++)
            {
                var item = new GameObject("Item " + i + ": " + m_Options[i].text);
                item.transform.parent = m_Dropdown.transform;
                var toggle = item.AddComponent<Toggle>();
                item.AddComponent<DropdownItem>();
                toggle.isOn = i == m_Value;
                int index = i;
                toggle.onValueChanged.AddListener(on => OnSelectItem(toggle, index));
                items.Add(toggle);
            }
            for (int i = 0; i < items.Count; i++)
                items[i].navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = i > 0 ? items[i - 1] : null, selectOnDown = i + 1 < items.Count ? items[i + 1] : null };
            if (m_Value < items.Count) items[m_Value].Select();
        }

        private void OnSelectItem(Toggle toggle, int index)
        {
            if (!toggle.isOn) toggle.isOn = true;
            value = index;
            Hide();
        }

        public void Hide()
        {
            // In this stub the list is removed without a fade and there is no blocker to remove.
            // Unity fades the list out before destroying it and also destroys its blocker.
            if (m_Dropdown != null) { Destroy(m_Dropdown); m_Dropdown = null; }
            Select();
        }

        public virtual void OnPointerClick(PointerEventData eventData) { Show(); }
        public virtual void OnSubmit(BaseEventData eventData) { Show(); }
        public virtual void OnCancel(BaseEventData eventData) { Hide(); }

        /// <summary>An item of the open list: a cancel on it closes the list, the focus back on the dropdown.</summary>
        protected internal class DropdownItem : MonoBehaviour, ICancelHandler
        {
            public virtual void OnCancel(BaseEventData eventData) { GetComponentInParent<Dropdown>()?.Hide(); }
        }

        /// <summary>Hidden, it drops its open list at once, without taking the focus back.</summary>
        protected override void OnDisable() { if (m_Dropdown != null) DestroyImmediate(m_Dropdown); m_Dropdown = null; base.OnDisable(); }
    }
}
