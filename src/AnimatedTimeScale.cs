/*
 * Forces Unity's global Time.timeScale to the serialized value every frame, restoring it whenever
 * something else changes it. It can also reset the scale to 1 when the component is disabled or
 * destroyed.
 */
using UnityEngine;

public class AnimatedTimeScale : MonoBehaviour
{
    [SerializeField] private float m_timeScale = 1.0f;
    [SerializeField] private bool  m_restoreTSOnDisable = true;
    [SerializeField] private bool  m_restoreTSOnDestroy = true;

    private void OnDisable()
    {
        if (m_restoreTSOnDisable)
            Time.timeScale = 1.0f;
    }

    private void Update()
    {
        if (Time.timeScale != m_timeScale)
            Time.timeScale = m_timeScale;
    }

    private void OnDestroy()
    {
        if (m_restoreTSOnDestroy)
            Time.timeScale = 1.0f;
    }
}
