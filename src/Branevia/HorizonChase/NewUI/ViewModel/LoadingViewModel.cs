/*
 * Picks a random localized loading tip and clears the network error flag on each enable;
 * ShowNetworkError sets the flag.
 */
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class LoadingViewModel : Branevia.UI.MVVM.SingletonViewModel<LoadingViewModel>
	{
		private int _tipMin = 1;
		private int _tipMax = 32;
		private string _tipKey = "tip_";

		#region Bindings

		public Branevia.UI.MVVM.ViewModel.PropertyBinding<string> TipText;

		public Branevia.UI.MVVM.ViewModel.PropertyBinding<bool> NetworkError;

		#endregion

		private void OnEnable()
		{
			// The int overload of Random.Range excludes its maximum, so the default keys run from
			// tip_1 to tip_31.
			TipText.Value = TextLocalization.Localize(string.Format(_tipKey + "{0}", Random.Range(_tipMin, _tipMax)));
			NetworkError.Value = false;
		}

		public void ShowNetworkError()
		{
			NetworkError.Value = true;
		}

		/// <summary>
		/// Switches to tip_demo_ keys, with range as the excluded maximum: 6 gives tip_demo_1 to
		/// tip_demo_5. The change takes effect at the next enable.
		/// </summary>
		public void SetTipsForDemo(int range)
		{
			_tipKey = "tip_demo_";
			_tipMax = range;
		}
	}
}
