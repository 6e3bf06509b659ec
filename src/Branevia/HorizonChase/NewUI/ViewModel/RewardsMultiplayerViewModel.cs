/*
 * Holds only bound fields and no logic, so other code must fill and toggle them to draw one
 * player's result on the multiplayer rewards screen. Flags come in In/Out pairs for the title,
 * position, tokens and fuel sections, and the string bindings carry text already formatted for
 * display.
 */
using System.Collections.Generic;
using UnityEngine;
using Branevia.UI.MVVM;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.Input.Model;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class RewardsMultiplayerViewModel : Branevia.UI.MVVM.ViewModel
	{
		
		public PropertyBinding<bool>	TitleIn;
		public PropertyBinding<bool>	TitleOut;
		public PropertyBinding<bool>	PositionIn;
		public PropertyBinding<bool>	PositionOut;
		public PropertyBinding<bool>	TokensIn;
		public PropertyBinding<bool>	TokensOut;
		public PropertyBinding<bool>	FuelIn;
		public PropertyBinding<bool>	FuelOut;

		public PropertyBinding<bool>			BestPositionAny;
		public PropertyBinding<bool>			BestPositionThird;
		public PropertyBinding<bool>			BestPositionSecond;
		public PropertyBinding<bool>			BestPositionFirst;
		public PropertyBinding<bool>			BestCoins;
		public PropertyBinding<bool>			MaxCoins;
		public PropertyBinding<bool>			BestFuel;
		public PropertyBinding<bool>			MaxFuel;
		public PropertyBinding<EPlayerColor> 	PlayerColor;
		public PropertyBinding<IInputUser>		
												PlayerUser;
		public PropertyBinding<string>			PlayerName;
		public PropertyBinding<string>			PlayerTitleValue;
		public PropertyBinding<string> 			CoinValue;
		public PropertyBinding<string> 			CoinTotalValue;
		public PropertyBinding<string>			PositionValue;
		public PropertyBinding<string>			PositionSufix;
		public PropertyBinding<string>			Fuelvalue;
		 
		/// <summary>
		/// Public and serialized, so this list is filled in the Unity inspector under the Trophys
		/// header; nothing here reads it.
		/// </summary>
		[Header("Trophys")]
		public List<Transform> TrophyList = new List<Transform>();
		
		public PropertyBinding<bool>			ShowAnyPlaceFlag;
		public PropertyBinding<bool>			ShowDisqualifiedFlag;
		public PropertyBinding<bool>			ShowPositionText;
		public PropertyBinding<bool>			ShowDisqualified;
		
		/// <summary>
		/// A plain field rather than a binding, so assigning it notifies no view.
		/// </summary>
		public PlayerGameplayData Data;
	}
}
