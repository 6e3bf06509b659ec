/*
 * When enabled outside the extra campaign, makes sure the player owns the porto_alegre_01 race and
 * plays the special city unlock animation once per user profile. In the extra campaign it only
 * hides the reward box.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpecialCityUnlockAnimation : MonoBehaviour
{
	private Animator cityTemplateAnimator;
	[SerializeField]
	private Animator rewardBoxAnimator;

	private void OnEnable()
	{
		if (Branevia.HorizonChase.Data.StaticData.SelectedGameMode == Branevia.HorizonChase.Model.Game.EGameMode.ExtraCampaign)
		{
			rewardBoxAnimator.gameObject.SetActive(false);
			return;
		}

		UnlockPortoAlegreIfIsLocked();
		SetupAnimation();
	}

	void UnlockPortoAlegreIfIsLocked()
	{
		var portoAlegreInPlayer = com.branevia.platform.PlayerItemContainer.Instance.GetPlayerItem<com.branevia.retroracers.model.item.player.race.PlayerRace>("porto_alegre_01");

		if (portoAlegreInPlayer == null)
		{
			var portoAlegreInGame = GameItemContainer.Instance.GetGameItem<com.branevia.retroracers.model.item.game.race.Race>("porto_alegre_01");
			portoAlegreInPlayer = new com.branevia.retroracers.model.item.player.race.PlayerRace(portoAlegreInGame);
			UserProfilePersistence.Instance.AddPlayerRaceToUserProfile(portoAlegreInPlayer, false);
		}
	}

	IEnumerator UnlockSpecialCityAnimation()
	{
		while(cityTemplateAnimator == null)
		{
			yield return new WaitForEndOfFrame();
			// Picks the second Animator found among this object's children, retrying at each end
			// of frame until it is set, then waits one second before playing.
			cityTemplateAnimator = GetComponentsInChildren<Animator>()[1];
		}
		yield return new WaitForSeconds(1f);

		print("[SpecialCityUnlockAnimation] SPECIAL CITY UNLOCKED!!!");
		cityTemplateAnimator.Play("Unlocked");
	}

	public void SetupAnimation()
	{
		var hasAlreadySeen = UserProfilePersistence.Instance.UserProfile.HasSeenSpecialUnlockAnimation;

		if (!hasAlreadySeen)
		{	
			// The flag is saved before the coroutine starts, so the animation counts as seen even
			// if the object is disabled before it plays.
			UserProfilePersistence.Instance.SetHasSeenSpecialUnlockAnimation(true);
			StartCoroutine(UnlockSpecialCityAnimation());
			rewardBoxAnimator.enabled = true;
		}
		else
		{
			rewardBoxAnimator.enabled = false;
		}
	}
}
