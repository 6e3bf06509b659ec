/*
 * A development shortcut panel. Outside development builds and the editor, it hides Target and
 * turns itself off on its first Update. Otherwise Target is shown only while the UI state list
 * contains MODE_SELECTION, and the profile is re-read each frame. F2, F3 and F4 rewrite the
 * current season's race results and commit the profile; F3 and F4 also remove the season's prize
 * skin.
 */
using System;
using Branevia.HorizonChase.LiveTrials;
using Branevia.UI.Base;
using UnityEngine;
using com.branevia.retroracers.model.item.game.race;
using Branevia.UI;

public class LiveTrialsCheats : MonoBehaviour
{
    public GameObject Target;
    [NonSerialized] private UserProfile _userProfile;

	void Update ()
	{
		// Nunca ativo em Release
		if(!ConditionalHelper.IsDefined(Define.DEVELOPMENT_BUILD) && !ConditionalHelper.IsDefined(Define.UNITY_EDITOR))
        {
			// Setting enabled to false stops further Update calls, so in such builds this check
			// runs only once.
			Target.SetActive(false);
			this.enabled = false;
			return;
		}

	    if (UIManager.Instance.CurrentStates.Contains("MODE_SELECTION"))
	    {
            Target.SetActive(true);
        }
	    else
	    {
            Target.SetActive(false);
            return;
        }

		if(!Target.activeSelf)
			return;

		// Tenta carregar o persistence se ele for nulo ou causer alguma exceção
		if (UserProfilePersistence.Instance != null)
		{
            try
            {
	            // If the getter throws, the exception is swallowed and _userProfile keeps the
	            // value read on an earlier frame.
	            _userProfile = UserProfilePersistence.Instance.UserProfile;
            }
            catch
            {
            }
        }


        if (Input.GetKeyDown(KeyCode.F2))
        {
            // Marks every race as won: position 1, with CoinsCollected copied from the race item's
            // NumberOfCoins.
            foreach (var race in _userProfile.GetCurrentSeasonData().RaceDataList)
            {
                var raceItem = GameItemContainer.Instance.GetGameItem<Race>(race.RaceId);

                race.CoinsCollected = raceItem.NumberOfCoins;
                race.BestPosition = 1;
            }

            UserProfilePersistence.Instance.CommitProfile();
        }

        if (Input.GetKeyDown(KeyCode.F3))
        {
            // Starts out like F2, then clears the first race so that only it is left to win.
            // RaceDataList must hold at least one entry.
            foreach (var race in _userProfile.GetCurrentSeasonData().RaceDataList)
            {
                var raceItem = GameItemContainer.Instance.GetGameItem<Race>(race.RaceId);

                race.CoinsCollected = raceItem.NumberOfCoins;
                race.BestPosition = 1;
            }

            // Reset first race
            _userProfile.GetCurrentSeasonData().RaceDataList[0].BestPosition = 0;
            _userProfile.GetCurrentSeasonData().RaceDataList[0].CoinsCollected = 0;

            // Remove prize skin
            _userProfile.CloudData.UnlockedSkins.RemoveAll((x) => x.SkinId == LiveTrialsSeason.Instance.PrizeSkin);

            UserProfilePersistence.Instance.CommitProfile();
        }

        if (Input.GetKeyDown(KeyCode.F4))
        {
            // Sets every race back to position 0 with no coins.
            foreach (var race in _userProfile.GetCurrentSeasonData().RaceDataList)
            {
                var raceItem = GameItemContainer.Instance.GetGameItem<Race>(race.RaceId);

                race.CoinsCollected = 0;
                race.BestPosition = 0;
            }

            // Remove prize skin
            _userProfile.CloudData.UnlockedSkins.RemoveAll((x) => x.SkinId == LiveTrialsSeason.Instance.PrizeSkin);

            UserProfilePersistence.Instance.CommitProfile();
        }
    }
}
