using System;
using UnityEngine;

namespace Branevia.UI.Base
{
    /// <summary>
    /// Marks a string (or list of strings) field that holds UI state names.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class UIStateAttribute : PropertyAttribute
    {
    }
}
