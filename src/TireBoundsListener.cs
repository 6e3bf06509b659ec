using System;
using UnityEngine;

/// <summary>
/// Watches the two tire notifiers of a car view and raises onTireChanged(onCurb, offRoad) when
/// either tire reaches or leaves the curb or the dirt.
/// </summary>
public class TireBoundsListener : MonoBehaviour
{
    public Action<bool, bool> onTireChanged;

    public TireBoundsNotifier LeftTireNotifier { get; private set; }
    public TireBoundsNotifier RightTireNotifier { get; private set; }

    protected ICarTrackView View { get; private set; }

    private bool m_atCurb;
    private bool m_atDirt;

    /// <summary>
    /// Finds the tires in the car's model, the left one by its wheel's negative x; a car without
    /// tire notifiers gets a pair at its sides.
    /// </summary>
    public virtual void Initialize()
    {
        View = GetComponent(typeof(ICarTrackView)) as ICarTrackView;
        LeftTireNotifier = RightTireNotifier = null;
        foreach (TireBoundsNotifier notifier in GetComponentsInChildren<TireBoundsNotifier>(true))
        {
            if (notifier.transform.parent.localPosition.x < 0f)
                LeftTireNotifier = LeftTireNotifier ?? notifier;
            else
                RightTireNotifier = RightTireNotifier ?? notifier;
        }
        LeftTireNotifier = LeftTireNotifier ?? CreateNotifier("LeftWheel", -0.8f);
        RightTireNotifier = RightTireNotifier ?? CreateNotifier("RightWheel", 0.8f);
        LeftTireNotifier.View = RightTireNotifier.View = View;
        m_atCurb = m_atDirt = false;
    }

    private TireBoundsNotifier CreateNotifier(string p_wheelName, float p_x)
    {
        Transform wheel = new GameObject(p_wheelName).transform;
        wheel.SetParent(transform, false);
        wheel.localPosition = new Vector3(p_x, 0f, 0f);
        GameObject tire = new GameObject("Tire");
        tire.transform.SetParent(wheel, false);
        return tire.AddComponent<TireBoundsNotifier>();
    }

    protected virtual void LateUpdate()
    {
        if (LeftTireNotifier == null || RightTireNotifier == null)
            return;

        bool atCurb = LeftTireNotifier.IsAtCurb || RightTireNotifier.IsAtCurb;
        bool atDirt = LeftTireNotifier.IsAtDirt || RightTireNotifier.IsAtDirt;
        if (atCurb == m_atCurb && atDirt == m_atDirt)
            return;

        m_atCurb = atCurb;
        m_atDirt = atDirt;
        onTireChanged.SafeCall(atCurb, atDirt);
    }
}
