/*
 * Mirrors a bound collection as pooled instances of ItemPrefab under this transform. SetValue
 * copies the collection into an array, resizes the pool to match, hands each element to that
 * instance's ViewModel and places the instances in order from a base sibling index. When
 * InjectDataObjects is set, it also keeps one InjectedObjectData per element, so child bindings
 * can find that element's properties and commands through GetInjectedPropertyBinding and
 * GetCommandBinding. PreLoad decides whether the prefab is an in-scene template to hide and where
 * instances start. Index lookups succeed only for positions that have both an instance and
 * injected data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Branevia.Patterns.ObjectPool;
using UnityEngine;
using UnityEngine.UI;

using Branevia.UI.MVVM.Attributes;
using Branevia.UI.MVVM.Bindings.GameObject;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.Utilities;

namespace Branevia.UI.MVVM
{
    /// <summary>
    /// This is a binding that associates a collection property of a ViewModel with a ViewModel prefab.
    /// For each item in the collection, one instance of the prefab will be created and associated with
    /// that item.
    /// </summary>
    [BindingTypes( typeof(IEnumerable) )]
    public class CollectionBinding : Binding
    {
        /// <summary>
        /// The prefab that will be instantiated for each item in the bound collection
        /// </summary>
        [Tooltip( "The prefab that will be instantiated for each item in the bound collection" )]
        public GameObject ItemPrefab;

        /// <summary>
        /// Set whether we'll inject data objects to make their data available to child bindings
        /// </summary>
        [Tooltip( "Set whether we'll inject data objects to make their data available to child bindings" )]
        public bool InjectDataObjects;

        /// <summary>
        /// Set whether we'll disable and re-enable all objects when calling SetValue
        /// </summary>
        [Tooltip( "Set whether we'll disable and re-enable all objects when calling SetValue" )]
        public bool RefreshObjects = true;

        /// <summary>
        /// When set, every non-empty update selects the first Selectable found inside the first
        /// instance.
        /// </summary>
        public bool SetFirstItemAsSelected;

        /// <summary>
        /// Number of item instances created ahead of time on PreLoad
        /// </summary>
        public int PreWarmCount;

        public class CollectionBindingItemList : PoolableList
        {
        }

        protected CollectionBindingItemList _itemsList;//holds the prefab instances.
        /// <summary>
        /// True when ItemPrefab lives under this object. The template stays hidden except for the
        /// time SetValue is running.
        /// </summary>
        protected bool _isTemplateObject;
        /// <summary>
        /// Guards against re-entry. A SetValue call made while an update is running, for example
        /// from the enable callbacks of the refresh, is ignored.
        /// </summary>
        private bool _isSettingValue;
       
        /// <summary>
        /// Sibling index given to the first instance. PreLoad sets it to the template's own index,
        /// or to the child count when the prefab is external.
        /// </summary>
        private int _baseSiblingIndex;
        /// <summary>
        /// Filled in element order, so entry i describes the element shown by pool instance i.
        /// </summary>
        private readonly List< InjectedObjectData > _injectedObjects = new List< InjectedObjectData >();

        /// <summary>
        /// Requires the pool to exist, which means SetValue, a pre-warming PreLoad or an index
        /// lookup must have run first.
        /// </summary>
        public Component this[ int index ]
        {
            get
            {
                return _itemsList[ index ];
            }
        }

        /// <summary>
        /// Created lazily, once. The template is read from ItemPrefab at that moment, so a later
        /// change to ItemPrefab does not reach the pool.
        /// </summary>
        private void InitializeList()
        {
            if ( _itemsList != null )
            {
                return;
            }

            _itemsList = new CollectionBindingItemList
            {
                Parent = transform,
                Template = ItemPrefab != null ? ItemPrefab.transform : null
            };
        }

        protected override void OnDestroy()
        {
            //kill off the item prefabs
            if ( _itemsList != null )
            {
                var list = _itemsList;
                // Destroys every instance the list enumerates before the base cleanup runs.
                foreach ( var component in list )
                {
                    Destroy( component.gameObject );
                }
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Called when the value of the property being bound changes.
        /// Creates or reuses one item instance per element of the bound collection.
        /// </summary>
        /// <param name="val">The new value of the bound property.</param>
        protected override void SetValue( object val )
        {
            InitializeList();

            if ( _isSettingValue )
            {
                return;
            }
            _isSettingValue = true;

            // Data injected for the previous value is disposed before the rebuild, so no entry
            // outlives the collection it came from.
            for (var i = 0; i < _injectedObjects.Count; i++)
            {
                _injectedObjects[i].Dispose();
            }
            _injectedObjects.Clear();

            if ( val is IEnumerable && ItemPrefab != null )
            {
                var item = val as IEnumerable;
                // Arrays are used as they are, and any other enumerable is copied once, so the
                // count and indexing stay stable. For example, a three-item list becomes an object
                // array of length 3.
                var objects = item as object[] ?? Enumerable.Cast<object>(item).ToArray();

                if ( _isTemplateObject )
                {
                    ItemPrefab.SetActive( true );
                }

                // The pool is sized to exactly the element count, so a collection that shrinks
                // leaves fewer instances active.
                _itemsList.SetActiveCount( objects.Length );

                var selectView = GetComponentInParent<HorizonChaseView>();
                var selectable = ItemPrefab.GetComponent<Selectable>();
                // register navigation for each entry
                if ( selectView != null && selectable != null )
                {
                    for ( var i = 0; i < objects.Length; i++ )
                    {
                        selectView.RegisterClone( selectable, _itemsList[ i ].GetComponent<Selectable>() );
                    }
                }

                for ( var i = 0; i < objects.Length; i++ )
                {
                    // Special case when the value of a binding is a ViewModel
                    // used to inject "View->ViewModel->Object->ViewModel->Object->..." infinitly
                    var viewModel = _itemsList[i].GetComponent<ViewModel>();
                    if ( viewModel != null )
                    {
                        viewModel.SetData( objects[i] );
                    }

                    // For example, with a base index of 2, three items go to sibling indices 2, 3
                    // and 4.
                    _itemsList[ i ].transform.SetSiblingIndex( _baseSiblingIndex + i );

                    if ( InjectDataObjects )
                    {
                        // Entries are labelled with the bound property's full name.
                        _injectedObjects.Add( new InjectedObjectData( objects[ i ], _bindingInfo.FullName ) );
                    }
                }

                if ( _isTemplateObject )
                {
                    ItemPrefab.SetActive( false );
                }

                // Inactive ActiveBindings are included. Those inside the template's own hierarchy
                // are skipped, so the template is not switched back on.
                var activeBindings = GetComponentsInChildren< ActiveBinding >( true );
                for ( var i = 0; i < activeBindings.Length; ++i )
                {
                    // activate all children
                    if ( activeBindings[ i ].transform.IsChildOf( ItemPrefab.transform ) )
                    {
                        continue;
                    }
                    activeBindings[ i ].gameObject.SetActive( true );
                }

                if ( RefreshObjects )
                {
                    // Turning the object off and on again reruns OnDisable and OnEnable on it and
                    // its active children.
                    gameObject.SetActive( false );
                    gameObject.SetActive( true );
                }

                if ( SetFirstItemAsSelected && objects.Length > 0 )
                {
                    var firstSelectable = _itemsList[ 0 ].GetComponentInChildren< Selectable >();
                    if ( firstSelectable != null )
                    {
                        SelectionHelper.Select( firstSelectable.gameObject );
                    }       
                }
            }
            else
            {
                // Null, a value that is not enumerable, or a missing prefab all empty the pool.
                _itemsList.SetActiveCount( 0 );
            }

            _isSettingValue = false;
        }

        /// <summary>
        /// Returns the position of the instance that is obj or contains it, or -1. Only positions
        /// that also have injected data are searched, so this always returns -1 when
        /// InjectDataObjects is off.
        /// </summary>
        private int GetObjectIndex( GameObject obj )
        {
            InitializeList();

            for( int i = 0; i < _itemsList.Count && i < _injectedObjects.Count; i++)
            {
                if( obj.transform.IsChildOf( _itemsList[ i ].transform ) )
                {
                    return i;
                }
            }

            return -1;
        }

        public InjectedPropertyBinding GetInjectedPropertyBinding( Component component, string propertyName )
        {
            return GetInjectedPropertyBinding( component.gameObject, propertyName );
        }

        public InjectedPropertyBinding GetInjectedPropertyBinding( GameObject obj, string propertyName )
        {
            int i = GetObjectIndex( obj );
            return i >= 0 ? GetInjectedPropertyBinding( i, propertyName ) : null;
        }

        public InjectedPropertyBinding GetInjectedPropertyBinding( int index, string propertyName )
        {
            // Both lists bound the index, so a position without injected data returns null.
            if( index < 0 || index >= _itemsList.Count || index >= _injectedObjects.Count )
            {
                return null;
            }

            return _injectedObjects[ index ].InjectedPropertyBindings.FindInjectedBindingByName( propertyName );
        }

        public MethodInfo GetCommandBinding( GameObject obj, string methodName, out object targetObject )
        {
            targetObject = null;

            int i = GetObjectIndex( obj );
            return i >= 0 ? GetCommandBinding( i, methodName, out targetObject ) : null;
        }

        public MethodInfo GetCommandBinding( int index, string methodName, out object targetObject )
        {
            targetObject = null;

            if( index < 0 || index >= _itemsList.Count || index >= _injectedObjects.Count )
            {
                return null;
            }

            var elementType = GetElementType();
            if ( elementType == null )
            {
                return null;
            }

            // For example, with _bindingPropertyName "Items", "Items.Buy" becomes "Buy". Names
            // without the prefix are used as they are.
            if( methodName.StartsWith( _bindingPropertyName + "." ) )
            {
                methodName = methodName.Substring( _bindingPropertyName.Length + 1 );
            }

            return ViewModel.FindMethod( elementType, _injectedObjects[ index ].TargetObject, methodName, out targetObject );
        }

        /// <summary>
        /// Derives the element type from the bound property's declared type. An array gives its
        /// element type, a generic type gives its first type argument (List&lt;Car&gt; gives Car),
        /// and a non-generic collection gives null. The binding info is resolved the first time it
        /// is needed.
        /// </summary>
        public Type GetElementType()
        {
            if ( _bindingInfo == null )
            {
                _bindingInfo = this.GetPropertyBindingByName( false );
            }

            if ( _bindingInfo == null )
            {
                return null;
            }

            var collectionType = _bindingInfo.PropertyBindingInstance.Type;
            if ( collectionType.IsArray )
            {
                return collectionType.GetElementType();
            }

            var genericArguments = collectionType.GetGenericArguments();
            if (genericArguments.Length < 1)
            {
                return null;
            }

            return genericArguments[ 0 ];
        }

        public override void PreLoad()
        {
            var elementType = GetElementType();
            if ( elementType != null )
            {
                // Requests the injected bindings for the element type ahead of the first SetValue.
                BindingModelInjector.GetInjectedPropertyBindingsForType( elementType );
            }

            // Creates PreWarmCount instances ahead of time. This happens before the template check
            // below.
            if ( PreWarmCount > 0 )
            {
                InitializeList();
                _itemsList.SetActiveCount( PreWarmCount );
            }

            if (ItemPrefab == null)
            {
                Debug.LogWarning( "CollectionBinding has no itemPrefab assigned so it won't do anything", this );
            }  
            else if ( ItemPrefab.transform.IsChildOf( gameObject.transform ) )
            {
                ItemPrefab.SetActive( false );

                _isTemplateObject = true;
                _baseSiblingIndex = ItemPrefab.transform.GetSiblingIndex();
            }
            else
            {
                // An external prefab's instances are placed after the children already present.
                _baseSiblingIndex = transform.childCount;
            }
        }
    }
}
