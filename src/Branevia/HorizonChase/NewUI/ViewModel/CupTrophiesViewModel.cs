/*
 * Holds string bindings for a cup's gold, pro, car and upgrade tallies; the cup complete and cup
 * progress views write collected counts and "/"-prefixed totals into them.
 */
using Branevia.UI.MVVM;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class CupTrophiesViewModel : SingletonViewModel<CupTrophiesViewModel>
    {
        public PropertyBinding<string> GoldCollected;
        public PropertyBinding<string> GoldTotal;
        public PropertyBinding<string> ProCollected;
        public PropertyBinding<string> ProTotal;
        public PropertyBinding<string> CarsCollected;
        public PropertyBinding<string> CarsTotal;
        public PropertyBinding<string> UpgradeCollected;
        public PropertyBinding<string> UpgradeTotal;
    }
}
