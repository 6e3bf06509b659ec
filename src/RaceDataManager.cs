/*
 * Holds the current race's RaceData and answers lane-count questions from its list of track
 * texture segments. Start waits for the application singleton, applies the spline background
 * animation and the race textures to every track, and normalizes the finish line position. The
 * lane queries read Data.TextureInfos directly, so they need Data to be set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class RaceDataManager : MonoBehaviour
{
    public float RaceStartingPosition { get; private set; }

    public RaceData Data;
    private System.Collections.IEnumerator Start()
    {
        // Waits for the application singleton because the tracks are read from it.
        yield return new WaitUntil(() => RRApplication.Instance != null);
        if (Data != null)
        {
            var l_master = ComponentFactory<SplineMaster>.Get();
            var l_splineBackground = l_master.GetComponent<SplineBackground>();
            // The animation comes from the spline master's background, while the textures come
            // from Data.
            AnimationClip l_animationClip = l_splineBackground.EnvironmentAnimation;

			foreach (TrackManager l_manager in RRApplication.Instance.Tracks) {
				l_manager.Environment.SetAnimation (l_animationClip);
                l_manager.Environment.SetBackground(Data.DayTexture, Data.NightTexture, Data.AlphaTexture);
            }
            
            // Wraps the finish line into the range 0 to 1. For example, 1.25 becomes 0.25 and -0.1
            // becomes 0.9.
            Data.FinishLinePercentage = Mathf.Repeat(Data.FinishLinePercentage, 1f);
            RaceStartingPosition = Data.FinishLinePercentage;
        }
    }

    public int GetStartingNumberOfLanes()
    {
        // With one segment its lane count is used directly, which needs at least one entry.
        if (Data.TextureInfos.Count <= 1)
            return Data.TextureInfos[0].TrackInfo.NumberOfLanes;

        var l_index = GetStartTextureInfoIndex(Data.FinishLinePercentage, Data.FinishLinePercentage + 0.08f);
        return Data.TextureInfos[l_index].TrackInfo.NumberOfLanes;
    }

    public int GetMaxNumberOfLanes()
    {
        // An empty list yields 0.
        int l_max = 0;
        for (int i = 0; i < Data.TextureInfos.Count; ++i)
        {
            SplineTextureInfo l_info = Data.TextureInfos[i];
            if (l_info.TrackInfo.NumberOfLanes > l_max)
            {
                l_max = l_info.TrackInfo.NumberOfLanes;
            }
        }

        return l_max;
    }

    public int GetMinNumberOfLanes()
    {
        // Starts from 10, so segments with more lanes never lower the result. An empty list yields
        // 9 after the final subtraction.
        int l_min = 10;
        for (int i = 0; i < Data.TextureInfos.Count; ++i)
        {
            SplineTextureInfo l_info = Data.TextureInfos[i];
            if (l_info.TrackInfo.NumberOfLanes < l_min)
            {
                l_min = l_info.TrackInfo.NumberOfLanes;
            }
        }

        // Returns one less than the smallest lane count. For example, segments with 3 and 4 lanes
        // give 2.
        return l_min - 1;
    }

    /// <summary>
    /// Gets the index of the SplineTextureInfo whose segment contains start
    /// </summary>
    public int GetStartTextureInfoIndex(float p_start, float p_end)
    {
        // Tests each pair of consecutive segment positions for the start value. Only p_start is
        // used.
        for (int i = 0; i < Data.TextureInfos.Count - 1; ++i)
        {
            if (PercentageUtils.IsInBetween(p_start, Data.TextureInfos[i].SplinePosition, Data.TextureInfos[i + 1].SplinePosition))
            {
                return i;
            }
        }

        // No pair matched, so the last segment is returned, which covers positions past the final
        // segment start.
        return Data.TextureInfos.Count - 1;
    }

    internal void Clear()
    {
        Data = null;
    }
}
