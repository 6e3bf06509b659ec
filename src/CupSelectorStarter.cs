/*
 * Starts the cup selector in two phases. Both controllers map their cup objects at once, then,
 * once the user profile is ready, cup view caches are flushed and both bind to profile data.
 */
using System.Collections;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.HorizonChase.PlanetMap;
using UnityEngine;

public class CupSelectorStarter : MonoBehaviour {

	public CupSelectorController SelectorController;
	public CupPlacementManager PlacementManager;

	// Use this for initialization
	private IEnumerator Start ()
	{
		PlacementManager.BeforeProfileStart();
		SelectorController.BeforeProfileStart();

		// WaitUntil checks the flag once per frame, and Start resumes on the first frame it is
		// true.
		yield return new WaitUntil(() =>
		{
			return UserProfilePersistence.Instance.UserProfileReady;
		});

		CupViewModel.FlushCaches();

		PlacementManager.AfterProfileStart();
		SelectorController.AfterProfileStart();
	}
}
