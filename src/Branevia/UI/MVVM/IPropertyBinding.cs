/*
 * A binding raises OnPropertyChanged with an untyped value and exposes its Type.
 */
using System;

namespace Branevia.UI.MVVM
{
    public interface IPropertyBinding
    {
        event Action<object> OnPropertyChanged;
        Type Type { get; }
    }
}
