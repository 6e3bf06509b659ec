using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using Branevia.UI.MVVM;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    /// <summary>
    /// Title for the end of an endurance run.
    /// </summary>
    public class EnduranceDefeatTitleViewModel : Branevia.UI.MVVM.ViewModel
    {
        #region fields

        public PropertyBinding<bool> MadeItToTheEnding;

        #endregion

        #region mono

        private void OnEnable()
        {
            var enduranceData = StaticData.GameModeData as EnduranceGameModeData;
            if (enduranceData != null)
            {
                // A run that finished but was disqualified does not count as reaching the ending.
                // Outside endurance the binding defaults to true.
                MadeItToTheEnding.Value = enduranceData.HasFinished && !enduranceData.WasDisqualified;
            }
            else
            {
                MadeItToTheEnding.Value = true;
            }
        }

        #endregion
    }
}
