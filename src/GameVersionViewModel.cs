/*
 * Writes a version label into this object's Text: the application version, the graphics API in
 * use, and one short tag for each of certain compile-time defines that is set. Each tag is
 * appended as " | tag".
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameVersionViewModel : MonoBehaviour
{
    public TextAsset versionFile;

    void Awake()
    {
        var activeDefines = new List<string>();
        
        if (ConditionalHelper.IsDefined(Define.NO_PLAYGROUND))
        {
            activeDefines.Add("B");
        }
        
        if (ConditionalHelper.IsDefined(Define.USE_DEBUG_SEASON))
        {
            activeDefines.Add ("DEBUG_SEASON");
        }

        if (ConditionalHelper.IsDefined(Define.NO_ANAL_LOG))
        {
            activeDefines.Add("NAL");
        }

        // Example: with two defines set, extra becomes " | B | NAL", and with none it stays empty.
        var extra = string.Empty;
        
        foreach (string activeDefine in activeDefines)
        {
            extra += " | " + activeDefine;
        }

        // GetComponent expects a Text on the same GameObject; the class does not require one, so
        // this line fails if none is present.
        GetComponent<Text>().text = "HCT - Version: " + Application.version + " / " + SystemInfo.graphicsDeviceType + extra;
    }
}
