using UnityEngine;

/// <summary>
/// A control point of the drawn road in front of a player's camera. TrackView moves it each frame;
/// CurrentPosition is its world position at that time.
/// </summary>
public class TrackNode : MonoBehaviour
{
    private Transform m_transform;

    public Transform NodeTransform { get { return m_transform != null ? m_transform : (m_transform = transform); } }

    public Vector3 CurrentPosition { get; private set; }

    private void Awake()
    {
        CurrentPosition = NodeTransform.position;
    }

    internal void SetLocalPosition(Vector3 p_position)
    {
        NodeTransform.localPosition = p_position;
        CurrentPosition = NodeTransform.position;
    }
}
