// The map, car-selection and ending scenes, and their screens in the UI scene, as the engine would read them from the scene files (the host plays the engine's part): plain objects, blank art.
using UnityEngine;

/// <summary>The World Tour map and its screens, the car-selection scene and screen, the ending scenes.</summary>
public static class MapScenes
{
    /// <summary>The screens of the UI scene that show the map and the cars.</summary>
    public static void BuildScreens(Transform root)
    {
    }
}
