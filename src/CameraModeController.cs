using com.branevia.retroracers.model.item.game.extras;
using UnityEngine;

public class CameraModeController : MonoBehaviour
{
    public GameObject PixelCameraObject;
    public GameObject SharePixelCameraObject;

    private bool m_pixelOn;

    void Start()
    {
        // The retro setting is read once here; a later change reaches this component only through
        // its public methods.
        m_pixelOn = UserProfilePersistence.Instance.IsExtraUnlockableEnabled(ExtraUnlockable.RetroMode);
        if (m_pixelOn)
        {
            EnablePixelCamera();
        }
        else
        {
            DisablePixelCamera();
        }
    }

    public void EnablePixelCamera(bool p_enable = true)
    {
        if (PixelCameraObject != null)
        {
            PixelCameraObject.SetActive(p_enable);
        }
    }

    public void DisablePixelCamera()
    {
        EnablePixelCamera(false);
    }

    /// <summary>
    /// Use only if pixel effect is turned on, otherwise will enable normal camera
    /// </summary>
    public void EnableSharePixelCamera(bool p_enable = true)
    {
        // The share camera is switched only in retro mode; the normal pixel camera is set to the
        // opposite of p_enable in retro mode and stays off otherwise.
        if (m_pixelOn)
        {
            if (SharePixelCameraObject != null)
            {
                SharePixelCameraObject.SetActive(p_enable);
            }
        }

        EnablePixelCamera(m_pixelOn && !p_enable);
    }

    public void DisableSharePixelCamera()
    {
        EnableSharePixelCamera(false);
    }
}
