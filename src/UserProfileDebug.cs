/*
 * Gives a profile every cup, city, race and car in the game catalog, plus the suspension upgrade,
 * and marks the tutorial and one-time screens as finished. For each catalog type it asks
 * PlayerItemContainer for a player item with the same ItemId. It creates and appends a new player
 * item to the matching profile list only when that lookup finds none.
 */
using System.Collections.Generic;
using com.branevia.platform;
using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.game.city;
using com.branevia.retroracers.model.item.game.race;
using com.branevia.retroracers.model.item.game.upgrade;
using com.branevia.retroracers.model.item.player.cup;
using com.branevia.retroracers.model.item.player.city;
using com.branevia.retroracers.model.item.player.race;
using com.branevia.retroracers.model.item.player.upgrade;

public static class UserProfileDebug
{
    public static void UnlockEverything(UserProfile profile)
    {
        List<Cup> gameCups = GameItemContainer.Instance.GetItemsOfType<Cup>();
        for (int i = 0; i < gameCups.Count; i++)
        {
            // Existence is checked against PlayerItemContainer.Instance, not against the passed
            // profile's lists, so the result depends on what that container currently holds.
            PlayerCup playerCup = PlayerItemContainer.Instance.GetPlayerItem<PlayerCup>(gameCups[i].ItemId);
            if (playerCup == null)
            {
                playerCup = new PlayerCup(gameCups[i]);
                profile.Cups.Add(playerCup);
            }
        }

        List<City> gameCities = GameItemContainer.Instance.GetItemsOfType<City>();
        for (int i = 0; i < gameCities.Count; i++)
        {
            PlayerCity playerCity = PlayerItemContainer.Instance.GetPlayerItem<PlayerCity>(gameCities[i].ItemId);
            if (playerCity == null)
            {
                playerCity = new PlayerCity(gameCities[i]);

                // Newly created bonus cities are marked as having already seen their popup.
                // Non-bonus cities keep whatever PlayerCity's constructor sets.
                if (gameCities[i].IsBonus)
                {
                    playerCity.IsBonusAndSeenPopup = true;
                }

                profile.Cities.Add(playerCity);
            }
        }

        List<Race> gameRaces = GameItemContainer.Instance.GetItemsOfType<Race>();
        for (int i = 0; i < gameRaces.Count; i++)
        {
            PlayerRace playerRace = PlayerItemContainer.Instance.GetPlayerItem<PlayerRace>(gameRaces[i].ItemId);
            if (playerRace == null)
            {
                playerRace = new PlayerRace(gameRaces[i]);
                profile.Races.Add(playerRace);
            }
        }

        List<CarModel> gameCars = GameItemContainer.Instance.GetItemsOfType<CarModel>();
        for (int i = 0; i < gameCars.Count; i++)
        {
            CarModel gameCar = gameCars[i];
            PlayerCarModel playerCar = PlayerItemContainer.Instance.GetPlayerItem<PlayerCarModel>(gameCar.ItemId);
            if (playerCar == null)
            {
                playerCar = new PlayerCarModel(gameCar);
                profile.Cars.Add(playerCar);
            }
        }

        List<Upgrade> gameUpgrades = GameItemContainer.Instance.GetItemsOfType<Upgrade>();
        for (int i = 0; i < gameUpgrades.Count; i++)
        {
            // Unlike the other types, upgrades are granted only for the single ItemId
            // "upgrade_suspension", and only if the player lacks it. The break stops the scan once
            // it is added, and HasPendingUpgrade is cleared only in that case. If the player
            // already owns it, nothing changes.
            if (!PlayerItemContainer.Instance.HasPlayerItem(gameUpgrades[i].ItemId))
            {
                if (gameUpgrades[i].ItemId.Equals("upgrade_suspension"))
                {
                    PlayerUpgrade playerUpgrade = new PlayerUpgrade(gameUpgrades[i]);
                    profile.Upgrades.Add(playerUpgrade);
                    profile.HasPendingUpgrade = false;
                    break;
                }
            }
        }

        // Assigning None first drops any tutorial flags set before, so the result is exactly these
        // five flags OR'd together.
        profile.Tutorial = TutorialSteps.None;
        profile.Tutorial |= TutorialSteps.ProScoreTutorial;
        profile.Tutorial |= TutorialSteps.FirstGoldCity;
        profile.Tutorial |= TutorialSteps.FirstClickedCity;
        profile.Tutorial |= TutorialSteps.FirstBonusCity;
        profile.Tutorial |= TutorialSteps.FinishedTutorialRace;
        profile.HasPlayedTutorial = true;

        // Don't show stuff
        profile.ShownCreditsBeforeGameOver = true;
        profile.HasSeenUnlockAnimation = true;
    }
}
