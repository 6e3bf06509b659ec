using System;

namespace Branevia.UI.MVVM.Attributes
{


    /// <summary>
    /// Lists the types a bindable property accepts. A property may repeat it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = false)]
    public class BindingTypesAttribute : Attribute
    {
        public Type[] Types;

        public BindingTypesAttribute(params Type[] types)
        {
            Types = types;
        }
    }
}
