using System.Collections.Generic;
using UnityEngine;

namespace PaintBrush.Painting;

/// <summary>
/// Gives a piece the colour it was painted with, by swapping its renderers over to a copy of their
/// material that uses a texture painted in that colour. Copies are shared per original and colour,
/// so repeated calls for the same colour are given the same material back, and a copy is destroyed
/// a while after nothing uses it any more.
/// </summary>
internal static class PaintMaterials
{
    /// <summary>How many seconds a copy nothing uses is kept before it is destroyed.</summary>
    private const float KeepUnused = 10f;

    /// <summary>
    /// The original a painted copy was made from, or the material itself if it isn't one.
    /// </summary>
    public static Material Original(Material material)
    {
        // If the original has been destroyed, the copy is treated as its own original.
        return material != null && Originals.TryGetValue(material.GetInstanceID(), out Material original) && original != null
            ? original
            : material;
    }

    /// <summary>Whether a material in a renderer was made by this.</summary>
    public static bool IsCopy(Material material)
    {
        return material != null && Originals.ContainsKey(material.GetInstanceID());
    }

    public static Material Acquire(Material original, Texture source, bool cutout, PaintColor paint)
    {
        // Keyed by original and packed colour, so every piece with that pair shares one copy.
        var key = (original.GetInstanceID(), paint.Pack());
        // A copy destroyed elsewhere is rebuilt, with a new entry that starts at zero users.
        if (!Painted.TryGetValue(key, out Entry entry) || entry.Material == null)
        {
            entry = new Entry
            {
                Material = Copy(original, PaintTextures.Acquire(source, cutout, paint)),
                Source = source,
                Paint = paint
            };
            Painted[key] = entry;
        }

        entry.Users++;
        return entry.Material;
    }

    /// <summary>Takes a reference off one that <see cref="Acquire(Material, Texture, bool, PaintColor)"/> made - once nothing holds one, it is queued to be destroyed.</summary>
    public static void Release(Material original, PaintColor paint)
    {
        if (original == null)
            return;

        var key = (original.GetInstanceID(), paint.Pack());
        if (!Painted.TryGetValue(key, out Entry entry) || --entry.Users > 0)
            return;

        // The timer restarts each time the users drop to zero. A key can be queued twice; the
        // later pass finds the entry gone and drops it.
        entry.UnusedSince = Time.time;
        Unused.Add(key);
    }

    /// <summary>
    /// Destroys each copy, and lets go of its texture, once it has had no users for <see cref="KeepUnused"/> seconds.
    /// </summary>
    public static void FreeUnused()
    {
        // Walks backwards so RemoveAt is safe.
        for (int i = Unused.Count - 1; i >= 0; i--)
        {
            (int instance, int paint) key = Unused[i];
            if (!Painted.TryGetValue(key, out Entry entry) || entry.Users > 0)
            {
                // Back in use, or already gone: no longer waiting to be freed.
                Unused.RemoveAt(i);
                continue;
            }
            if (Time.time - entry.UnusedSince < KeepUnused)
                continue;

            Unused.RemoveAt(i);
            Painted.Remove(key);
            PaintTextures.Release(entry.Source, entry.Paint);
            if (entry.Material != null)
            {
                // Unregistered before destruction, so Original and IsCopy stop recognising it.
                Originals.Remove(entry.Material.GetInstanceID());
                Object.Destroy(entry.Material);
            }
        }
    }

    /// <summary>
    /// One material per original for hover previews, with its texture swapped for each colour.
    /// </summary>
    public static Material Preview(Material original, Texture source, bool cutout, PaintColor paint)
    {
        // Not counted and not freed here. Every piece previewing with this original shares the
        // material, and so shows the latest colour.
        Texture2D texture = PaintTextures.GetPreview(source, cutout, paint);
        int key = original.GetInstanceID();
        if (!Previews.TryGetValue(key, out Material material) || material == null)
        {
            material = Copy(original, texture);
            Previews[key] = material;
        }
        else
            material.SetTexture(MainTex, texture);

        return material;
    }

    private static Material Copy(Material original, Texture texture)
    {
        // The original's name is kept on the copy.
        Material copy = new Material(original) { name = original.name };
        copy.SetTexture(MainTex, texture);
        // Registered so that Original and IsCopy recognise the copy.
        Originals[copy.GetInstanceID()] = original;
        return copy;
    }

    private static readonly int MainTex = Shader.PropertyToID("_MainTex");

    private static readonly List<(int instance, int paint)> Unused = new List<(int, int)>();

    private static readonly Dictionary<(int instance, int paint), Entry> Painted =
        new Dictionary<(int, int), Entry>();

    private static readonly Dictionary<int, Material> Previews = new Dictionary<int, Material>();

    private static readonly Dictionary<int, Material> Originals = new Dictionary<int, Material>();

    private sealed class Entry
    {
        public Material Material;
        public Texture Source;
        public PaintColor Paint;
        public int Users;
        public float UnusedSince;
    }
}
