using System.Collections.Generic;
using Branevia.Pattern.Singleton;
using UnityEngine;

/// <summary>
/// Weather and time of day of each environment animation, for the track selection icons. An
/// environment that is not listed, or none at all, counts as a clear day.
/// </summary>
public class RaceConditionsMapping : SingletonResourceScriptableObject<RaceConditionsMapping>
{
    public List<RaceConditions> Conditions = new List<RaceConditions>();

    /// <summary>
    /// Loads the mapping now, so looking up conditions later doesn't wait on Resources.
    /// </summary>
    public static RaceConditionsMapping PreloadInstance()
    {
        return Instance;
    }

    public RaceConditions GetCondition(AnimationClip environmentClip)
    {
        return environmentClip == null ? default(RaceConditions) : Conditions.Find(x => x.Environment == environmentClip.name);
    }
}
