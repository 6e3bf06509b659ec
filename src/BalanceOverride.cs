using System.Linq;
using UnityEngine;

/// <summary>
/// A live trials race's balance override, read from season data together with the SplineBanding
/// and SplineEnemies beside it. The race keeps it as a template; the copy that
/// LiveTrialsSeason.StartBalanceOverride makes during the race hands the race these rubber banding
/// settings and enemies when it wakes. The track's own data stays as it was: the race gets a copy.
/// </summary>
public class BalanceOverride : MonoBehaviour
{
    private void Awake()
    {
        var banding = GetComponent<SplineBanding>();
        var enemies = GetComponents<SplineEnemies>();

        // The template wakes while it is being read, before anything is added beside it.
        if ((banding == null && enemies.Length == 0) || RRApplication.Instance == null || RRApplication.Instance.RaceDataManager.Data == null)
        {
            return;
        }

        RaceDataManager raceDataManager = RRApplication.Instance.RaceDataManager;
        raceDataManager.Data = JsonUtility.FromJson<RaceData>(JsonUtility.ToJson(raceDataManager.Data));

        if (banding != null)
        {
            raceDataManager.Data.RubberBanding = banding.RubberBanding;
        }

        if (enemies.Length > 0)
        {
            raceDataManager.Data.EnemyInfos = enemies.SelectMany(x => x.EnemyInfos).ToList();
        }
    }
}
