using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A race's level: the track's spline, its gameplay data and its backdrop. The spline is given by
/// its node positions, in curve units and lap order (the turns and rises between nodes are the
/// track's curves and hills); Spline builds it on first use, a SplineMaster with one child per
/// node, the level's environment animation and a SplineProp for each prop of the gameplay data,
/// and builds it again once that object is gone.
/// </summary>
public class LevelData : ScriptableObject
{
    public List<Vector3> SplineNodes = new List<Vector3>();
    public RaceData GameplayData;
    public AnimationClip EnvironmentAnimationClip;
    public Texture DayTexture;
    public Texture NightTexture;
    public Texture AlphaTexture;
    public float MinimapRotation;
    public float MinimapScale = 1f;

    private GameObject m_spline;

    public GameObject Spline
    {
        get
        {
            if (m_spline != null)
                return m_spline;

            m_spline = new GameObject(name + "_spline");
            m_spline.AddComponent<SplineMaster>();
            m_spline.AddComponent<SplineBackground>().EnvironmentAnimation = EnvironmentAnimationClip;
            for (int i = 0; i < SplineNodes.Count; i++)
            {
                Transform node = new GameObject("node_" + i.ToString("000")).transform;
                node.SetParent(m_spline.transform, false);
                node.localPosition = SplineNodes[i];
            }
            foreach (PropData prop in GameplayData.PropData)
                m_spline.AddComponent<SplineProp>().Settings = new SplineProp.PropSettings { PropPrefab = prop.Prefab, Amount = 1, SplinePosition = prop.SplinePercentage };
            return m_spline;
        }
    }
}
