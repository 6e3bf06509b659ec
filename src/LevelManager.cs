/*
 * Loads level data assets from Resources and pushes their spline, gameplay data and environment
 * visuals into the application's shared singletons. Load and LoadCurrent apply the data.
 * SetLevelData only stores it and copies the minimap values, and Clear resets those singletons.
 */
using UnityEngine;

/// <summary>
/// Handles levels on the overworld
/// </summary>
[ExecuteInEditMode]
public class LevelManager : MonoBehaviour
{
    [SerializeField]
    private LevelData m_data;

    public float MinimapScale;
    public float MinimapRotation;

    private string m_path;

    public LevelData Data { get { return m_data; } }

    public void Load(string p_level)
    {
        // Builds the Resources path from the level name, so "forest" becomes
        // "LevelData/forest_level".
        m_path = string.Format("LevelData/{0}_level", p_level);
        LevelData l_data = Resources.Load(m_path) as LevelData;

        if (l_data != null)
        {
            m_data = l_data;
            SetInfo();
        }
        else
        {
            // On a miss, the previous data is kept and nothing is applied.
            Debug.LogError(string.Format("Couldn't find LevelData from Resources path={0}", m_path));
        }
    }

    private void SetInfo()
    {
		// Spline and gameplay data are set first, then every track gets the level's animation and
		// day/night/alpha textures.
		RRApplication.Instance.Spline.SetSpline (m_data.Spline);
        RRApplication.Instance.RaceDataManager.Data = m_data.GameplayData;

		foreach (TrackManager l_manager in RRApplication.Instance.Tracks) {
			l_manager.Environment.SetAnimation (m_data.EnvironmentAnimationClip);
            l_manager.Environment.SetBackground(m_data.DayTexture, m_data.NightTexture, m_data.AlphaTexture);
        }
    }

    public void SetLevelData(LevelData p_data)
    {
        // Unlike Load, this does not push anything to the singletons; it copies the minimap values
        // from the data.
        m_data = p_data;
        MinimapRotation = p_data.MinimapRotation;
        MinimapScale = p_data.MinimapScale;
    }

    /// <summary>
    /// ONLY USE TO CLEAR INFOS FROM A SCENE BEFORE RETURNING TO THE OVERWORLD
    /// </summary>
    public void Clear()
    {
        RRApplication.Instance.Spline.Clear();
        RRApplication.Instance.RaceDataManager.Clear();
		foreach (TrackManager l_manager in RRApplication.Instance.Tracks) {
			l_manager.Environment.Clear ();
		}

    }

    /// <summary>
    /// ONLY USE FOR DEBUG!
    /// </summary>
    public void LoadCurrent()
    {
        if (m_data != null)
        {
            // Clears before reapplying so the singletons start empty before the stored data is
            // pushed again.
            Clear();
            SetInfo();
        }
    }

    internal void SetGameplayData(RaceData gameData)
    {

    }

}
