/*
 * Sends an options item to one of several child bindings keyed by the item's Type. Every
 * registered target is hidden first, then the one mapped to that type is shown and given the item.
 */
using Branevia.DataStructures;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Attributes;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.Component
{
    [BindingTypes(typeof(OptionsItemModelBinding))]
    public class GenericOptionsItemBinding : UI.MVVM.Binding
    {
        /// <summary>
        /// A concrete, non-generic subclass so Unity can serialize the dictionary in the inspector.
        /// </summary>
        [System.Serializable]
        public class OptionsItemDictionary : SerializableDictionary<EOptionsItemType, BaseOptionsItemBinding> {}

        public OptionsItemDictionary TargetBindings;

        protected override void SetValue(object obj)
        {
            var itemData = obj as OptionsItemModelBinding;
            // A value that is not an OptionsItemModelBinding is ignored, and the targets keep
            // their current visibility.
            if (itemData == null)
            {
                return;
            }

            foreach (var target in TargetBindings.Values)
            {
                target.gameObject.SetActive(false);
            }

            BaseOptionsItemBinding activeBinding;
            // If no binding is mapped to the type, every target stays hidden.
            if (TargetBindings.TryGetValue(itemData.Type, out activeBinding))
            {
                activeBinding.gameObject.SetActive(true);
                activeBinding.SetValue(itemData);
            }
        }
    }
}
