/*
 * Each time the base class reports an orientation change, sets the chosen axes of the local scale
 * to width over height times m_scaleFactor. Unchosen axes stay at 1.
 */
using UnityEngine;

/// <summary>
/// Scales an object based on the screen's aspect ratio.
/// </summary>
public class AspectRatioScaler : ScreenOrientationComponent
{
    #region Fields

    [SerializeField] private bool   m_scaleY;
    [SerializeField] private bool   m_scaleZ;

    [SerializeField] private float  m_scaleFactor = 1f;

    [SerializeField] private bool   m_scaleX = true;

    #endregion Fields

    #region Protected Methods

    protected override void OnOrientationChange(DeviceOrientation p_newOrientation)
    {
        base.OnOrientationChange(p_newOrientation);

        // At 1920x1080 with factor 1 the value is about 1.78; the float casts stop the division
        // from truncating to 1.
        float value = (((float)Screen.width) / ((float) Screen.height)) * m_scaleFactor;

        Vector3 scale = new Vector3(m_scaleX ? value : 1f, m_scaleY ? value : 1f, m_scaleZ ? value : 1f);
        transform.localScale = scale;
    }

    #endregion Protected Methods
}
