/*
 * Drives one float shader property from a bound value. Awake picks up a UISetMesh or Renderer on
 * the same object and turns the property name into an id. OnEnable clears the cached value.
 * SetValue writes to the material only when the value has changed and the material has the
 * property.
 */
using Branevia.UI.MVVM.Bindings.Graphic;
using UnityEngine;
using Branevia.UI.MVVM.Attributes;

namespace Branevia.Dalmero.Common.MVVM.Bindings.Renderer
{
	[BindingTypes(typeof(float))]
	public class ShaderParameterBinding : Branevia.UI.MVVM.Binding
	{
        [SerializeField]
        private string _shaderProperty;

        private UnityEngine.Renderer _renderer;
        private UISetMesh _uiSetMesh;

        private int _propertyId;

	    private float _lastValue;

        /// <summary>
        /// Prefers the UISetMesh target material over the Renderer's, and returns null when neither
        /// component is present.
        /// </summary>
        private UnityEngine.Material _material
        {
            get
            {
                if (_uiSetMesh != null)
                {
                    return _uiSetMesh.TargetMaterial;
                }
                if (_renderer != null)
                {
                    return _renderer.material;
                }
                return null;
            }
        }

        protected override void Awake()
		{
            _renderer = GetComponent<UnityEngine.Renderer>();
            _uiSetMesh = GetComponent<UISetMesh>();

            _propertyId = Shader.PropertyToID(_shaderProperty);
            base.Awake();
		}

	    protected override void OnEnable()
	    {
	        base.OnEnable();

	        // Infinity stands for "nothing applied yet", so the first value after each enable
	        // reaches the material even if it equals the last one written.
	        _lastValue = Mathf.Infinity;
	    }

        protected override void SetValue(object val)
        {
            if (val == null)
            {
                return;
            }

            // The unboxing cast needs a boxed float; a boxed int or double here throws
            // InvalidCastException.
            var v = (float) val;
            if (v != _lastValue && _material != null && _material.HasProperty(_propertyId))
            {
                _lastValue = v;
                _material.SetFloat(_shaderProperty, v);
            }
        }
	}
}
