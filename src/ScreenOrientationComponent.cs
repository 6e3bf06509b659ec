using UnityEngine;

/// <summary>
/// Calls OnOrientationChange on the first frame and whenever the screen size changes afterwards;
/// the orientation is landscape when the screen is at least as wide as it is high.
/// </summary>
public class ScreenOrientationComponent : MonoBehaviour
{
    private int m_width;
    private int m_height;

    private void Update()
    {
        if (Screen.width == m_width && Screen.height == m_height)
            return;

        m_width = Screen.width;
        m_height = Screen.height;
        OnOrientationChange(m_width >= m_height ? DeviceOrientation.LandscapeLeft : DeviceOrientation.Portrait);
    }

    protected virtual void OnOrientationChange(DeviceOrientation p_newOrientation)
    {
    }
}
