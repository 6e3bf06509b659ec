/*
 * Tunable curves and a duration for the race start boost and the coin boost, loaded as a singleton
 * asset.
 */
using Branevia.Pattern.Singleton;
using UnityEngine;

namespace Branevia.HorizonChase.Model.Game {
/// <summary>
/// Class <c>RaceStartingBoostData</c> Map data.
/// </summary>
[CreateAssetMenu]
public class RaceStartingBoostData : SingletonResourceScriptableObject<RaceStartingBoostData>
{
    public AnimationCurve AccelerationCurve;

    /// <summary>
    /// Defaults to a straight line from 0 at time 0 to 10 at time 1.
    /// </summary>
    public AnimationCurve BoostingCurve = AnimationCurve.Linear(0, 0, 1, 10);
    
    public AnimationCurve BoostingDuration = AnimationCurve.Linear(0, 1, 1, 10);

    [Header("Coin boost data")]
    public float FinalCoinBoostDurationSuccess = 1f;
}
}
