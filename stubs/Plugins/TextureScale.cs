// Stand-in for the texture scaling script the game used: resizes a texture in place with bilinear
// sampling.
using UnityEngine;

public static class TextureScale
{
    public static void Bilinear(Texture2D texture, int newWidth, int newHeight)
    {
        Color[] source = texture.GetPixels();
        int width = texture.width, height = texture.height;
        Color[] target = new Color[newWidth * newHeight];
        float xRatio = newWidth > 1 ? (width - 1f) / (newWidth - 1) : 0;
        float yRatio = newHeight > 1 ? (height - 1f) / (newHeight - 1) : 0;
        for (int y = 0; y < newHeight; y++)
        {
            float sy = y * yRatio;
            int y0 = (int)sy, y1 = Mathf.Min(y0 + 1, height - 1);
            float fy = sy - y0;
            for (int x = 0; x < newWidth; x++)
            {
                float sx = x * xRatio;
                int x0 = (int)sx, x1 = Mathf.Min(x0 + 1, width - 1);
                float fx = sx - x0;
                target[y * newWidth + x] = Lerp(Lerp(source[y0 * width + x0], source[y0 * width + x1], fx),
                    Lerp(source[y1 * width + x0], source[y1 * width + x1], fx), fy);
            }
        }
        texture.Resize(newWidth, newHeight);
        texture.SetPixels(target);
        texture.Apply();
    }

    static Color Lerp(Color a, Color b, float t)
    {
        return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }
}
