using System;
using System.Threading;
using Branevia.Util;
using UnityEngine;

/// <summary>
/// Resizes a readable texture in place with bilinear filtering. The pixels are computed on a worker
/// thread; the texture is changed and onDone called on the main thread afterwards.
/// </summary>
public static class TextureScale
{
    public static void Bilinear(Texture2D tex, int width, int height, Action<Texture2D> onDone)
    {
        Color[] source = tex.GetPixels();
        int sourceWidth = tex.width;
        int sourceHeight = tex.height;

        ThreadPool.QueueUserWorkItem(_ =>
        {
            var result = new Color[width * height];
            // Maps the corner pixels onto each other, e.g. 184 to 64 steps about 2.87 source pixels
            // per target pixel.
            float ratioX = width > 1 ? (sourceWidth - 1f) / (width - 1f) : 0f;
            float ratioY = height > 1 ? (sourceHeight - 1f) / (height - 1f) : 0f;

            for (int y = 0; y < height; y++)
            {
                float sy = y * ratioY;
                int y0 = (int)sy;
                int y1 = Mathf.Min(y0 + 1, sourceHeight - 1);

                for (int x = 0; x < width; x++)
                {
                    float sx = x * ratioX;
                    int x0 = (int)sx;
                    int x1 = Mathf.Min(x0 + 1, sourceWidth - 1);

                    Color bottom = Lerp(source[y0 * sourceWidth + x0], source[y0 * sourceWidth + x1], sx - x0);
                    Color top = Lerp(source[y1 * sourceWidth + x0], source[y1 * sourceWidth + x1], sx - x0);
                    result[y * width + x] = Lerp(bottom, top, sy - y0);
                }
            }

            EventProxy.InvokeInMainThread(() =>
            {
                tex.Resize(width, height);
                tex.SetPixels(result);
                tex.Apply();
                onDone.SafeCall(tex);
            });
        });
    }

    private static Color Lerp(Color a, Color b, float t)
    {
        return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }
}
