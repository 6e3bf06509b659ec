/*
 * Serializable record of a skin id and an unlock timestamp, with a copy constructor that
 * duplicates both fields from another entry.
 */
using System;

[Serializable]
public class UnlockableSkin
{
    public string SkinId;
    public long UnlockTimeStamp;

    public UnlockableSkin()
    {
    }

    public UnlockableSkin(UnlockableSkin other)
    {
        SkinId = other.SkinId;
        UnlockTimeStamp = other.UnlockTimeStamp;
    }

    public UnlockableSkin(string id, long timestamp)
    {
        SkinId = id;
        UnlockTimeStamp = timestamp;
    }
}
