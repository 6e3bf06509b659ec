/*
 * On Awake, unlocks each cup listed by id and adds a played record to the profile for every race
 * in each of the cup's cities. It then commits the profile once at the end. Cups that are already
 * unlocked are skipped together with their races, so rerunning it leaves them unchanged.
 */
using System.Collections.Generic;
using UnityEngine;
using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.game.city;
using com.branevia.retroracers.model.item.game.race;
using com.branevia.retroracers.model.item.player.cup;
using com.branevia.retroracers.model.item.player.race;

public class UnlockCupsAndUpgrades : MonoBehaviour
{
    public List<string> CupsList;
    
    void Awake()
    {
        foreach (string cupId in CupsList)
        {
            Cup cup = GameItemContainer.Instance.GetCupsList().Find(x => x.ItemId == cupId);
            PlayerCup playerCup = new PlayerCup(cup);

            Debug.Log("Unlocking: " + playerCup.ItemName);
            if (UserProfilePersistence.Instance.HasCupUnlocked(playerCup))
            {
                Debug.Log("[User Profile Tool] Cup Already Unlocked");
                continue;
            }
            
            UserProfilePersistence.Instance.AddPlayerCupToUserProfile(playerCup, false, true);

            foreach (string cityId in cup.CityIds)
            {
                City city = GameItemContainer.Instance.GetCitiesList().Find(x => x.ItemId == cityId);
                foreach (string id in city.RacesIds)
                {
                    Race race = GameItemContainer.Instance.GetRacesList().Find(x => x.ItemId == id);

                    // Race ids containing "backup" are skipped before the null check, so they are
                    // neither added nor logged as errors.
                    if (id.Contains("backup"))
                    {
                        continue;
                    }
                    if(race == null)
                    {
                        Debug.Log("Error: " + id);
                        continue;
                    }

                    // Integer Random.Range excludes its upper bound, so BestPosition is 0 to 4.
                    // For a race with 10 coins, CoinsCollected is 5 to 10.
                    PlayerRace playerRace = new PlayerRace(race)
                    {
                        BestPosition      = UnityEngine.Random.Range(0, 5),
                        CoinsCollected    = UnityEngine.Random.Range(race.NumberOfCoins / 2, race.NumberOfCoins + 1)
                    };
                    
                    UserProfilePersistence.Instance.AddPlayerRaceToUserProfile(playerRace, true);
                }
            }
        }
        
        UserProfilePersistence.Instance.CommitProfile();
    }
}
