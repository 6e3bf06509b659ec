/*
 * Turns constructor arguments into binding names: strings are taken as they are, while a Type
 * contributes the name each of its BindingModelAttributes builds from it. Null and any other
 * argument kind add nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branevia.UI.MVVM.Attributes
{
    /// <summary>
    /// Attribute used to specify the PropertyBinding injection points for the given properties
    /// where only the public properties/fields will be binded
    /// 
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class InjectsAttribute : Attribute
    {
        public string[] Names;

        public InjectsAttribute(params object[] targets)
        {
            List<string> names = new List<string>();
            foreach (var target in targets)
            {
                if (target is string)
                {
                    names.Add(target as string);
                }
                else if (target is Type)
                {
                    Type targetType = (Type) target;
                    // Inherited attributes are included; a type without any adds no names.
                    BindingModelAttribute[] customAttributes =
                        (BindingModelAttribute[]) targetType.GetCustomAttributes(typeof(BindingModelAttribute), true);
                    names.AddRange(
                        customAttributes.Select(x => x.GetName(targetType))
                        );
                }
            }
            Names = names.ToArray();
        }
    }
}
