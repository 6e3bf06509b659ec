using System;

namespace Branevia.UI.MVVM.Attributes
{
    /// <summary>
    /// Marker attribute on PropertyBinding fields, with no data; bindings are found by field type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class BindPropertyAttribute : Attribute
    {
    }
}
