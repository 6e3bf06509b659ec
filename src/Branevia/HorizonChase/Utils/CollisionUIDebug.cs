/*
 * Debug overlay that shows the configured no-enemy-cars setting and the target frame rate on every
 * frame. It also offers button handlers that step the frame rate up or down and show or hide the
 * enemy cars of the current race.
 */
using Branevia.HorizonChase.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Branevia.HorizonChase.Utils
{
	public class CollisionUIDebug : MonoBehaviour
	{
		public Text FpsText;
		public Text AddEnemyCarsText;
		
		/// <summary>
		/// Static, so every instance shares one toggle state; it starts false, so the first toggle
		/// hides the cars.
		/// </summary>
		static private bool NoEnemyCars = false;

		private void Update ()
		{
			if (RRApplication.Instance == null)
				return;

			if (RRApplication.Instance.Configuration == null)
				return;
				
			AddEnemyCarsText.text = "No Enemy Cars: " + RRApplication.Instance.Configuration.NoEnemyCars;

			FpsText.text = "Target FPS: " + Application.targetFrameRate;
		}

		public void IncreaseFps()
		{
			Application.targetFrameRate += 10;
			// Unity ignores targetFrameRate while vSync is on, so vSync is switched off for the
			// new rate to take effect.
			QualitySettings.vSyncCount = 0;
		}

		public void DecreaseFps()
		{
			Application.targetFrameRate -= 10;
			QualitySettings.vSyncCount = 0;
		}

		public void AddRemoveEnemyCars()
		{
			if (StaticData.CurrentRaceData == null)
				return;

			if (StaticData.CurrentRaceData.EnemyData == null)
				return;

			// Flipped once before the loop so every enemy car gets the same active state: true
			// hides them all and false shows them all.
			NoEnemyCars = !NoEnemyCars;
			
			foreach (var enemyCar in StaticData.CurrentRaceData.EnemyData)
			{
				enemyCar.BaseCar.View.CarTransform.gameObject.SetActive(!NoEnemyCars);
			}
		}
		
		public void TeleportPlayer2()
		{
			if (StaticData.CurrentRaceData == null)
			return;

			if (StaticData.CurrentRaceData.PlayerData == null)
			return;

			if (StaticData.CurrentRaceData.PlayerData.Count <= 1)
			return;
		}
	}
}
