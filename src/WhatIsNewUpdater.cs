using System.Collections;
using UnityEngine;

/// <summary>
/// Downloads the What's New banner of this platform, kept in the platform cache until the server
/// copy is newer (see DownloadHelper).
/// </summary>
public class WhatIsNewUpdater : MonoBehaviour
{
    private static Texture2D _image;

    public static bool IsWhatIsNewImageReady()
    {
        return _image != null;
    }

    public static Texture2D GetWhatIsNewImage()
    {
        return _image;
    }

    /// <summary>
    /// Three attempts, three seconds apart; once the image is ready, later calls do nothing.
    /// </summary>
    public IEnumerator Download()
    {
        if (IsWhatIsNewImageReady())
        {
            yield break;
        }

        // Same platform tags as the What's New texts.
        var platformTag = ConditionalHelper.ReturnByDefine(ConditionalHelper.ReturnByStandalonePlat("_steam", "_discord", "_epic"), "_ps4", "_switch", "_xboxone");

        bool finished = false;
        DownloadHelper.Download("https://cdn.example/what_is_new" + platformTag + ".jpg", 3, 3, (success, data) =>
        {
            var texture = new Texture2D(1, 1);
            if (success && texture.LoadImage(data))
            {
                _image = texture;
            }
            else
            {
                Debug.LogError("[WhatIsNewUpdater] Not able to load the What's New image");
            }

            finished = true;
        }, "whatIsNew");
        yield return new WaitUntil(() => finished);
    }
}
