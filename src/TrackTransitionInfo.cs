using System;
using UnityEngine;

/// <summary> Information about the track transition texture. </summary>
[Serializable]
public class TrackTransitionInfo
{
    public int OriginalNumberOfLanes;
    public int NewNumberOfLanes;
    public Texture TransitionTexture;
}
