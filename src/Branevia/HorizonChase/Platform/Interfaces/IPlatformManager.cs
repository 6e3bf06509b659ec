/*
 * Declares a platform service contract: report whether it is initialized, initialize it with a
 * bool result, and shut it down.
 */
namespace Branevia.HorizonChase.Platform.Interfaces
{
    public interface IPlatformManager
    {
        bool IsInitialized();

        bool Initialize();

        void Shutdown();
    }
}
