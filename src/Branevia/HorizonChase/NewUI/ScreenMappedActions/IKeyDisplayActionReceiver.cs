/*
 * Receives a key display item to act on, with a flag for simulating events.
 */
using Branevia.HorizonChase.Model.UI;

namespace Branevia.HorizonChase.NewUI.ScreenMappedActions
{
    public interface IKeyDisplayActionReceiver
    {
        void Invoke(KeyDisplayDataItem item, bool simulateEvents);
    }
}
