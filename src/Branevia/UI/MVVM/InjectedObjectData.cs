using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Branevia.UI.MVVM.Attributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace Branevia.UI.MVVM
{
    /// <summary>
    /// InjectedObjectData: Contains a list of PropertyBindings and the target objejct
    /// that already called the "UpdateValue method with the given object to bind into".
    /// </summary>
    public class InjectedObjectData : IModelObserver, IDisposable
    {
        // properties list that exist in the target object
        public List<InjectedPropertyBinding> InjectedPropertyBindings;

        // property that lets the root named object to be overriden
        public InjectedPropertyBinding InjectedRootPropertyBinding;

        public InjectedObjectData(object target, string rootName = null)
            : this(target, rootName, null)
        {
        }

        public InjectedObjectData(object target, IEnumerable<InjectedPropertyBinding> existingBindings)
            : this(target, null, existingBindings)
        {
        }

        /// <summary>
        /// Order matters. Existing bindings come first so they win name lookups, then
        /// "&lt;object&gt;", then the type's own injectable members, unless a binding with that
        /// name already exists.
        /// </summary>
        public InjectedObjectData(object target, string rootName, IEnumerable<InjectedPropertyBinding> existingBindings)
        {
            TargetObject = target;

            // if the object is observable (e.g. it's a ModelList or a ModelMap), then we subscribe this object to be notified of changes
            if (ObservableObject != null)
            {
                // Subscribing here pairs with Dispose, which must be called to unsubscribe.
                ObservableObject.Subscribe(this);
            }

            InjectedPropertyBindings = new List<InjectedPropertyBinding>();

            // first: insert existing bindings overriden
            if (existingBindings != null)
                InjectedPropertyBindings.AddRange(existingBindings);

            // second: insert Full target type (we won't override this after :C)
            this.InjectedPropertyBindings.Add(new InjectedPropertyBinding("<object>", target.GetType()));

            // third: insert injected properties given the target
            ReadOnlyCollection<InjectedPropertyBinding> list = BindingModelInjector.GetInjectedPropertyBindingsForType(target.GetType());
            foreach (var binding in list)
            {
                // Avoid overriding existing bindings with the same name!
                if (InjectedPropertyBindings.FindInjectedBindingByName(binding.FullName) == null)
                    InjectedPropertyBindings.Add(new InjectedPropertyBinding(binding));
            }

            // Final: initialize all injected property bindings
            for (int i = 0; i < InjectedPropertyBindings.Count; i++)
            {
                InjectedPropertyBindings[i].UpdateValue(target);
            }

            // Override the "Root" property binding
            if (!string.IsNullOrEmpty(rootName))
            {
                // Added last and set directly, so it always holds the whole target. A lookup by
                // name can still return an earlier binding with the same name.
                var overridenRootBinding = new InjectedPropertyBinding(rootName, target);
                InjectedPropertyBindings.Add(overridenRootBinding);
                overridenRootBinding.UpdateValueDirectly(target);
            }
        }

        // get the injected objecet
        public object TargetObject { get; private set; }

        // get the injected object as an observable instance (null if not observable)
        public IModelObservable ObservableObject
        {
            get { return TargetObject as IModelObservable; }
        }

        // get a property by name inside this object
        public InjectedPropertyBinding GetInjectedPropertyBinding(string propertyName)
        {
            for (int i = 0; i < InjectedPropertyBindings.Count; i++)
            {
                if (InjectedPropertyBindings[i].FullName.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
                {
                    return InjectedPropertyBindings[i];
                }
            }

            return null;
        }

        // ------------------------- IDisposable

        public void Dispose()
        {
            if (ObservableObject != null)
            {
                ObservableObject.Unsubscribe(this);
            }
        }

        /// <summary>
        /// The data passed in replaces the target for every binding, including "&lt;object&gt;".
        /// </summary>
        public void OnDataChanged(object data)
        {
            for (int i = 0; i < InjectedPropertyBindings.Count; i++)
            {
                InjectedPropertyBindings[i].UpdateValue(data);
            }
        }
    }
}
