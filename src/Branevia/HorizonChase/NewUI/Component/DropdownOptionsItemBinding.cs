/*
 * Links a Unity Dropdown to an options item model. SetValue fills the upper-cased option texts and
 * the selected index, and user changes go back through SetSelectedIndex. Update closes an open
 * list once selection leaves this row, and applies selections the model has forced.
 */
using System.Linq;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.UI.MVVM.Attributes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Branevia.HorizonChase.NewUI.Component
{
    [BindingTypes(typeof(OptionsItemModelBinding))]
    public class DropdownOptionsItemBinding : BaseOptionsItemBinding
    {
        public DropdownOptionsItemBinding()
        {
		}

		private Dropdown _dropdown
		{
            get
            {
                return GetComponent<Dropdown>();
            }
		}
        
        protected override void OnEnable()
        {
            base.OnEnable();

            // The listener is added on every OnEnable.
            _dropdown.onValueChanged.AddListener(HandleValueChanged);
        }

        private void HandleValueChanged(int index)
        {
            if (_itemData != null)
            {
                _itemData.SetSelectedIndex(index);
            }
        }

        private void Update()
        {
            if (_dropdown != null)
            {
                // While the list is open and the selected object is null or outside this row, a
                // cancel event is sent to this object; Unity's Dropdown handles ICancelHandler by
                // hiding its list.
                if (UIUtils.IsOpen(_dropdown) && EventSystem.current != null)
                {
                    if (EventSystem.current.currentSelectedGameObject == null || 
                       !EventSystem.current.currentSelectedGameObject.transform.IsChildOf(this.transform))
                    {
                        ExecuteEvents.Execute<ICancelHandler>(this.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.cancelHandler);
                    }
                }
            }

            // SelectionForced is consumed once: the model's index is applied and the flag is
            // cleared, so it is not applied again next frame.
            if (_dropdown != null && _itemData != null && _itemData.SelectionForced)
            {
                ForceIndex(_itemData.SelectedOptionIndex);
                _itemData.SelectionForced = false;
            }
        }

        public void ForceIndex(int index)
        {
            // Assigning Dropdown.value raises onValueChanged when the value changes, which routes
            // back into SetSelectedIndex.
            _dropdown.value = index;
        }

        public override void SetValue(OptionsItemModelBinding itemData)
        {
            base.SetValue(itemData);

            if (_dropdown == null)
            {
                return;
            }

            // The texts are upper-cased; for example, "low" shows as "LOW". The options are
            // replaced before the index is set, so the index refers to the new list.
            _dropdown.options = _itemData.Options
                .Select(text => new Dropdown.OptionData(text.ToUpperInvariant())).ToList(); ;
            _dropdown.value = _itemData.SelectedOptionIndex;
        }
    }
}
