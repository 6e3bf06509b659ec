/*
 * Resource-backed singleton asset that lists settings per gameplay title (weight and maximum event
 * count) and looks them up by title.
 */
using System;
using Branevia.Pattern.Singleton;
using System.Collections.Generic;
using UnityEngine;

namespace Branevia.HorizonChase.Model.Game
{
	[CreateAssetMenu]
	public class GameplayTitlesData : SingletonResourceScriptableObject<GameplayTitlesData>
	{
		/// <summary>
		/// Linear scan that returns the first entry with a matching title, or null when none
		/// matches, so duplicates after the first are never returned.
		/// </summary>
		public GameplayTitlesData.GameplayTitleData GetTitleData(EGameplayTitle title)
		{
			for (int i = 0; i < this.TitlesData.Count; i++)
			{
				if (this.TitlesData[i].Title == title)
				{
					return this.TitlesData[i];
				}
			}
			return null;
		}

		public List<GameplayTitlesData.GameplayTitleData> TitlesData;

		public int HyperSpeedValueMasked;

		[Serializable]
		public class GameplayTitleData
		{
			public EGameplayTitle Title;

			public float Weight;

			public int MaxEventCount;
		}
	}
}
