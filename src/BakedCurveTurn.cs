/*
 * Describes one turn as a span of curve percent with a sign. It also has optional custom start and
 * end values that fall back to the raw bounds until they are set.
 */
using UnityEngine;

public class BakedCurveTurn {
    /// <summary>
    /// -1 marks a custom bound as unset, so assigning exactly -1 makes the getter return the raw
    /// bound again.
    /// </summary>
    private float m_customTurnStart = -1;
    private float m_customTurnEnd = -1;

    public float TurnStart { get; set; }
    public float TurnEnd { get; set; }
    public float Sign { get; set; }
    public float CustomTurnStart { 
        get {
            return (m_customTurnStart != -1f) ? m_customTurnStart : TurnStart;
        }
        set {
            m_customTurnStart = value;
        }
    }
    public float CustomTurnEnd { 
        get {
            return (m_customTurnEnd != -1f) ? m_customTurnEnd : TurnEnd;
        }
        set {
            m_customTurnEnd = value;
        }
    }
    /// <summary>
    /// Floored at zero, so a custom end before the custom start reads as an empty turn.
    /// </summary>
    public float TurnDistance { 
        get {
            return Mathf.Max(CustomTurnEnd - CustomTurnStart, 0f);
        }
    }

    public override string ToString() {
        return string.Format("TurnStart: {0} TurnEnd: {1} Sign: {2} CustomTurnStart: {3} CustomTurnEnd: {4} TurnDistance {5}", TurnStart, TurnEnd, Sign, CustomTurnStart, CustomTurnEnd, TurnDistance);
    }
}
