/*
 * Base of the Steam providers: it holds the platform manager and exposes IsNotInitialized, which
 * providers check before calling Steam.
 */
using Branevia.HorizonChase.Platform.Interfaces;

namespace Branevia.HorizonChase.Platform.Steam
{
    public abstract class BaseProviderSteam
    {
        protected BaseProviderSteam(IPlatformManager manager)
        {
            Manager = manager;
        }

        protected IPlatformManager Manager { get; private set; }

        protected bool IsNotInitialized { get { return !Manager.IsInitialized(); } }
    }
}
