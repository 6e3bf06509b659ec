using System.Collections.Generic;
using com.branevia.retroracers.model.item.game.city;
using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.game.race;

public static class GameItemUtils
{
	/// <summary>
	/// Races of every city in the cup, in city order, leaving out tutorial races. Bonus and
	/// special cities' races are included.
	/// </summary>
	public static List<Race> GetAllRacesInCupExceptForSpecialRaces(Cup p_cup)
	{
		List<Race> races = new List<Race>();
		for (int i = 0; i < p_cup.CityIds.Count; i += 1)
		{
			City city = GameItemContainer.Instance.GetGameItem<City>(p_cup.CityIds[i]);
			for (int j = 0; j < city.RacesIds.Count; j += 1)
			{
				if (!city.RacesIds[j].Contains("tutorial"))
				{
					races.Add(GameItemContainer.Instance.GetGameItem<Race>(city.RacesIds[j]));
				}
			}
		}
		return races;
	}
}
