using Branevia.Utilities;

namespace Branevia.Messaging
{
    /// <summary>
    /// The signals bound through MVVM; the behaviour is BraneviaSignal's.
    /// </summary>
    public class Signal : BraneviaSignal
    {
    }

    public class Signal<T> : BraneviaSignal<T>
    {
    }
}
