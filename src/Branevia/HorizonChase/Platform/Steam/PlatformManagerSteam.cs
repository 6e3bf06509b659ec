/*
 * Starts and stops the Steam API and pumps its callbacks. Initialize runs the launch and library
 * checks and then SteamAPI.Init. On success it sets runInBackground and starts a coroutine that
 * calls RunCallbacks every frame. That loop is what delivers the call results the providers
 * register. IsInitialized reports the flag the providers check before calling Steam. Shutdown ends
 * the API and, outside the editor, the process.
 */
using System;
using System.Collections;
using Branevia.HorizonChase.Input.Platform.Pc;
using Branevia.HorizonChase.Platform.Interfaces;
using Steamworks;
using UnityEngine;
using Branevia.Util;

namespace Branevia.HorizonChase.Platform.Steam
{
    public class PlatformManagerSteam : IPlatformManager
    {
        private bool _isInitialized;
        /// <summary>
        /// Set by each constructor call, so it refers to the most recently created manager.
        /// </summary>
        public static PlatformManagerSteam Instance { get; private set; }

        /// <summary>
        /// Set to true on successful initialization; nothing here resets it.
        /// </summary>
        public static bool SteamApiReady = false;

        /// <summary>The App ID for your game. This value is provided to you on the Steamworks website.</summary>
        private const uint _steamAppId = 0;

        public PlatformManagerSteam()
        {
            Instance = this;
        }

        private void SteamDisconnected(SteamServersDisconnected_t steamServersDisconnectedT)
        {
            PcInputPlatform.Log("Disconnected from Servers");
        }

        private void SteamFailedToConnect(SteamServerConnectFailure_t steamServerConnectFailureT)
        {
            PcInputPlatform.Log("Failed to Connect to Servers");
        }

        private void SteamConnected(SteamServersConnected_t steamServersConnectedT)
        {
            PcInputPlatform.Log("Connect to Servers");
        }

        public bool IsInitialized()
        {
            return _isInitialized;
        }

        public bool Initialize()
        {
            // A second call logs an error and returns false without touching Steam.
            if (_isInitialized)
            {
                Debug.LogError("SteamAPI was initialized!. This is almost always an error.");
                return false;
            }

            // Packsize and DllCheck failures are only logged; initialization carries on.
            if (!Packsize.Test())
            {
                Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.");
            }

            if (!DllCheck.Test())
            {
                Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.");
            }

            try
            {
                // Steamworks expects the game to be launched through Steam. If you aren't launched through Steam, Steamworks will call a callback telling your game to relaunch through it. 
                // If this happens, it returns true and the current process should be ended.
                if (SteamAPI.RestartAppIfNecessary(new AppId_t(_steamAppId)))
                {
                    Debug.LogError("[Steamworks.NET] Application should be reinitialized!");
                    Application.Quit();
                    return false;
                }
            }
            catch (DllNotFoundException e)
            {
                // We catch this exception here, as it will be the first occurrence of it.
                Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e);
                Application.Quit();
                return false;
            }

            _isInitialized = SteamAPI.Init(); // this is required to use the Steamworks API
            if (!_isInitialized)
            {
                Debug.LogWarning(
                    "[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.");
                return false;
            }

            if (_isInitialized)
            {
                SteamApiReady = true;
            }

            PcInputPlatform.Log("API Initialized!");

            // Keeps the player updating while the window is unfocused, so Steam callbacks keep
            // running in the background.
            Application.runInBackground = true;

            // The callback coroutine is started only in play mode.
            if (Application.isPlaying)
            {
                EventProxy.StartCoroutine(CallbackRoutine());
            }

            return true;
        }

        public void Shutdown()
        {
            if (_isInitialized)
            {
                PcInputPlatform.Log("Shutting Down Steam API");
                SteamAPI.Shutdown();
            }

            // Outside the editor the process is killed right after shutdown, so no code after this
            // call runs. _isInitialized stays true.
            if (!Application.isEditor)
            {
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Runs for as long as EventProxy keeps the coroutine alive, calling RunCallbacks once per
        /// frame.
        /// </summary>
        private IEnumerator CallbackRoutine()
        {
            while (true)
            {
                RunCallbacks();
                yield return null;
            }
        }

        public void RunCallbacks()
        {
            // An exception from a callback handler is logged here instead of escaping. If it
            // escaped, it would end the coroutine and stop all later callbacks.
            try
            {
                SteamAPI.RunCallbacks();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }
}
