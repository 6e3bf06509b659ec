// Stand-in for UnityEngine's RenderSettings, GL, Gizmos, ScreenCapture, GUI/GUILayout/GUIStyle/GUISkin (engine API): state holders, nothing is drawn.
namespace UnityEngine
{
    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
    }

    public static class GL
    {
        public static bool invertCulling { get; set; }
    }

    /// <summary>Gizmos are drawn only in the editor; in a player the calls do nothing.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public static class ScreenCapture
    {
        /// <summary>There is no rendered frame behind the stand-in, so no file is written.</summary>
        public static void CaptureScreenshot(string filename, int superSize) { }
    }

    public class GUIStyle
    {
        public string name { get; set; } = "";
        public int fontSize { get; set; }
        public static implicit operator GUIStyle(string str) => new GUIStyle { name = str };
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = new GUIStyle { name = "label" };
    }

    public sealed class GUILayoutOption { }

    public class GUI
    {
        static GUISkin _skin;
        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get => _skin ?? (_skin = ScriptableObject.CreateInstance<GUISkin>()); set => _skin = value; }
    }

    /// <summary>Immediate-mode layout calls; nothing is drawn.</summary>
    public class GUILayout
    {
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Space(float pixels) { }
    }
}
