/*
 * Resolves the dotted name in _bindingProperty to a property binding found on ViewModel or
 * CollectionBinding components at or above this object, subscribes to its change event, and passes
 * values to the virtual SetValue that subclasses override. Resolution is attempted in Awake, in
 * Start if still unresolved, in OnEnable and in RefreshBinding, and each attempt unsubscribes the
 * previous result first. The lookup lists are static and shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Branevia.UI.MVVM.Attributes;
using JetBrains.Annotations;
using UnityEngine;

namespace Branevia.UI.MVVM
{
    /// <summary>
    /// Binding is the Base class used to attach a method to a
    /// specific PropertyBinding setter.
    /// 
    /// </summary>
    public class Binding : MonoBehaviour, IPreLoad
    {
        [SerializeField, UsedImplicitly] private string _bindingProperty;
        protected BindingInfo _bindingInfo;
        protected string _bindingPropertyName
        {
            // Text after the last dot, or the whole string when there is none (LastIndexOf gives
            // -1, so Substring starts at 0); "Car.Speed" yields "Speed".
            get { return _bindingProperty.Substring(_bindingProperty.LastIndexOf('.') + 1); }
        }

        protected ViewModel _viewModel
        {
            get { return _bindingInfo == null ? null : _bindingInfo.ViewModel; }
        }

        /// <summary>
        /// Set when Awake found nothing, so Start tries once more later in the lifecycle.
        /// </summary>
        private bool _pendingAttachBinding;

        protected Binding()
        {
        }

        protected virtual void Awake()
        {
            GetBindingInfo(debugErrors: false);

            if (_bindingInfo == null)
            {
                _pendingAttachBinding = true;
            }
        }

        protected virtual void Start()
        {
            if (_pendingAttachBinding)
            {
                GetBindingInfo(debugErrors: false);
            }
        }

        protected virtual void OnEnable()
        {
            GetBindingInfo(debugErrors: false);
        }

        public void RefreshBinding()
        {
            // Inactive or disabled bindings are skipped here; OnEnable resolves again when they
            // come back.
            if (!isActiveAndEnabled)
                return;

            GetBindingInfo(debugErrors: false);
        }

        private void GetBindingInfo(bool debugErrors = true)
        {
            // Must run before _bindingInfo is replaced, since afterwards the old instance can no
            // longer be reached to unsubscribe.
            DetachBinding();
            _bindingInfo = GetPropertyBindingByName(debugErrors);
            if (_bindingInfo != null)
            {
                AttachBinding();
            }
        }

        protected virtual void OnDestroy()
        {
            DetachBinding();
        }

        private void AttachBinding()
        {
            // Removes any handler already on the new instance so repeated attaching does not
            // register it twice.
            DetachBinding();

            _pendingAttachBinding = false;
            _bindingInfo.PropertyBindingInstance.OnPropertyChanged += OnPropertyBindingValueChanged;

            // Pushes the current value at once through a public "Value" property found by
            // reflection, so the view does not wait for the next change; instances without such a
            // property get no initial value.
            PropertyInfo valueProperty = _bindingInfo.PropertyBindingInstance.GetType().GetProperty("Value");
            if (valueProperty != null)
            {
                object value = valueProperty.GetValue(_bindingInfo.PropertyBindingInstance, null);
                SetValue(value);
            }
        }

        private void DetachBinding()
        {
            if (_bindingInfo == null)
                return;

            if (_bindingInfo.PropertyBindingInstance == null)
                return;

            _bindingInfo.PropertyBindingInstance.OnPropertyChanged -= OnPropertyBindingValueChanged;
        }

        [UsedImplicitly]
        private void OnPropertyBindingValueChanged(object value)
        {
            SetValue(value);
        }

        protected virtual void SetValue(object obj)
        {
            // NOTHING
        }

        public BindingInfo GetPropertyBindingByName(bool debugErrors = true)
        {
            return GetPropertyBindingByName(this.transform, _bindingProperty, debugErrors);
        }

        /// <summary>
        /// Search order: for each ViewModel from this object upward (inactive ones included), the
        /// full name first and then the split first/rest form; afterwards, CollectionBindings whose
        /// own binding name equals the first segment. A nearer ViewModel's nested match therefore
        /// wins over a farther one's direct match. Returns null when nothing matches.
        /// </summary>
        public static BindingInfo GetPropertyBindingByName(Transform bindingRoot, string propertyBindingName,
            bool debugErrors = true)
        {
            debugErrors = false;
            if (bindingRoot == null)
            {
                if (debugErrors)
                    Debug.LogWarningFormat("[Binding] Binding root cannot be null");

                return null;
            }

            if (string.IsNullOrEmpty(propertyBindingName))
            {
                if (debugErrors)
                    Debug.LogWarningFormat(bindingRoot, "[Binding] Null or empty binding found in Tranform named \"{0}\"",
                        bindingRoot.name);

                return null;
            }

            // check if it is a nested binding
            const string SEPARATOR = ".";
            // Splits at the first dot only: "A.B.C" gives propertyName "A" and nestedPropertyName
            // "B.C".
            int separatorIndex = propertyBindingName.IndexOf(SEPARATOR, StringComparison.Ordinal);

            string propertyName = separatorIndex >= 0
                ? propertyBindingName.Substring(0, separatorIndex)
                : propertyBindingName;
            string nestedPropertyName = separatorIndex >= 0
                ? propertyBindingName.Substring(separatorIndex + 1)
                : null;

            ////////////////////////////////
            // Search for ViewModel bindings
            _cachedViewModelList.Clear();
            bindingRoot.GetComponentsInParent<ViewModel>(true, _cachedViewModelList);

            // First, look for simple bindings
            for (int i = 0; i < _cachedViewModelList.Count; i++)
            {
                var viewModel = _cachedViewModelList[i];
                FieldInfo propertyBindingField = viewModel.GetPropertyBinding(propertyBindingName);
                if (propertyBindingField != null)
                {
                    return new BindingInfo(viewModel, propertyBindingField);
                }

                // Second, look for nested ViewModel bindings
                if (!string.IsNullOrEmpty(nestedPropertyName))
                {
                    InjectedPropertyBinding injectedPropertyBinding =
                        viewModel.GetInjectedPropertyBinding(propertyName, nestedPropertyName);
                    if (injectedPropertyBinding != null)
                    {
                        return new BindingInfo(viewModel, injectedPropertyBinding);
                    }
                }
            }

            /////////////////////////////////////
            // Look for nested CollectionBindings
            if (!string.IsNullOrEmpty(nestedPropertyName))
            {
                _cachedCollectionBindingList.Clear();
                bindingRoot.GetComponentsInParent(true, _cachedCollectionBindingList);

                for (int i = 0; i < _cachedCollectionBindingList.Count; i++)
                {
                    CollectionBinding col = _cachedCollectionBindingList[i];

                    // fix for the scenarios where the nested binding name is exactly the 
                    // same name as the element.
                    if (col.transform == bindingRoot)
                        continue;

                    // Compares the collection's own name after its last dot with the first
                    // segment, ignoring case.
                    if (!col._bindingPropertyName.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
                        continue;

                    InjectedPropertyBinding injectedPropertyBinding = col.GetInjectedPropertyBinding(bindingRoot, nestedPropertyName);

                    if (injectedPropertyBinding != null)
                        return new BindingInfo(col._viewModel, injectedPropertyBinding);
                }
            }


            ////////////////
            // failed

            if (debugErrors)
                Debug.LogWarningFormat(bindingRoot,
                    "[Binding] Nonexistent PropertyBinding \"{0}\" in parent hierarchy",
                    propertyBindingName);
            return null;
        }

        /// <summary>
        /// Pairs the ViewModel that owns a binding with the IPropertyBinding instance to subscribe
        /// to.
        /// </summary>
        public class BindingInfo
        {
            public BindingInfo(ViewModel viewModel, FieldInfo propertyBindingField)
            {
                ViewModel = viewModel;
                // Captures the object held in the field now; if the field is later reassigned,
                // this info keeps the earlier instance.
                PropertyBindingInstance = (IPropertyBinding) propertyBindingField.GetValue(viewModel);
                FullName = propertyBindingField.Name;
            }

            public BindingInfo(ViewModel viewModel, InjectedPropertyBinding injectedPropertyBindingInstance)
            {
                ViewModel = viewModel;
                PropertyBindingInstance = injectedPropertyBindingInstance;
                FullName = injectedPropertyBindingInstance.FullName;
            }

            public ViewModel ViewModel { get; private set; }

            public IPropertyBinding PropertyBindingInstance { get; private set; }

            public string FullName { get; private set; }

            public string Name
            {
                // Text after the last dot of FullName, or all of it when there is no dot.
                get { return FullName.Substring(FullName.LastIndexOf(".", StringComparison.Ordinal) + 1); }
            }
        }

        /// <summary>
        /// Reused buffers that avoid allocating on each lookup; every call clears them before
        /// filling.
        /// </summary>
        private static readonly List<ViewModel> _cachedViewModelList = new List<ViewModel>();
        private static readonly List<CollectionBinding> _cachedCollectionBindingList = new List<CollectionBinding>();


        /// <summary>
        /// Runs a lookup without storing the result or subscribing.
        /// </summary>
        public virtual void PreLoad()
        {
            GetPropertyBindingByName(false);
        }
    }
}
