/*
 * Once the shared spline finishes baking, this registers with JobsManager. Each worker update
 * refreshes the list of enemy cars within view distance of this sampler's track position. It also
 * asks the replay manager for cars in sight during replay playback when the reference car is a
 * player, and tells other players' track views when they enter or leave view. OnEnable must cache
 * the sampler and evaluator before the bake handler runs.
 */
using System.Collections.Generic;
using Branevia.HorizonChase.Jobs;
using Branevia.HorizonChase.Manager;

using UnityEngine;

public class EnemyVisibilityVerifier : MonoBehaviour, IUpdateable {
	private bool m_active = false;
	
	private CurveSampler m_curveSampler;
	private ICurveEvaluator m_curveEvaluator;
	private List<EnemyCarSplineController> m_carsInSight;

	public List<EnemyCarSplineController> CarsInSight {
		get {
			return m_carsInSight;
		}
	}

	public float PositionPercent {
		get {
			return m_curveSampler.TrackStartPercent;
		}
	}

	public float ViewDistance {
		get {
			return m_curveSampler.GetViewDistance();
		}
	}

	private void Start() {
		RRApplication.Instance.Spline.onCurveFinishedBaking += HandleCurveBaked;
	}

	void HandleCurveBaked (BakedCurve p_curve) {
		m_active = true;
		JobsManager.Register(this, EUpdateOrder.EnemyVisibilityVerifier, m_curveSampler.Track.PlayerId);
		// The handler unsubscribes itself so registration happens only once.
		RRApplication.Instance.Spline.onCurveFinishedBaking -= HandleCurveBaked;
	}

	private void OnEnable() {
		m_curveSampler = gameObject.GetComponent<CurveSampler>();
		m_curveEvaluator = (ICurveEvaluator) gameObject.GetComponent(typeof(ICurveEvaluator));
	}
 
	private void OnDisable() {
		UpdateableManager.Unregister(this);
		JobsManager.Unregister(this);
	}

	public void WorkerUpdate(float deltaTime) {
		if(m_active) {
			// CarsInSight stays null until the first active update.
			m_carsInSight = RRApplication.Instance.EnemyCars.GetCarsInSight(PositionPercent, ViewDistance, m_curveSampler.Track);
			
			PlayerCar pc = m_curveEvaluator.ReferenceCar as PlayerCar;
			if (pc != null 
				&& RRApplication.Instance.ReplayManager.PlaybackEnabled
				&& RRApplication.Instance.ReplayManager.Active) {
				RRApplication.Instance.ReplayManager.GetCarsInSight(PositionPercent, ViewDistance, m_curveSampler.Track);
			}
			
			List<AnotherPlayerCarTrackView> players = m_curveSampler.Track.PlayerCar.OtherPlayersAnotherPlayer;
			for(int i = 0; i < players.Count; i++) {
				bool inSight = EnemyCarManager.IsPointInSight(players[i].Controller.Evaluator.GetCurrentPercent(), PositionPercent, ViewDistance);
				// Appeared and Vanished fire only when IsInSight changes, so each transition is
				// reported once.
				if(!players[i].IsInSight && inSight)
					players[i].Appeared(m_curveSampler.Track);
				else if(players[i].IsInSight && !inSight)
					players[i].Vanished(m_curveSampler.Track);
			}
		}
	}

	public void MainUpdate() {
	}

	public void MainFixedUpdate() {
	}

	public void MainLateUpdate() {
	}
}
