/*
 * Always reports itself as not initialized: both Initialize and IsInitialized return false, and
 * Shutdown does nothing.
 */
using Branevia.HorizonChase.Platform.Interfaces;
using UnityEngine;

public class PlatformManagerDummy : IPlatformManager
{
    public bool IsInitialized()
    {
        return false;
    }

    public bool Initialize()
    {
        return false;
    }

    public void Shutdown()
    {
                    
    }
}
