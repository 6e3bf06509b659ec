using UnityEngine;

/// <summary>
/// This is loaded from the Resources asset "Localization". Each entry is one CSV table.
/// </summary>
public class TextLocalizationFiles : ScriptableObject
{
    public TextAsset[] files;
}
