// The menu screens of the UI scene, as the engine would read them from the scene file (the host plays the engine's part): plain objects, blank art.
using UnityEngine;

/// <summary>The UI scene's menu screens (player count, login, modes and their selection screens, options, credits, what's new).</summary>
public static class MenuScreens
{
    public static void Build(Transform root)
    {
    }
}
