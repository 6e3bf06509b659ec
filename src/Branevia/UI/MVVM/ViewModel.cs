/*
 * Unity component base that exposes its PropertyBinding<T> fields and public void methods to
 * binding components, resolving names to fields or methods by reflection. Construction fills every
 * PropertyBinding field with a fresh instance, so bindings can subscribe to OnPropertyChanged
 * before any value is set. A command name is looked up first on the view model's own type, then on
 * objects added with InjectObject, then through child CollectionBindings. Per-type lookups are
 * cached in static dictionaries shared by all view models. InjectObject stores an observable under
 * each of its BindingModelAttribute names, then makes the active Binding and CommandBinding
 * components below this object refresh.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using Branevia.DataStructures;
using Branevia.Messaging;
using Branevia.UI.MVVM.Attributes;
using Branevia.UI.MVVM.Bindings.GameObject;
using UnityEngine;

namespace Branevia.UI.MVVM
{
    public class ViewModel : MonoBehaviour
    {
        /// <summary>
        /// Raised once for each BindingModelAttribute name under which InjectObject stores an
        /// object, with that name and the object.
        /// </summary>
        public Action<string, object> OnObjectInjected;
        public Action OnShowEvent;
        public Action OnHideEvent;
        
        /// <summary>
        /// Field lookups include private and protected instance fields, so a PropertyBinding need
        /// not be public to be found.
        /// </summary>
        private const BindingFlags _bindingFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>
        /// Scratch lists reused by InjectObject and shared by every view model, so each refresh
        /// pass does not allocate a new list.
        /// </summary>
        private static readonly List<Binding> _bindings = new List<Binding>();
        private static readonly List<CommandBinding> _commandBindings = new List<CommandBinding>();

        /// <summary>
        /// Per view model type: property name to its PropertyBinding field, or to null when the
        /// name matched no valid field, so misses are not searched again.
        /// </summary>
        private static readonly AutoDictionary<Type, Dictionary<string, FieldInfo>> _propertyBindingCache = new AutoDictionary<Type, Dictionary<string, FieldInfo>>();
        /// <summary>
        /// Lifecycle and Unity methods that match the command signature but must never be offered
        /// as commands; the check is case-insensitive.
        /// </summary>
        private static readonly HashSet<string> _ignoredMethodNames = new HashSet<string>(new[] { "Awake", "Start", "OnEnable", "OnDisable", "OnDestroy", "CancelInvoke", "StopAllCoroutines", "OnShow", "OnHide" });
        /// <summary>
        /// Per view model type: method names found on that type itself; methods found on injected
        /// objects or collections are not stored here.
        /// </summary>
        private static readonly AutoDictionary<Type, Dictionary<string, MethodInfo>> _viewModelMethodCache = new AutoDictionary<Type, Dictionary<string, MethodInfo>>();
        private static Camera _cachedUiCamera;

        /// <summary>
        /// Injected objects keyed by their BindingModelAttribute name, compared case-insensitively,
        /// so "Shop" and "shop" share one slot.
        /// </summary>
        private readonly Dictionary<string, InjectedObjectData> _injectedObjects = new Dictionary<string, InjectedObjectData>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, InjectedPropertyBinding[]> _injectedPropertyBindings = new Dictionary<string, InjectedPropertyBinding[]>(StringComparer.OrdinalIgnoreCase);
        private List<CollectionBinding> _childrenCollectionBindings;
        protected ViewModel()
        {
            IEnumerable<FieldInfo> propertyBindings = GetAllPropertyBindings(this);
            foreach (FieldInfo fieldInfo in propertyBindings)
            {
                // Each field's type is some PropertyBinding<T>, which has a parameterless
                // constructor, so Activator can build it.
                object value = Activator.CreateInstance(fieldInfo.FieldType);
                // A Signal binding starts out holding a new Signal instead of the type's default
                // value.
                if (fieldInfo.FieldType.GetGenericArguments()[0] == typeof(Signal))
                {
                    ((PropertyBinding<Signal>)value).Value = new Signal();
                }
                fieldInfo.SetValue(this, value);
            }
        }

        public List<CollectionBinding> ChildrenCollectionBindings
        {
            get
            {
                // Filled lazily on first access, including inactive children, then kept until
                // RefreshCollectionBindings refills it.
                if (_childrenCollectionBindings == null)
                {
                    _childrenCollectionBindings = new List<CollectionBinding>();
                    GetComponentsInChildren<CollectionBinding>(true, _childrenCollectionBindings);
                }
                return _childrenCollectionBindings;
            }
        }

        public void RefreshCollectionBindings()
        {
            // Refills the same cached list in place with the current child CollectionBindings, so
            // callers holding the list see the update.
            GetComponentsInChildren(true, ChildrenCollectionBindings);
        }

        protected static Camera _uiCamera
        {
            get
            {
                if (_cachedUiCamera != null)
                {
                    return _cachedUiCamera;
                }
                // First throws InvalidOperationException when no camera named "UICamera" exists.
                // Unity's != null is false for a destroyed camera, so a destroyed one is looked up
                // again.
                return _cachedUiCamera = Camera.allCameras.First(cam => cam.gameObject.name == "UICamera");
            }
        }

        public class PropertyBinding<T> : IPropertyBinding
        {
            private T _value;
            public PropertyBinding()
            {
            }

            public event Action<object> OnPropertyChanged = delegate { };
            public T Value
            {
                get { return _value; }
                set
                {
                    // Assigning a value equal to the current one does nothing: setting 5 over 5
                    // raises no event. A null assignment always notifies, even when the value was
                    // already null.
                    if (value != null && value.Equals(_value))
                    {
                        return;
                    }
                    _value = value;
                    OnPropertyChanged(value);
                }
            }

            /// <summary>
            /// Re-sends the current value without changing it, so listeners that subscribed late
            /// can catch up.
            /// </summary>
            public void ForceBindingNotification()
            {
                OnPropertyChanged(_value);
            }

            public Type Type
            {
                get
                {
                    return typeof(T);
                }
            }
        }

        protected virtual void Awake()
        {
            // Includes inactive children, so every ActiveBinding's object is switched on before
            // its own logic runs.
            foreach (ActiveBinding activeBinding in GetComponentsInChildren<ActiveBinding>(true))
            {
                activeBinding.gameObject.SetActive(true);
            }
        }

        public virtual void SetData(object data)
        {
        }

        public static bool IsValidPropertyBinding(FieldInfo fieldInfo)
        {
            return fieldInfo != null && fieldInfo.FieldType.IsGenericType && fieldInfo.FieldType.GetGenericTypeDefinition() == typeof(PropertyBinding<>);
        }

        public IEnumerable<FieldInfo> GetAllPropertyBindings()
        {
            return GetAllPropertyBindings(this);
        }

        public static IEnumerable<FieldInfo> GetAllPropertyBindings(ViewModel viewModel)
        {
            return viewModel.GetType().GetFields(_bindingFlags).Where(IsValidPropertyBinding);
        }

        public FieldInfo GetPropertyBinding(string propertyName)
        {
            return GetPropertyBinding(this, propertyName);
        }

        public static FieldInfo GetPropertyBinding(ViewModel viewModel, string propertyName)
        {
            FieldInfo bindingInfo;
            var type = viewModel.GetType();
            // Results are stored per concrete type, because two view model types may use the same
            // field name for different fields.
            var fieldInfoCache = _propertyBindingCache.Get(type);

            if (fieldInfoCache.TryGetValue(propertyName, out bindingInfo))
            {
                return bindingInfo;
            }

            bindingInfo = type.GetField(propertyName, _bindingFlags);
            if (!IsValidPropertyBinding(bindingInfo))
            {
                bindingInfo = null;
            }

            // A null result is cached too, so a name that fails once fails every time without
            // another reflection lookup.
            fieldInfoCache[propertyName] = bindingInfo;
            return bindingInfo;
        }

        public static bool IsValidCommandBinding(MethodInfo methodInfo)
        {
            if (methodInfo == null || methodInfo.ReturnType != typeof(void))
            {
                return false;
            }

            // Enumerable.Contains with a comparer scans the set case-insensitively, so "onshow" is
            // rejected just like "OnShow".
            if (_ignoredMethodNames.Contains(methodInfo.Name, StringComparer.OrdinalIgnoreCase))
            {
                return false;
            }

            if (methodInfo.GetCustomAttributes(typeof(ExcludeFromBindingAttribute), true).Length > 0)
            {
                return false;
            }

            ParameterInfo[] parameterInfos = methodInfo.GetParameters();

            bool methodWithoutArguments = parameterInfos.Length == 0;
            // For example, void Buy() and void Select(Button b) qualify, while int Count() or void
            // Move(int x) do not.
            bool methodWithUnityComponentArgument = parameterInfos.Length == 1 && typeof(Component).IsAssignableFrom(parameterInfos[0].ParameterType);

            return methodWithoutArguments || methodWithUnityComponentArgument;
        }

        public MethodInfo GetCommandBinding(string methodName, Transform bindingRoot, out object targetObject, out Type parameterType)
        {
            return GetCommandBinding(this, bindingRoot, methodName, out targetObject, out parameterType);
        }

        public static MethodInfo FindMethod(object rootObject, string path)
        {
            object targetObject;
            return FindMethod(rootObject.GetType(), rootObject, path, out targetObject);
        }

        public static MethodInfo FindMethod(Type type, string path)
        {
            object targetObject;
            return FindMethod(type, null, path, out targetObject);
        }

        /// <summary>
        /// Walks a dotted path field by field, then looks up the last segment as a method. For
        /// "Cart.Items.Clear", it reads field Cart, then Items on Cart's field type, then gets
        /// method Clear. targetObject is the instance owning that method, or null when rootObject
        /// is null and only types are walked. It returns null as soon as a field is missing.
        /// </summary>
        public static MethodInfo FindMethod(Type type, object rootObject, string path, out object targetObject)
        {
            targetObject = null;

            int nextFieldIndex = path.IndexOf(".", StringComparison.OrdinalIgnoreCase);
            if (nextFieldIndex < 0)
            {
                targetObject = rootObject;
                return type.GetMethod(path);
            }

            string fieldName = path.Substring(0, nextFieldIndex);
            string remainingPrefix = path.Substring(nextFieldIndex + 1);
            
            FieldInfo nextFieldInfo = type.GetField(fieldName);
            if (nextFieldInfo == null)
            {
                return null;
            }

            object nextObject = rootObject == null ? null : nextFieldInfo.GetValue(rootObject);
            return FindMethod(nextFieldInfo.FieldType, nextObject, remainingPrefix, out targetObject);
        }


        public static MethodInfo GetCommandBinding(ViewModel viewModel, Transform bindingRoot, string methodName, out object targetObject, out Type parameterType)
        {
            // targetObject defaults to the view model and is replaced only when an injected object
            // or a collection supplies the method.
            targetObject = viewModel;
            parameterType = null;

            if (viewModel == null)
            {
                return null;
            }

            string viewModelName = viewModel.GetType().Name;
            // A name qualified with the view model's type name is reduced to the bare method: for
            // a ShopViewModel, "ShopViewModel.Buy" becomes "Buy".
            if (methodName.StartsWith(viewModelName + "."))
            {
                methodName = methodName.Substring(viewModelName.Length + 1);
            }

            MethodInfo methodInfo;
            var type = viewModel.GetType();
            var methodInfoCache = _viewModelMethodCache.Get(type);

            // Only own-type methods are cached, so on a hit targetObject correctly stays the view
            // model; the Component parameter type and the method's validity are read again.
            if (methodInfoCache.TryGetValue(methodName, out methodInfo))
            {
                // parameterType is the first parameter's type only when that type is a Component,
                // otherwise null.
                parameterType = methodInfo.GetParameters().Take(1).Select(p => p.ParameterType).FirstOrDefault(typeof(Component).IsAssignableFrom);
                return IsValidCommandBinding(methodInfo) ? methodInfo : null;
            }

            methodInfo = viewModel.GetType().GetMethod(methodName);
            if (methodInfo != null)
            {
                // Cached before the validity check, so a method found here that fails
                // IsValidCommandBinding is still stored, and is rejected again on every hit.
                methodInfoCache[methodName] = methodInfo;
            }
            else
            {
                // Each injected object is tried in turn; a name qualified with its key, such as
                // "Player.Jump", has the prefix stripped. The first object that yields a method
                // wins.
                foreach (KeyValuePair<string, InjectedObjectData> injectedPair in viewModel._injectedObjects)
                {
                    string injectedObjectName = injectedPair.Key;
                    string injectedMethodName = methodName;

                    if (methodName.StartsWith(injectedObjectName + "."))
                    {
                        injectedMethodName = methodName.Substring(injectedObjectName.Length + 1);
                    }

                    object injectedObject = injectedPair.Value.TargetObject;
                    methodInfo = FindMethod(injectedObject.GetType(), injectedObject, injectedMethodName, out targetObject);
                    if (methodInfo != null)
                    {
                        break;
                    }
                }
            }

            if (methodInfo == null)
            {
                List<CollectionBinding> collectionBindings = viewModel.ChildrenCollectionBindings;
                for (int i = 0; i < collectionBindings.Count; ++i)
                {
                    // Collections are tried only when neither the view model nor any injected
                    // object resolved the name. bindingRoot is dereferenced here, so it must be
                    // non-null to reach this step.
                    methodInfo = collectionBindings[i].GetCommandBinding(bindingRoot.gameObject, methodName, out targetObject);

                    if (methodInfo != null)
                    {
                        break;
                    }
                }
            }

            if (methodInfo == null)
            {
                return null;
            }

            ParameterInfo[] parameterInfos = methodInfo.GetParameters();
            if (parameterInfos.Length > 0 
                && typeof(Component).IsAssignableFrom(parameterInfos[0].ParameterType))
            {
                parameterType = parameterInfos[0].ParameterType;
            }

            // Validity is checked last, so a name that resolves to an invalid method returns null
            // rather than continuing to search later sources.
            return IsValidCommandBinding(methodInfo) ? methodInfo : null;
        }

        public IEnumerable<CommandBindingInfo> GetAllCommandBindings()
        {
            return GetAllCommandBindings(this);
        }

        public static IEnumerable<CommandBindingInfo> GetAllCommandBindings(ViewModel viewModel)
        {
            return GetAllCommandBindings(viewModel.GetType(), string.Empty);
        }

        /// <summary>
        /// Types on the current recursion path; a type already on the path yields no commands,
        /// which stops cycles such as a field whose type refers back to an enclosing type.
        /// </summary>
        private static readonly Stack<Type> _recursedTypes = new Stack<Type>();

        public static IEnumerable<CommandBindingInfo> GetAllCommandBindings(Type type, string prefix = "", int recursionCount = 0)
        {
            // Past 20 nested fields the walk throws rather than descending further.
            if (recursionCount > 20)
            {
                throw new StackOverflowException("Too many recursions in GetAllCommandBindings");
            }

            if (_recursedTypes.Contains(type))
            {
                return Enumerable.Empty<CommandBindingInfo>();
            }

            if (type == null)
            {
                return Enumerable.Empty<CommandBindingInfo>();
            }

            if (!string.IsNullOrEmpty(prefix))
            {
                prefix += ".";
            }

            // Names are dotted field paths: a view model field cart whose type has a public void
            // Clear gives FullName "cart.Clear", while the top level has no prefix.
            IEnumerable<CommandBindingInfo> methods = type.GetMethods().Where(IsValidCommandBinding).Select(methodInfo => new CommandBindingInfo
            {
                FullName = prefix + methodInfo.Name,
                MethodInfo = methodInfo,
            });

            // Types in these namespaces list their own methods but their fields are not explored.
            if (BindingModelInjector.DontRecurseNamespacePrefixes.Any(namespacePrefix => type.Namespace != null && type.Namespace.StartsWith(namespacePrefix, StringComparison.OrdinalIgnoreCase)))
            {
                return methods;
            }
            
            _recursedTypes.Push(type);
            
            FieldInfo[] fieldInfos = type.GetFields(_bindingFlags);
            foreach (FieldInfo fieldInfo in fieldInfos)
            {
                // Each recursive call runs during this loop, while the type is still on
                // _recursedTypes; only the method listing inside each call is evaluated lazily.
                methods = methods.Concat(GetAllCommandBindings(fieldInfo.FieldType, prefix + fieldInfo.Name, recursionCount + 1));
            }

            _recursedTypes.Pop();

            return methods;
        }

        protected void InjectObject<T>(T objectData) where T : IModelObservable
        {
            Type type = objectData.GetType();

            // Inherited attributes count too, and one object can be stored under several names,
            // one per attribute.
            object[] attributes = type.GetCustomAttributes(typeof(BindingModelAttribute), true);
            for (int i = 0; i < attributes.Length; i++)
            {
                string name = ((BindingModelAttribute)attributes[i]).GetName(type);

                InjectedObjectData injectedObjectData;
                if (_injectedObjects.TryGetValue(name, out injectedObjectData))
                {
                    // A previous object under the same name is disposed before being replaced.
                    injectedObjectData.Dispose();
                }

                _injectedObjects[name] = new InjectedObjectData(objectData, GetInjectedPropertyBindings(name));

                OnObjectInjected?.Invoke(name, objectData);
            }

            // Without includeInactive, only active bindings below this object are refreshed.
            GetComponentsInChildren(_bindings);
            for (int i = 0; i < _bindings.Count; ++i)
            {
                _bindings[i].RefreshBinding();
            }

            GetComponentsInChildren(_commandBindings);
            for (int i = 0; i < _commandBindings.Count; ++i)
            {
                _commandBindings[i].RefreshBinding();
            }
        }

        public InjectedObjectData GetInjectedObjectData(string targetName)
        {
            InjectedObjectData value;
            // Returns null when nothing is stored under the name; names match case-insensitively.
            _injectedObjects.TryGetValue(targetName, out value);
            return value;
        }

        public InjectedPropertyBinding GetInjectedPropertyBinding(string objectName, string propertyName)
        {
            // Returns null when no binding's FullName matches propertyName case-insensitively.
            return GetInjectedPropertyBindings(objectName).FirstOrDefault(injectedBinding => injectedBinding.FullName.Equals(propertyName, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerable<InjectedPropertyBinding> GetInjectedPropertyBindings(string bindingModelName)
        {
            InjectedPropertyBinding[] bindings;
            if (!_injectedPropertyBindings.TryGetValue(bindingModelName, out bindings))
            {
                bindings = new InjectedPropertyBinding[0];
                // An empty name, or a name with no injected object, yields an empty array.
                if (!string.IsNullOrEmpty(bindingModelName))
                {
                    var injectedObjectData = GetInjectedObjectData(bindingModelName);
                    if (injectedObjectData == null)
                    {
                        return bindings;
                    }

                    bindings = injectedObjectData.InjectedPropertyBindings.ToArray();
                    // Only non-empty arrays are cached, so an empty result is computed again next
                    // time, while a stored array is returned for that name from then on.
                    if (bindings.Length > 0)
                    {
                        _injectedPropertyBindings.Add(bindingModelName, bindings);
                    }
                }
            }

            return bindings;
        }
    }
}
