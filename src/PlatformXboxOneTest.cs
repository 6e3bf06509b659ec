/*
 * Holds inspector references for a platform test screen: three request buttons, an avatar texture,
 * a RawImage for showing it, and a Text result field.
 */
using UnityEngine;
using UnityEngine.UI;
using Branevia.HorizonChase.Platform.Interfaces;

/// <summary>
/// Controls the platform test
/// </summary>
public class PlatformXboxOneTest : MonoBehaviour
{
    #region Public
    public Button btn_platform_initialize;
    public Button btn_request_current_user;
    public Button btn_request_player_avatar;

    #endregion


    #region Private
    private Texture2D _playerAvatarTexture;
    public RawImage ResultAvatarField;
    public Text ResultField;
    #endregion

}
