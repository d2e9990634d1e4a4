using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace PaintBrush.Painting;

/// <summary>
/// Builds painted copies of textures: one per source and colour for placed pieces, and one per source
/// for hover previews. A source texture is read back off the GPU and cached, and the painting itself
/// happens on the CPU.
/// </summary>
internal static class PaintTextures
{
    /// <summary>The largest size preview textures are made at.</summary>
    private const int PreviewSize = 512;

    /// <summary>Read textures are kept this many, least recently used first-forgotten, so the readback isn't repeated as the cursor moves between pieces.</summary>
    private const int SourceCacheSize = 8;

    /// <summary>The luminance above which a colour is only partly applied - see <see cref="Tame"/>.</summary>
    private const float Knee = 110f;

    /// <summary>How much the part above the knee counts for compared with the part below.</summary>
    private const float AboveKnee = 0.4f;

    /// <summary>
    /// What the brightest parts of a surface are allowed to come out at, as a multiple of what the whole surface averages at.
    /// </summary>
    private const float MaxRelative = 1.6f;

    private static ConfigEntry<int> _maxSize;

    /// <summary>
    /// 1024 until BindConfig has run.
    /// </summary>
    private static int MaxSize => _maxSize != null ? _maxSize.Value : 1024;

    public static void BindConfig(ConfigFile config)
    {
        _maxSize = config.Bind("Graphics", "Paint Texture Size", 1024,
            new ConfigDescription(
                "The largest size of a painted texture. Larger textures are scaled down to this, which saves " +
                "memory but makes painted pieces a little blurrier than vanilla ones up close.",
                new AcceptableValueList<int>(PreviewSize, 1024, 2048)));
    }

    private static readonly Dictionary<(int source, int paint), Painted> PaintedTextures =
        new Dictionary<(int, int), Painted>();

    private static readonly Dictionary<int, Preview> PreviewTextures = new Dictionary<int, Preview>();

    /// <summary>
    /// Size and cutout are part of the key, because both change the pixels or the average read.
    /// </summary>
    private static readonly Dictionary<(int instance, int maxSize, bool cutout), Source> Sources =
        new Dictionary<(int, int, bool), Source>();

    /// <summary>
    /// Most recently used first; the last entry is evicted.
    /// </summary>
    private static readonly LinkedList<(int, int, bool)> SourceOrder = new LinkedList<(int, int, bool)>();

    private sealed class Source
    {
        public Color32[] Pixels;
        public int Width;
        public int Height;

        /// <summary>The reciprocal of the average luminance of what was left, so a colour can brighten a light surface no further than it does a dark one.</summary>
        public float InverseAverage;
    }

    private sealed class Painted
    {
        public Texture2D Texture;
        public int Users;
    }

    private sealed class Preview
    {
        public Texture2D Texture;
        /// <summary>
        /// -1 marks "nothing painted yet", so the first call always paints.
        /// </summary>
        public int Paint = -1;
    }

    /// <summary>
    /// The painted texture for a source and colour, shared and counted per use.
    /// </summary>
    public static Texture2D Acquire(Texture source, bool cutout, PaintColor paint)
    {
        // Keyed by source and colour only, so whichever cutout value comes first decides the
        // texture.
        var key = (source.GetInstanceID(), paint.Pack());
        if (!PaintedTextures.TryGetValue(key, out Painted entry) || entry.Texture == null)
        {
            Source read = GetSource(source, MaxSize, cutout);
            var texture = new Texture2D(read.Width, read.Height, TextureFormat.RGBA32, true) { name = source.name + "_painted" };
            CopySettings(source, texture);
            texture.SetPixels32(Paint(read, paint));
            // Mipmaps are built while the texture is still readable, then it is compressed, and
            // the last Apply drops the CPU copy.
            texture.Apply(updateMipmaps: true, makeNoLongerReadable: false);
            texture.Compress(false);
            texture.Apply(updateMipmaps: false, makeNoLongerReadable: true);
            entry = new Painted { Texture = texture };
            PaintedTextures[key] = entry;
        }

        entry.Users++;
        return entry.Texture;
    }

    /// <summary>Takes a reference off one that <see cref="Acquire"/> made - the texture is destroyed once nothing holds one.</summary>
    public static void Release(Texture source, PaintColor paint)
    {
        if (source == null)
            return;

        var key = (source.GetInstanceID(), paint.Pack());
        // Destroyed immediately; the delay before freeing happens at the material level.
        if (!PaintedTextures.TryGetValue(key, out Painted entry) || --entry.Users > 0)
            return;

        PaintedTextures.Remove(key);
        if (entry.Texture != null)
            Object.Destroy(entry.Texture);
    }

    /// <summary>
    /// The single texture per source that the hover-preview is put on, repainted whenever the colour changes.
    /// </summary>
    public static Texture2D GetPreview(Texture source, bool cutout, PaintColor paint)
    {
        int key = source.GetInstanceID();
        if (!PreviewTextures.TryGetValue(key, out Preview preview) || preview.Texture == null)
        {
            Source read = GetSource(source, PreviewSize, cutout);
            preview = new Preview
            {
                Texture = new Texture2D(read.Width, read.Height, TextureFormat.RGBA32, true) { name = source.name + "_preview" },
                Paint = -1
            };
            CopySettings(source, preview.Texture);
            PreviewTextures[key] = preview;
        }

        if (preview.Paint != paint.Pack())
        {
            Source read = GetSource(source, PreviewSize, cutout);
            preview.Texture.SetPixels32(Paint(read, paint));
            // Left readable, so SetPixels32 can repaint it on the next colour change.
            preview.Texture.Apply(true);
            preview.Paint = paint.Pack();
        }

        return preview.Texture;
    }

    /// <summary>The average colour of a source, leaving out what a cutout cuts away - mid grey if nothing is left.</summary>
    public static Color32 AverageColor(Texture source, bool cutout)
    {
        Source read = GetSource(source, PreviewSize, cutout);
        long red = 0;
        long green = 0;
        long blue = 0;
        long counted = 0;
        foreach (Color32 pixel in read.Pixels)
        {
            // Alpha below 128 counts as cut away, the same test Read uses.
            if (cutout && pixel.a < 128)
                continue;
            red += pixel.r;
            green += pixel.g;
            blue += pixel.b;
            counted++;
        }

        return counted != 0
            ? new Color32((byte)(red / counted), (byte)(green / counted), (byte)(blue / counted), 255)
            : new Color32(128, 128, 128, 255);
    }

    /// <summary>
    /// A source texture read back at no more than the given size, with the last <see cref="SourceCacheSize"/> reads cached.
    /// </summary>
    private static Source GetSource(Texture texture, int maxSize, bool cutout)
    {
        var key = (texture.GetInstanceID(), maxSize, cutout);
        if (Sources.TryGetValue(key, out Source cached))
        {
            // LinkedList.Remove by value is linear, which is cheap with only eight entries.
            SourceOrder.Remove(key);
            SourceOrder.AddFirst(key);
            return cached;
        }

        Source source = Read(texture, maxSize, cutout);
        Sources[key] = source;
        SourceOrder.AddFirst(key);
        while (SourceOrder.Count > SourceCacheSize)
        {
            Sources.Remove(SourceOrder.Last.Value);
            SourceOrder.RemoveLast();
        }
        return source;
    }

    private static Source Read(Texture texture, int maxSize, bool cutout)
    {
        int width = Mathf.Max(1, texture.width);
        int height = Mathf.Max(1, texture.height);
        // Halves both sides together, keeping the aspect ratio. Example: 4096x2048 with a limit of
        // 1024 becomes 1024x512.
        while (width > maxSize || height > maxSize)
        {
            width = Mathf.Max(1, width / 2);
            height = Mathf.Max(1, height / 2);
        }

        // Blitting into a temporary render texture lets a texture that isn't CPU-readable, or is
        // compressed, be read back at the reduced size.
        RenderTexture readback = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
        RenderTexture previous = RenderTexture.active;
        var copy = new Texture2D(width, height, TextureFormat.RGBA32, false);
        try
        {
            Graphics.Blit(texture, readback);
            RenderTexture.active = readback;
            copy.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            copy.Apply(false);
        }
        finally
        {
            // Runs in finally, so the previous render target is always restored and the temporary
            // always released.
            RenderTexture.active = previous;
            RenderTexture.ReleaseTemporary(readback);
        }

        Color32[] pixels = copy.GetPixels32();
        // Only the pixel array is kept.
        Object.Destroy(copy);

        double luminance = 0;
        int measured = 0;
        foreach (Color32 pixel in pixels)
        {
            if (cutout && pixel.a < 128)
                continue;
            luminance += Luminance(pixel);
            measured++;
        }

        // Falls back to 128 when a cutout leaves nothing to measure.
        float average = measured > 0 ? (float)(luminance / measured) : 128f;
        return new Source
        {
            Pixels = pixels,
            Width = width,
            Height = height,
            InverseAverage = 1f / Mathf.Max(average, 8f)
        };
    }

    /// <summary>
    /// Blends a colour over a read source: each pixel keeps part of itself and gains the colour, scaled
    /// by its brightness measured against the whole surface and capped at <see cref="MaxRelative"/> -
    /// so a colour brightens a light surface no more than a dark one. The colour is also
    /// <see cref="Tame">tamed</see> so that bright ones don't wash a surface out.
    /// </summary>
    private static Color32[] Paint(Source source, PaintColor paint)
    {
        Color32[] pixels = source.Pixels;
        var result = new Color32[pixels.Length];

        if (paint.IsNone)
        {
            // With no colour, the source is returned as a plain copy.
            System.Array.Copy(pixels, result, pixels.Length);
            return result;
        }

        // Example: Strength 255 gives keep 0, so only the scaled colour remains; Strength 128
        // keeps about half of each pixel.
        float amount = paint.Strength / 255f;
        float keep = 1f - amount;
        float tame = Tame(paint);
        float addR = paint.R * tame * amount;
        float addG = paint.G * tame * amount;
        float addB = paint.B * tame * amount;

        float inverseAverage = source.InverseAverage;
        for (int index = 0; index < pixels.Length; index++)
        {
            Color32 pixel = pixels[index];
            // Example: a pixel at luminance 200 on a surface averaging 100 gives 2, which is
            // capped to 1.6.
            float relative = Luminance(pixel) * inverseAverage;
            if (relative > MaxRelative)
                relative = MaxRelative;

            result[index] = new Color32(
                ToByte(pixel.r * keep + addR * relative),
                ToByte(pixel.g * keep + addG * relative),
                ToByte(pixel.b * keep + addB * relative),
                pixel.a);
        }
        return result;
    }

    /// <summary>
    /// How much of a colour lands on a surface: all of it up to the <see cref="Knee"/> in luminance,
    /// and <see cref="AboveKnee"/> of what lies above it.
    /// </summary>
    public static float Tame(PaintColor paint)
    {
        float luminance = 0.2126f * paint.R + 0.7152f * paint.G + 0.0722f * paint.B;
        // Example: white has luminance 255, so it gives (110 + 145 × 0.4) / 255 = 168 / 255, about
        // 0.66.
        return luminance <= Knee ? 1f : (Knee + (luminance - Knee) * AboveKnee) / luminance;
    }

    private static byte ToByte(float value)
    {
        // Clamped to 0–255, and adding 0.5 before truncating rounds to the nearest value.
        return (byte)(value >= 255f ? 255 : value <= 0f ? 0 : value + 0.5f);
    }

    private static float Luminance(Color32 pixel)
    {
        return 0.2126f * pixel.r + 0.7152f * pixel.g + 0.0722f * pixel.b;
    }

    private static void CopySettings(Texture source, Texture2D target)
    {
        // Keeps the copy tiled and filtered the same way as its source.
        target.wrapModeU = source.wrapModeU;
        target.wrapModeV = source.wrapModeV;
        target.filterMode = source.filterMode;
        target.anisoLevel = source.anisoLevel;
    }
}
