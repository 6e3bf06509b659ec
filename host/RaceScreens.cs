// The race screens of the UI scene, as the engine would read them from the scene file (the host plays the engine's part): plain objects, blank art.
using UnityEngine;

/// <summary>The UI scene's race screens (loading, track name, gameplay HUD, results, rewards, podiums, endings).</summary>
public static class RaceScreens
{
    public static void Build(Transform root)
    {
    }
}
