/*
 * Picks a random car and a random race from the player's items and stores them in StaticData. It
 * then loads that race's scene additively and waits a fixed two seconds. After that it sets the
 * running game up as an endless background drive: unlimited laps, no fuel use, and the player
 * car's colliders turned off.
 */
using Branevia.HorizonChase.Data;
using com.branevia.platform;
using com.branevia.retroracers.model.item.player.race;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.branevia.retroracers.model.item.game.race;
using UnityEngine;
using UnityEngine.SceneManagement;
using Branevia.Utilities;

namespace Branevia.HorizonChase.NewUI.Component
{
    public class LoadBackgroundRace : MonoBehaviour
    {
        IEnumerator Start()
        {
            // hack
            var playerCars = PlayerItemContainer.Instance.GetPlayerItemsByType<PlayerCarModel>().ToList();
            var car = playerCars.GetRandomItem();
            StaticData.CarId = car.BaseGameItemId;

            var playerRaces = PlayerItemContainer.Instance.GetPlayerItemsByType<PlayerRace>().ToList();
            var race = playerRaces.GetRandomItem();
            // The race's item id is used both as the scene name and as the key for looking up the
            // Race game item.
            string raceSceneName = race.BaseGameItemId;
            StaticData.Race = GameItemContainer.Instance.GetGameItem<Race>(race.BaseGameItemId);
            //end of hack

            yield return SceneManager.LoadSceneAsync(raceSceneName, LoadSceneMode.Additive);

            // Only this scaled-time delay orders the settings below after the race setup has
            // started.
            yield return new WaitForSeconds(2f);  // wait Racesetup to Start
            RRApplication.Instance.Game.TotalLaps = int.MaxValue;
            RRApplication.Instance.Configuration.FuelDepletionRate = 0f;
            RRApplication.Instance.Game.PlayerCar.SetTutorialMaxOffset();
            RRApplication.Instance.Game.PlayerCar.DisableColliders();
        }
    }
}
