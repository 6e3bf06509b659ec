using System.Collections.Generic;

/// <summary>
/// Values are used as keys in ProjectSceneExtensionMethods; any new value also needs an entry
/// there.
/// </summary>
public enum EProjectScene
{
	/// <summary>
    /// Scene set when no scene is loaded
    /// Title is chosen as default.
    /// </summary>
    InvalidScene = 0,

	Title,
	Map,
	Loading,
	Game,
	Credits,
    Congratulations,
    BarryEasterEgg,
    GameOver,
}

/// <summary>
/// File containing helper methods to be used with ProjectScene enum.
/// </summary>
public static class ProjectSceneExtensionMethods
{
    private static Dictionary<EProjectScene, string> m_stringMap;

    static ProjectSceneExtensionMethods()
    {
        m_stringMap = new Dictionary<EProjectScene, string>();

        // InvalidScene maps to "title", so an unset scene falls back to the title scene.
        m_stringMap.Add(EProjectScene.InvalidScene,     "title");
        m_stringMap.Add(EProjectScene.Title,            "title");
        m_stringMap.Add(EProjectScene.Map,              "map");
        m_stringMap.Add(EProjectScene.Loading,          "loading");
        m_stringMap.Add(EProjectScene.Game,             "game");
        m_stringMap.Add(EProjectScene.Credits,          "credits");
        m_stringMap.Add(EProjectScene.Congratulations,  "congratulations");
        m_stringMap.Add(EProjectScene.BarryEasterEgg,   "easter_egg");
        m_stringMap.Add(EProjectScene.GameOver, "game_over");
    }

    /// <summary>
    /// Throws KeyNotFoundException for any value that has no entry in the map.
    /// </summary>
    public static string GetSceneName(this EProjectScene p_scene)
    {
        return m_stringMap[p_scene];
    }
}
