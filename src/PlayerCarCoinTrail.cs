/*
 * Shows short pickup trails on the player car. Initialize subscribes to the car's coin, fuel,
 * nitro, boost and golden coin events. Each event activates one free trail object from a matching
 * pool, and a coroutine hides it again after one second. The pools are built by finding up to six
 * child objects per kind under fixed model paths; missing ones are logged and skipped. OnDestroy
 * removes the event subscriptions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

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
		// The delay is read when each countdown starts, so changing it affects only trails
		// activated afterwards.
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
		// i runs from 1 to 6, so the "0{i}" suffix yields coin_trail_01 through coin_trail_06.
		for (int i = 1; i <= 6; i++)
		{
            string coinPath = $"model/pick_up_particles/race_points/coin_trail_0{i}";
            string fuelPath = $"model/pick_up_particles/fuel/coin_trail_0{i}";
            string nitroPath = $"model/pick_up_particles/nitro/coin_trail_0{i}";
            string boostPath = $"model/pick_up_particles/boost/coin_trail_0{i}";
            string goldenCoinPath = $"model/pick_up_particles/golden_coin/coin_trail_0{i}";
            Transform coinTrail = base.transform.Find(coinPath);
			if (coinTrail == null)
			{
				Debug.LogError($"PlayerCarCoinTrail::InitializeCoinParticles Couldn't find particle:{coinPath}");
			}
			else
			{
				m_coinParticles.Add(coinTrail.gameObject);
			}
			Transform fuelTrail = base.transform.Find(fuelPath);
			if (fuelTrail == null)
			{
				Debug.LogError($"PlayerCarCoinTrail::InitializeCoinParticles Couldn't find particle:{fuelPath}");
			}
			else
			{
				m_fuelParticles.Add(fuelTrail.gameObject);
			}
			Transform nitroTrail = base.transform.Find(nitroPath);
			if (nitroTrail == null)
			{
				Debug.LogError($"PlayerCarCoinTrail::InitializeCoinParticles Couldn't find particle:{nitroPath}");
			}
			else
			{
				m_nitroParticles.Add(nitroTrail.gameObject);
			}
			Transform boostTrail = base.transform.Find(boostPath);
			if (boostTrail == null)
			{
				Debug.LogError($"PlayerCarCoinTrail::InitializeCoinParticles Couldn't find particle:{boostPath}");
			}
			else
			{
				m_boostParticles.Add(boostTrail.gameObject);
			}
			Transform goldenCoinTrail = base.transform.Find(goldenCoinPath);
			if (goldenCoinTrail == null)
			{
				Debug.LogError($"PlayerCarCoinTrail::InitializeCoinParticles Couldn't find particle:{goldenCoinPath}");
			}
			else
			{
				m_goldenParticles.Add(goldenCoinTrail.gameObject);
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
	/// Activates only the first inactive trail in the list. With six trails, a seventh pickup
	/// within one second shows nothing until one of them deactivates.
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
		yield return new WaitForSeconds(m_secondsBeforeDeactivation);
		p_go.SetActive(value: false);
	}

	private void OnDestroy()
	{
		// m_car is null if Initialize never ran, and then there is nothing to unsubscribe.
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
