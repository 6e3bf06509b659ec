using System;
using System.Collections;
using System.Text;
using Branevia.HorizonChase.LiveTrials;
using UnityEngine;

/// <summary>
/// Downloads the live localization table (the live trials texts, a CSV as TextLocalization reads)
/// and adds it to TextLocalization. Outside the dev environment the table comes base64 and gzipped,
/// like the season data.
/// </summary>
public class LocalizationUpdater : MonoBehaviour
{
    private static bool _isLoaded;

    public static bool IsLocalizationLoaded()
    {
        return _isLoaded;
    }

    /// <summary>
    /// Three attempts, three seconds apart; once loaded, later calls do nothing.
    /// </summary>
    public IEnumerator Download()
    {
        if (_isLoaded)
        {
            yield break;
        }

        bool finished = false;
        byte[] downloaded = null;
        DownloadHelper.Download(LiveTrialsService.GetLocalizationUrl(), 3, 3, (success, data) =>
        {
            downloaded = success ? data : null;
            finished = true;
        });
        yield return new WaitUntil(() => finished);

        string csv = null;
        try
        {
            csv = Encoding.UTF8.GetString(downloaded);
            if (LiveTrialsService.UseGZipForLocalization() && !LiveTrialsService.IsDevEnv())
            {
                csv = LiveTrialsService.Decompress(csv);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("[LocalizationUpdater] Localization not downloaded or not readable: " + ex.Message);
            yield break;
        }

        // Init first: run later, it would drop what is loaded here.
        TextLocalization.Init();
        _isLoaded = TextLocalization.Load(csv);

        // Selecting the language again refreshes the texts on screen.
        if (_isLoaded && !string.IsNullOrEmpty(TextLocalization.CurrentLanguage))
        {
            TextLocalization.SelectLanguage(TextLocalization.CurrentLanguage);
        }
    }
}
