/*
 * Resolves a configured method name to a void method on an enclosing ViewModel and calls it on
 * demand. Resolution walks the ViewModels from this object upward, nearest first, and stops at the
 * first one that yields a method; a method that returns a value or has an ambiguous name is
 * skipped. Awake and OnEnable resolve without logging, Start retries with warnings if Awake
 * failed, and RefreshBinding resolves again while the binding is active. Subclasses call Invoke
 * from their control events.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Reflection;
using JetBrains.Annotations;
using System.Collections.Generic;

namespace Branevia.UI.MVVM
{
    /// <summary>
    /// This is the base class for command bindings. Command bindings are responsible
    /// for binding some event on a control to a command in the view model.
    /// </summary>
    public class CommandBinding : MonoBehaviour
    {
        [SerializeField]
        [UsedImplicitly]
        private string _methodName;

        public class CommandMethod
        {
            public CommandBinding Sender;
            public ViewModel ViewModel;
            public object Target;
            public MethodInfo MethodInfo;
            public System.Type ParameterType;

            /// <summary>
            /// When ParameterType is set, the method receives the component of that type from the
            /// sending binding's object; otherwise it is called with no arguments.
            /// </summary>
            public void InvokeMethod()
            {
                MethodInfo.Invoke( Target, ParameterType == null ? null : new [] { Sender.GetComponent( ParameterType ) } );
            }
        };

        /// <summary>
        /// the valid method we will call
        /// </summary>
        private CommandMethod _targetMethod;

        /// <summary>
        /// true if we'd like to attempt to late-bind on Start
        /// </summary>
        private bool _tryToGetMethodOnStart;

        /// <summary>
        /// We allocate memory once for allocated array of ViewModel.
        /// </summary>
        private static readonly List< ViewModel > _cachedViewModelList;

        /// <summary>
        /// A single list shared by every instance is refilled on each lookup, so resolving a method
        /// does not allocate a new list.
        /// </summary>
        static CommandBinding()
        {
            _cachedViewModelList = new List< ViewModel >();
        }

        public bool HasTargetMethod
        {
            get { return _targetMethod != null; }
        }

        /// <summary>
        /// initialize
        /// </summary>
        protected virtual void Awake()
        {
            // A failed quiet attempt here sets a flag so that Start tries again once the other
            // objects' Awake calls have run.
            _targetMethod = GetMethodByName( false );

            if ( null == _targetMethod )
            {
                _tryToGetMethodOnStart = true;
            }
        }
	
        /// <summary>
        /// late time initialize
        /// </summary>
        protected virtual void Start()
        {
            if ( _tryToGetMethodOnStart )
            {
                // This retry logs why resolution failed.
                _targetMethod = GetMethodByName();
            }
        }

        protected virtual void OnEnable()
        {
            // Each enable resolves again and replaces the stored result, even with null.
            _targetMethod = GetMethodByName( false );
        }

        public void RefreshBinding()
        {
			// reduce the number of debug messages
			if( !isActiveAndEnabled )
			{
				return;
			}

            // A binding that is not active keeps its previous target until its next OnEnable.
            _targetMethod = GetMethodByName( false );
        }

        /// <summary>
        /// invoke the target method, if we know it
        /// </summary>
        protected void Invoke()
        {
            // Does nothing when no method was resolved.
            if ( _targetMethod != null )
            {
                _targetMethod.InvokeMethod();
            }
        }

        public CommandMethod GetMethodByName( bool debugErrors = true )
        {
            return GetMethodByName( transform, _methodName, debugErrors );
        }

        /// <summary>
        /// Returns null, with an optional warning, when the root is null, the name is empty or no
        /// ViewModel matches.
        /// </summary>
        public CommandMethod GetMethodByName( Transform commandBindingRoot, string methodName, bool debugErrors = true  )
        {
            if ( commandBindingRoot == null )
            {
                if ( debugErrors )
                {
                    Debug.LogWarningFormat( "[CommandBinding::TryGetValidMethod] Command binding root cannot be null." );
                }

                return null;
            }

            // error conditions
            if ( string.IsNullOrEmpty( methodName ) )
            {
                if ( debugErrors )
                {
                    Debug.LogWarningFormat( commandBindingRoot, "[CommandBinding::TryGetValidMethod] {0}: method is empty", commandBindingRoot.name );
                }

                return null;
            }

            // Inactive ViewModels are included, and the walk starts at the root itself.
            commandBindingRoot.GetComponentsInParent< ViewModel >( true, _cachedViewModelList );
            //Find the first view model with the appropriate method
            CommandMethod commandMethod = null;
            foreach( var viewModel in _cachedViewModelList )
            {
                commandMethod = FindMethodInViewModel( viewModel, commandBindingRoot, methodName, debugErrors );
                if( commandMethod != null )
                {
                    break;
                }
            }

            if ( commandMethod == null )
            {
                if ( debugErrors )
                {
                    Debug.LogWarningFormat( commandBindingRoot, "[CommandBinding::TryGetValidMethod] Could not find a method named \"{0}\".", methodName );
                }

                return null;
            }

            return commandMethod;
        }

        private CommandMethod FindMethodInViewModel( ViewModel viewModel, Transform bindingRoot, string methodName, bool debugErrors = true )
        {
            MethodInfo methodInfo;
            System.Type parameterType;
            object targetObject;
            try
            {
                methodInfo = viewModel.GetCommandBinding( methodName, bindingRoot, out targetObject, out parameterType );
            }
            catch ( System.Reflection.AmbiguousMatchException )
            {
                if ( debugErrors )
                {
                    Debug.LogWarning( "[CommandBinding::TryGetValidMethod] ViewModel found (" + viewModel.name + "), but more than one method is named \"" + methodName + "\"" );
                }

                return null;
            }

            if ( methodInfo == null )
            {
                return null;
            }

            // Methods that return a value are rejected, so an outer ViewModel with a void method
            // of that name can still match.
            if ( methodInfo.ReturnType != typeof( void ) )
            {
                return null;
            }

            return new CommandMethod
            {
                Sender = this,
                ViewModel = viewModel,
                Target = targetObject,
                MethodInfo = methodInfo,
                ParameterType = parameterType
            };
        }
    }
}
