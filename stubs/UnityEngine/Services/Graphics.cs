// Stand-in for UnityEngine's RenderSettings, GL, Gizmos, ScreenCapture, GUI/GUILayout/GUIStyle/GUISkin (engine API): state holders, nothing is drawn;
// a screen capture is a blank image.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;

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
        /// <summary>
        /// There is no rendered frame behind the stand-in: a black PNG of the screen's size (times superSize, as the engine
        /// scales it) is written at the path given.
        /// </summary>
        public static void CaptureScreenshot(string filename, int superSize)
        {
            int scale = Math.Max(1, superSize), width = Screen.width * scale, height = Screen.height * scale;
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8; // 8 bits per channel, RGB
            header[9] = 2;
            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + width * 3]; // filter byte 0, then black pixels
                for (int y = 0; y < height; y++) zlib.Write(row, 0, row.Length);
            }
            using (var file = File.Create(filename))
            {
                file.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
                PngChunk(file, "IHDR", header);
                PngChunk(file, "IDAT", pixels.ToArray());
                PngChunk(file, "IEND", new byte[0]);
            }
        }

        static void PngChunk(Stream file, string type, byte[] data)
        {
            var chunk = new byte[data.Length + 12];
            BinaryPrimitives.WriteInt32BigEndian(chunk, data.Length);
            System.Text.Encoding.ASCII.GetBytes(type).CopyTo(chunk, 4);
            data.CopyTo(chunk, 8);
            uint crc = 0xFFFFFFFF; // CRC-32 of the type and data
            for (int i = 4; i < chunk.Length - 4; i++)
            {
                crc ^= chunk[i];
                for (int bit = 0; bit < 8; bit++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(chunk.Length - 4), ~crc);
            file.Write(chunk, 0, chunk.Length);
        }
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
