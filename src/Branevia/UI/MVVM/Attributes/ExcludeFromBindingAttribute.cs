/*
 * Marker attribute with no data; only its presence carries meaning.
 */
using System;

namespace Branevia.UI.MVVM.Attributes
{
    public class ExcludeFromBindingAttribute : Attribute
    {
        public ExcludeFromBindingAttribute()
        {
            
        }
    }
}
