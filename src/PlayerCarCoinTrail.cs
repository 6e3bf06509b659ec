using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows a short trail on the player car for each pickup type, drawing from a fixed pool of six
/// preset trail objects per type.
/// </summary>
public class PlayerCarCoinTrail : MonoBehaviour
{
	private PlayerCar m_car;

	private List<GameObject> m_coinParticles;

	private List<GameObject> m_fuelParticles;

	private List<GameObject> m_nitroParticles;

	private List<GameObject> m_boostParticles;

	private List<GameObject> m_goldenParticles;

	private float m_secondsBeforeDeactivation;

	public void Initialize(PlayerCar p_car)
	{
		m_car = p_car;
		m_car.OnCoinCollect += HandleCoinCollect;
		m_car.OnFuelCollect += HandleFuelCollect;
		m_car.OnNitroCollect += HandleNitroCollect;
		m_car.OnBoostCollect += HandleBoostCollect;
		m_car.OnGoldenCoinCollect += HandleGoldenCoinCollect;
		m_secondsBeforeDeactivation = 1f;
		InitializeCoinParticles();
	}

	private void InitializeCoinParticles()
	{
		m_coinParticles = new List<GameObject>();
		m_fuelParticles = new List<GameObject>();
		m_nitroParticles = new List<GameObject>();
		m_boostParticles = new List<GameObject>();
		m_goldenParticles = new List<GameObject>();
		// Expects children named coin_trail_01 to coin_trail_06 under each pickup folder; a
		// missing one is logged and skipped, leaving a smaller pool.
		for (int i = 1; i <= 6; i++)
		{
            string text = $"model/pick_up_particles/race_points/coin_trail_0{i}";
            string text2 = $"model/pick_up_particles/fuel/coin_trail_0{i}";
            string text3 = $"model/pick_up_particles/nitro/coin_trail_0{i}";
            string text4 = $"model/pick_up_particles/boost/coin_trail_0{i}";
            string text5 = $"model/pick_up_particles/golden_coin/coin_trail_0{i}";
            Transform transform = base.transform.Find(text);
			if (transform == null)
			{
				Debug.LogError($"PlayerCarCoinTrail::InitializeCoinParticles Couldn't find particle:{text}");
			}
			else
			{
				m_coinParticles.Add(transform.gameObject);
			}
			Transform transform2 = base.transform.Find(text2);
			if (transform2 == null)
			{
				Debug.LogError($"PlayerCarCoinTrail::InitializeCoinParticles Couldn't find particle:{text2}");
			}
			else
			{
				m_fuelParticles.Add(transform2.gameObject);
			}
			Transform transform3 = base.transform.Find(text3);
			if (transform3 == null)
			{
				Debug.LogError($"PlayerCarCoinTrail::InitializeCoinParticles Couldn't find particle:{text3}");
			}
			else
			{
				m_nitroParticles.Add(transform3.gameObject);
			}
			Transform transform4 = base.transform.Find(text4);
			if (transform4 == null)
			{
				Debug.LogError($"PlayerCarCoinTrail::InitializeCoinParticles Couldn't find particle:{text4}");
			}
			else
			{
				m_boostParticles.Add(transform4.gameObject);
			}
			Transform transform5 = base.transform.Find(text5);
			if (transform5 == null)
			{
				Debug.LogError($"PlayerCarCoinTrail::InitializeCoinParticles Couldn't find particle:{text5}");
			}
			else
			{
				m_goldenParticles.Add(transform5.gameObject);
			}
		}
	}

	private void HandleCoinCollect(PlayerCar playerCar)
	{
		ActivateParticleList(m_coinParticles);
	}

	private void HandleFuelCollect()
	{
		ActivateParticleList(m_fuelParticles);
	}

	private void HandleNitroCollect()
	{
		ActivateParticleList(m_nitroParticles);
	}

	private void HandleBoostCollect()
	{
		ActivateParticleList(m_boostParticles);
	}

	private void HandleGoldenCoinCollect(PlayerCar playerCar)
	{
		ActivateParticleList(m_goldenParticles);
	}

	/// <summary>
	/// Turns on the first inactive trail only; if all six are active the pickup shows no extra
	/// trail.
	/// </summary>
	private void ActivateParticleList(List<GameObject> p_list)
	{
		for (int i = 0; i < p_list.Count; i++)
		{
			if (!p_list[i].activeSelf)
			{
				p_list[i].SetActive(value: true);
				StartCoroutine(CountdownToDeactivation(p_list[i]));
				break;
			}
		}
	}

	private IEnumerator CountdownToDeactivation(GameObject p_go)
	{
		// Reads the delay when the wait starts, so changing m_secondsBeforeDeactivation later does
		// not affect trails already shown.
		yield return new WaitForSeconds(m_secondsBeforeDeactivation);
		p_go.SetActive(value: false);
	}

	/// <summary>
	/// Unsubscribes so the car's events do not keep calling into a destroyed component.
	/// </summary>
	private void OnDestroy()
	{
		if (m_car != null)
		{
			m_car.OnCoinCollect -= HandleCoinCollect;
			m_car.OnFuelCollect -= HandleFuelCollect;
			m_car.OnNitroCollect -= HandleNitroCollect;
			m_car.OnBoostCollect -= HandleBoostCollect;
			m_car.OnGoldenCoinCollect -= HandleGoldenCoinCollect;
		}
	}
}
