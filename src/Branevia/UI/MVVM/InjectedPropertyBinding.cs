/*
 * Holds a value read by reflection from a target object along the dotted FullName: each segment
 * but the last is resolved once into a cached field or property chain, and the final member is the
 * _field or _property given at construction, or the object reached by the path itself when there
 * is none. UpdateValue walks the chain, reads the value and raises OnPropertyChanged only when it
 * differs from the stored one. The extension class looks a binding up by name ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Assertions;


namespace Branevia.UI.MVVM
{
    public class InjectedPropertyBinding : IPropertyBinding
    {
        // these FullName and Type are compatible with any other member info
        public readonly string FullName;
        public Type Type { get; private set; }

        // the value of the injected object
        public object Value { get; private set; }

        // the injected object notifier
        public event Action<object> OnPropertyChanged;


        private readonly FieldInfo _field;
        private readonly PropertyInfo _property;


        /// <summary>
        /// Copies member info, type and current value, but neither the cached path nor subscribers,
        /// so the copy resolves its path again on its first UpdateValue.
        /// </summary>
        public InjectedPropertyBinding(InjectedPropertyBinding other)
        {
            this.FullName = other.FullName;
            this.Type = other.Type;
            this.Value = other.Value;
            _field = other._field;
            _property = other._property;
        }

        /// <summary>
        /// Example: prefix "Car." and member Speed give FullName "Car.Speed". A member that is
        /// neither a field nor a property leaves FullName and Type null.
        /// </summary>
        public InjectedPropertyBinding(MemberInfo memberInfo, string prefix = "")
        {
            _field = memberInfo as FieldInfo;
            _property = memberInfo as PropertyInfo;

            if (_field != null)
            {
                this.FullName = prefix + _field.Name;
                this.Type = _field.FieldType;
            }
            else if (_property != null)
            {
                this.FullName = prefix + _property.Name;
                this.Type = _property.PropertyType;
            }
        }

        /// <summary>
        /// With no member info, UpdateValue reports the object reached at the end of the path
        /// itself.
        /// </summary>
        public InjectedPropertyBinding(string name, Type type)
        {
            this.FullName = name;
            this.Type = type;
        }

        public InjectedPropertyBinding(string name, object injectedObject)
            : this(name, injectedObject.GetType())
        {
        }


        // walk the path to override the FieldInfo and PropertyInfo path
        // this way we avoid walking every time we want to get the value for this property
        private readonly List<FieldInfo> _fieldPath = new List<FieldInfo>();
        private readonly List<PropertyInfo> _propertyPath = new List<PropertyInfo>();


        private string[] _path;
        private object _targetObject;

        /// <summary>
        /// Runs only once, so the members cached from the first target's type are reused for every
        /// later target. Each segment is looked up as a public field and as a public property; a
        /// segment matching neither records two nulls and leaves the type unchanged.
        /// </summary>
        private void ProcessPath(object targetObject)
        {
            if (_path != null)
                return;

            _path = FullName.Split('.');

            // calculate path value
            Type type = targetObject.GetType();
            // The last segment is skipped because it names the member already held in _field or
            // _property: "Car.Speed" caches one step, Car.
            for (int i = 0; i < _path.Length - 1; i++)
            {
                var field = type.GetField(_path[i]);
                var property = type.GetProperty(_path[i]);

                _fieldPath.Add(field);
                _propertyPath.Add(property);

                if (field != null)
                {
                    type = field.FieldType;
                }
                else if (property != null)
                {
                    type = property.PropertyType;
                }
            }
        }

        /// <summary>
        /// Updates the value directly in the target binding
        /// </summary>
        /// <param name="targetValue"></param>
        public void UpdateValueDirectly(object targetValue)
        {
            // object.Equals treats two nulls as equal, so clearing an already-null value raises no
            // event.
            if (Equals(Value, targetValue)) return;

            this.Value = targetValue;
            if (OnPropertyChanged != null)
                OnPropertyChanged(Value);
        }

        public void UpdateValue(object targetObject)
        {
            ProcessPath(targetObject);
            if (_path != null)
            {
                for (int i = 0; i < _path.Length - 1; i++)
                {
                    // A null on the way leaves _targetObject null, so the update below returns
                    // early and the previous Value stays with no event.
                    if (targetObject == null)
                        break;

                    var field = _fieldPath[i];
                    var property = _propertyPath[i];

                    // A step with neither member leaves the object unchanged, and the walk
                    // continues from it.
                    if (field != null)
                    {
                        targetObject = field.GetValue(targetObject);
                    }
                    else if (property != null)
                    {
                        targetObject = property.GetValue(targetObject, null);
                    }
                }

                _targetObject = targetObject;
            }

            if (_targetObject == null)
                return;

            if (_field != null)
            {
                UpdateValueDirectly(_field.GetValue(_targetObject));
            }
            else if (_property != null)
            {
                UpdateValueDirectly(_property.GetValue(_targetObject, null));
            }
            else
            {
                UpdateValueDirectly(_targetObject);
            }
        }
    }

    public static class InjectedBindingListExtensions
    {
        /// <summary>
        /// Returns the first entry whose FullName matches ignoring case, or null when none does.
        /// </summary>
        public static InjectedPropertyBinding FindInjectedBindingByName(this IList<InjectedPropertyBinding> list,
            string name)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].FullName.Equals(name, StringComparison.OrdinalIgnoreCase))
                    return list[i];
            }

            return null;
        }
    }
}
