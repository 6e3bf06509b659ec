// Stand-in for UnityEngine's Screen, Resolution, DeviceOrientation, QualitySettings, SystemInfo, Cursor and Rendering.SplashScreen/GraphicsDeviceType (engine API).
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum DeviceOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, FaceUp = 5, FaceDown = 6 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    /// <summary>A 1920x1080 60 Hz display; the player starts full screen at that size. SetResolution takes effect at once.</summary>
    public static class Screen
    {
        static readonly Resolution Desktop = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        public static int width { get; private set; } = Desktop.width;
        public static int height { get; private set; } = Desktop.height;
        public static bool fullScreen { get; set; } = true;

        /// <summary>Full screen: the screen's mode; windowed: the desktop's.</summary>
        public static Resolution currentResolution => fullScreen ? new Resolution { width = width, height = height, refreshRate = Desktop.refreshRate } : Desktop;

        /// <summary>The display's full-screen modes, smallest first.</summary>
        public static Resolution[] resolutions => new[] { (1280, 720), (1366, 768), (1600, 900), (1920, 1080) }
            .Select(r => new Resolution { width = r.Item1, height = r.Item2, refreshRate = Desktop.refreshRate }).ToArray();

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
    }

    public static class SystemInfo
    {
        /// <summary>Stable for this machine: a hash of its name.</summary>
        public static string deviceUniqueIdentifier =>
            string.Concat(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName)).Select(b => b.ToString("x2")));

        /// <summary>No graphics device behind the stand-in (the engine's batch-mode value).</summary>
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }

    public static class SplashScreen
    {
        /// <summary>The stand-in shows no engine splash, so it is always finished.</summary>
        public static bool isFinished => true;
    }
}
