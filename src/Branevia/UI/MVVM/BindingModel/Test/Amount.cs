/*
 * A struct wrapping a single int Value, in the binding test namespace.
 */
using UnityEngine;

namespace Branevia.UI.MVVM.BindingModel.Test
{
    public struct Amount
    {
        public int Value;
    }
}
