/*
 * Bakes the track spline into a BakedCurve and announces it. Awake finds or adds the baker and
 * falls back to a SplineMaster found through ComponentFactory. It then starts the bake coroutine,
 * which waits several frames and any scene load before raising onCurveFinishedBaking. SetSpline
 * and SetSceneSpline swap the source transform and drop a duplicate end node.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
public class SplineManager : MonoBehaviour
{
    [SerializeField]
    Transform m_trackToBake;

    [SerializeField]
    bool m_generateAgain;

    [SerializeField]
    Transform m_splineParent;

    BakedCurve m_lastBakedCurve;

    ICurveBaker m_baker;

    public Action<BakedCurve> onCurveFinishedBaking;

    bool m_started = false;

    public BakedCurve LastBakedCurve
    {
        get { return m_lastBakedCurve; }
    }

    public Transform SplineObject
    {
        get { return m_trackToBake; }
    }

    void Awake()
    {
        m_baker = gameObject.GetComponent<MaxCurveBaker>();

        if (m_baker == null)
            m_baker = gameObject.AddComponent<MaxCurveBaker>();

        // In Editor we don't need to set the spline parent and set m_trackToBake, ComponentFactory does that for us
        if (m_trackToBake == null)
        {
            SplineMaster track = ComponentFactory<SplineMaster>.Get();
            if (track != null)
                m_trackToBake = track.transform;
        }

        if (m_trackToBake != null)
        {
            GenerateBake();
        }
    }

    void Start()
    {
    }

    IEnumerator YieldBakeCurve()
    {
        // The bake itself is synchronous; only the announcement is delayed.
        m_lastBakedCurve = m_baker.Bake(m_trackToBake);
        
        // Throw it a couple of frames to avoid physics context issues
        yield return null;
        yield return null;
        yield return null;
        yield return null;

        // Don't continue before loading screen is released (avoid early continue e.g. when UI blocker is removed before loading starts)
        yield return new WaitWhile(() => LoadingManager.IsLoadingScene);
        
        // RRApplication.InitializeAfterBake is subscribed to this event.
        onCurveFinishedBaking.SafeCall(m_lastBakedCurve);
    }

    private void GenerateBake()
    {
        StartCoroutine(YieldBakeCurve());
    }

    internal void Clear()
    {
        if (m_trackToBake != null)
        {
            // Destroy is deferred to the end of the frame, but the reference is cleared at once.
            Destroy(m_trackToBake.gameObject);
            m_trackToBake = null;
        }
    }

    internal void SetSpline(GameObject p_spline)
    {
        // Cloned under the spline parent with zeroed local position and rotation.
        Transform newSpline = Instantiate(p_spline).transform;
        m_trackToBake = newSpline;
        m_trackToBake.transform.parent = m_splineParent;
        m_trackToBake.localPosition = Vector3.zero;
        m_trackToBake.localRotation = Quaternion.identity;
        CheckSplineChildrenDistance();
    }

    private void CheckSplineChildrenDistance()
    {
        Transform[] splineMasterChildren = m_trackToBake.GetComponentsInChildren<Transform>();
        List<Transform> splineNodes = new List<Transform>(splineMasterChildren);
        splineNodes.Remove(m_trackToBake.transform);
        // Nodes are ordered by name as strings, e.g. n10 sorts before n2, so the names decide
        // which nodes count as first and last.
        splineNodes.Sort((a, b) => { return a.name.CompareTo(b.name); });
        float distance = Vector3.Distance(splineNodes[0].transform.position,
                                          splineNodes[splineNodes.Count - 1].transform.position);
        // When the first and last nodes lie within 0.01 units, the last one is removed at once so
        // the curve doesn't get two nodes at the same spot.
        if (distance < 0.01f)
        {
            Transform lastNode = splineNodes[splineNodes.Count - 1];
            lastNode.gameObject.SetActive(false);
            splineNodes.Remove(lastNode);
            DestroyImmediate(lastNode.gameObject);           
        }

    }

    internal void SetSceneSpline(Transform p_spline)
    {
        m_trackToBake = p_spline;
        CheckSplineChildrenDistance();
    }

    internal Transform GetSpline()
    {
        return m_trackToBake;
    }
}
