/*
 * Counts m_returnTime down from each enable using TimeManager.deltaTime. Once the timer drops
 * below zero, it recycles and deactivates its GameObject.
 */
using UnityEngine;

public class AutoReturnToPool : MonoBehaviour
{
    [SerializeField]
    private float   m_returnTime;
    private float   m_timer;

    private void OnEnable()
    {
        m_timer = m_returnTime;
    }

    private void LateUpdate()
    {
        if ((m_timer -= TimeManager.deltaTime) < 0f)
        {
            this.gameObject.Recycle();
            this.gameObject.SetActive(false);
        }
    }
}
