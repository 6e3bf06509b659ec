/*
 * Computes speed adjustments that pull each enemy car toward an expected race standing relative to
 * its target player, plus a catch-up bonus for players trailing the best player. Init runs on game
 * start. It loads the rubber-banding data, sorts its key points and sets an activation delay.
 * GetRubberBandBonus refreshes the enemy's RubberBandingModel through UpdateTargetData, then adds
 * the position and speed terms. Until the delay runs out, those terms return zero or the passed
 * bonus.
 */
using UnityEngine;
using Branevia.HorizonChase.Data;

public class RubberBandingManager : MonoBehaviour
{
    private bool _active;

    float _activationTimer;

    /// <summary>
    /// Remembers the frame the timer last ticked, since UpdateTargetData runs once per enemy car
    /// but the delay must drop only once per frame.
    /// </summary>
    int _lastTimerFrame = -1;

    RubberBandingData _data;

    float _totalLaps;

    // Extremes used in the interpolation between different rubber banding points
    float _minRacePercentage, _maxRacePercentage;

    public static RubberBandingModel DebugModel { get; private set; }

    void Start()
    {
        RRApplication.Instance.Game.onGameStart += Init;
    }

    void Init()
    {
        _data = RRApplication.Instance.RaceDataManager.Data.RubberBanding;
        if (_data == null)
            return;

        float totalAccelerationTime = 0;
        foreach (var playerCar in RRApplication.Instance.Game.PlayerCars)
        {
            totalAccelerationTime += playerCar.ZeroToMaxInSeconds;
        }
        // The delay is 60% of the player cars' mean zero-to-max time, e.g. 5 s and 7 s give 12 / 2
        // * 0.6 = 3.6 s.
        _activationTimer = totalAccelerationTime / RRApplication.Instance.Game.PlayerCars.Count * 0.6f;
        _totalLaps = RRApplication.Instance.RaceDataManager.Data.NumberOfLaps;

        // After sorting, the first and last key points give the clamp range for the player's
        // progress.
        _data.RubberBandPositions.Sort();
        _minRacePercentage = _data.RubberBandPositions[0].RacePercentage;
        _maxRacePercentage = _data.RubberBandPositions[_data.RubberBandPositions.Count - 1].RacePercentage;
    }

    void UpdateTargetData(EnemyCar enemyCar)
    {
        var player = enemyCar.Driver.RubberBandingTarget;

		if (player == null || !RRApplication.Instance.Game.HasGameStarted)
			return;

        // Activation check
        if (!_active)
        {
            if (_lastTimerFrame != Time.frameCount)
            {
                _lastTimerFrame = Time.frameCount;
                _activationTimer -= TimeManager.deltaTime;
            }
            if (_activationTimer <= 0)
            {
                _active = true;
            }
            else
                return;
        }

        // Progress is divided by the lap count and clamped into the key-point range, e.g. 1.0 over
        // 3 laps gives 0.333.
        float normalizedTrackPosition = Mathf.Max(player.NormalizedPercentTravelled, 0) / _totalLaps;
        normalizedTrackPosition = Mathf.Clamp(normalizedTrackPosition, _minRacePercentage, _maxRacePercentage);

        // The loop below walks consecutive pairs until the progress lies between them; if none
        // matches, start and end both end up on the last point.
        KeyRacePositionPoint start = _data.RubberBandPositions[0],
                             end = _data.RubberBandPositions[_data.RubberBandPositions.Count - 1];

        // Finding respective start and end in the key race points
        for (int i = 1; i < _data.RubberBandPositions.Count; i++)
        {
            end = _data.RubberBandPositions[i];
            if (normalizedTrackPosition.IsInBetween(start.RacePercentage, end.RacePercentage))
                break;
            start = end;
        }

        // How close we are from start to end
        float normalizedInterpPosition = Mathf.InverseLerp(start.RacePercentage, end.RacePercentage, normalizedTrackPosition);

        // Stored one higher than RacePosition; the position terms below subtract the enemy's
        // RacePosition + 1, on the same scale.
        enemyCar.RubberBandingModel.PlayerPosition = player.RacePosition + 1;

        // Example: key points at 0.0 expecting 5 and 0.5 expecting 1, with progress 0.333, give t
        // = 0.667 and 5 + (1 - 5) * 0.667 = 2.33, which rounds to 2.
        enemyCar.RubberBandingModel.PlayerExpectedPosition = (int)Mathf.Round(Mathf.Lerp(start.ExpectedPosition, 
                                                                                         end.ExpectedPosition, 
                                                                                         normalizedInterpPosition));

        // Moves halfway toward the current speed on each call, e.g. an average of 40 and a speed
        // of 60 give 50; the normalized value is held between 0.5 and 0.9.
        enemyCar.RubberBandingModel.AveragePlayerSpeed = (enemyCar.RubberBandingModel.AveragePlayerSpeed + player.CurrentSpeed) * 0.5f;

        enemyCar.RubberBandingModel.AveragePlayerSpeedNorm = 
			Mathf.Clamp(enemyCar.RubberBandingModel.AveragePlayerSpeed / player.MaxSpeed, 0.5f, 0.9f);
    }

    public static float GetEnemyMaxSpeedKPH(float enemySpeedFactor)
    {
        var data = RRApplication.Instance.RaceDataManager.Data.RubberBanding;

		float referencePlayerMaxSpeed = RRApplication.Instance.RaceDataManager.Data.ReferencePlayerSpeed;
		float actualPlayerMaxSpeed = RRApplication.Instance.Game.PlayerCar.MaxSpeedKPH;

		// Blends the data's reference speed and the PlayerCar's max speed by their factors, then
		// scales the result by the enemy's factor.
		return enemySpeedFactor * (data.ReferenceSpeedFactor * referencePlayerMaxSpeed + data.ActualSpeedFactor * actualPlayerMaxSpeed);
    }

    public float GetRubberBandBonus(EnemyCar enemyCar)
    {
        if (_data == null)
        {
            return 0;
        }
        if (!enemyCar.Driver.UpdateRubberBandingTargetPlayer())
        {
            return 0;
        }
        UpdateTargetData(enemyCar);

        DebugModel = enemyCar.RubberBandingModel;
        float positionBonus = GetPositionRubberBandBonus(enemyCar);
        float speedBonus = GetSpeedRubberBandBonus(enemyCar);

        return positionBonus + speedBonus;
    }

    /// <summary>
    /// Returns speedBonus unchanged when inactive; GetRubberBandBonus passes the default 0.
    /// </summary>
    public float GetPositionRubberBandBonus(EnemyCar enemyCar, float speedBonus = 0)
    {
        var player = enemyCar.Driver.RubberBandingTarget;
        if (player == null || !_active || !_data.ActivatePositionRubberBand)
        {
            return speedBonus;
        }

        RubberBandingModel data = enemyCar.RubberBandingModel;

        // Get active speed
        float originalMaxSpeed = enemyCar.MaxSpeed + speedBonus;

        // Calculate position difference
        float playerPositionDiff = data.PlayerPosition - data.PlayerExpectedPosition;

        float targetSpeed = originalMaxSpeed;

        // Calc buff/debuff
        float bandingBonus = originalMaxSpeed * playerPositionDiff * _data.BuffFactorByPosition;

        // Apply position difference weight to resulting speed
        float playerPositionIndexDelta = data.PlayerPosition - enemyCar.RacePosition - 1;
        float influenceWeight = 1 + playerPositionIndexDelta * 0.015f;

        // Example: max 200, player 5 against expected 3 and BuffFactorByPosition 0.05 give a
        // banding bonus of 20. With the enemy at RacePosition 1 the weight is 1 + 3 * 0.015 =
        // 1.045, so the target is 179.1. The enemy slows when the player is behind expectation and
        // speeds up when ahead.
        targetSpeed = originalMaxSpeed - bandingBonus * influenceWeight;

        // Clamp result to factors
        float rubberBandSpeed = Mathf.Min(Mathf.Max(originalMaxSpeed * _data.MinSpeedFactor, targetSpeed), originalMaxSpeed * _data.MaxSpeedFactor);

        return rubberBandSpeed - originalMaxSpeed;
    }

    float GetSpeedRubberBandBonus(EnemyCar enemyCar)
    {
        var player = enemyCar.Driver.RubberBandingTarget;
        //Player Position Adjusting
        if (player == null || !_active || !_data.ActivateAverageSpeedRubberBand || enemyCar.NormalizedSpeed < 0.5f)
        {
            return 0;
        }

        RubberBandingModel data = enemyCar.RubberBandingModel;

        // Get active speed
        float originalMaxSpeed = enemyCar.MaxSpeed;

        // Calculate average speed difference
        float averageSpeedDiff = 0.9f - data.AveragePlayerSpeedNorm;

        // Player position difference
        float playerPositionDiff = data.PlayerPosition - enemyCar.RacePosition - 1;

        // With the normalized average in [0.5, 0.9], the gap is 0 to 0.4. E.g. 0.7 gives 0.2, and
        // with factors 0.8 and 0.5 a 200 max gives 200 * 0.2 * 0.2 / 0.4 = 20, returned as -20.
        float speedBonus = originalMaxSpeed * (averageSpeedDiff * (1 - _data.MinEnemySpeedFactor) / (0.9f - _data.MinPlayerSpeedFactor));

        // Apply position difference weight to resulting speed
        float influenceWeight = 1 + 0 * playerPositionDiff;

        return speedBonus * influenceWeight * -1;
    }


	// Player Only
	public static float GetPlayerRubberBandBonus(PlayerCar playerCar)
	{
		// No bonus for a missing car, for the best player itself, or for a car below its minimum
		// speed threshold.
		if (null == playerCar || 
            playerCar == StaticData.CurrentRaceData.BestPlayer || 
            playerCar.CurrentSpeedKPH < playerCar.PropertyManager.GetMinimumSpeedThreshold())
		{
			return 0;
		}

		PlayerCar target = StaticData.CurrentRaceData.BestPlayer;
		ICarPropertyManager propertyManager = playerCar.PropertyManager;

        float playerNormalizedPercent = 
            Mathf.Max(playerCar.NormalizedPercentTravelled, 0) / RRApplication.Instance.RaceDataManager.Data.NumberOfLaps;

        float targetNormalizedPercent = 
            Mathf.Max(target.NormalizedPercentTravelled, 0) / RRApplication.Instance.RaceDataManager.Data.NumberOfLaps;

		float percentagePositionDelta = targetNormalizedPercent - playerNormalizedPercent;

		float totalRaceDistance = propertyManager.GetMaximumRaceDistance();

		// The gap to the best player, as a race fraction, is mapped into 0..1 over the maximum
		// race distance; a gap at or beyond that distance gives 1.
		float distanceFactorInput = Mathf.InverseLerp(0, totalRaceDistance, percentagePositionDelta);

		// The bonus scales with current speed and the max bonus, times two curves sampled at the
		// gap and at the player's own race completion.
		float totalBonus = playerCar.CurrentSpeed * propertyManager.GetMaxBonus() * propertyManager.GetDistanceFactor().Evaluate(distanceFactorInput)
			* propertyManager.GetRaceCompletionFactor().Evaluate(playerNormalizedPercent);
		
		return totalBonus;
	}

}


/// <summary>
/// Per-enemy snapshot written by UpdateTargetData and read by the bonus calculations.
/// </summary>
public class RubberBandingModel
{
    public int PlayerPosition { get; set; }
    public int PlayerExpectedPosition { get; set; }
    public float AveragePlayerSpeed { get; set; }
    public float AveragePlayerSpeedNorm { get; set; }
}
