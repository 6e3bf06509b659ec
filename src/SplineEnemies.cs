using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One group of enemies of a live trials balance override (see BalanceOverride), named after the
/// track prop it stands for. In season data each group starts with "PropName", by which
/// LiveTrialsUtil splits the groups.
/// </summary>
public class SplineEnemies : MonoBehaviour
{
    public string PropName;
    public List<SplineEnemyInfo> EnemyInfos = new List<SplineEnemyInfo>();
}
