using System;

namespace Branevia.UI.MVVM.Attributes
{


    /// <summary>
    /// Lists the types a binding accepts. A binding may repeat it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class BindingTypesAttribute : Attribute
    {
        public Type[] Types;

        public BindingTypesAttribute(params Type[] types)
        {
            Types = types;
        }
    }
}
