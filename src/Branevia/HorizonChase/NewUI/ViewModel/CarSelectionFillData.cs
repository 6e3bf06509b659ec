/*
 * Plain data holder pairing a stat label with four float fill amounts, with no behavior of its
 * own.
 */
using UnityEngine;
using UnityEngine.UI;
using Branevia.UI.MVVM;
using com.branevia.retroracers.model.item;
using com.branevia.retroracers.model.item.game.upgrade;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class CarSelectionFillData
	{
		public string Stat;
		public float Fill;
		public float FillSum;
		public float FillUpgrade;
		public float FillEndurance;
	}
}
