/*
 * Holds a paint colour as RGB plus a strength byte, where strength 0 means no paint whatever the
 * RGB. Pack folds it into one int, giving 0 for no paint. Equality and hashing both go through
 * Pack, so every no-paint value compares equal.
 */
using System;
using UnityEngine;

namespace PaintBrush.Painting;

internal readonly struct PaintColor : IEquatable<PaintColor>
{
    public readonly byte R, G, B, Strength;

    public PaintColor(byte r, byte g, byte b, byte strength)
    {
        R = r;
        G = g;
        B = b;
        Strength = strength;
    }

    public static PaintColor None => default;
    public bool IsNone => Strength == 0;
    public Color32 Color => new Color32(R, G, B, 255);

    /// <summary>
    /// R sits in the top byte, so a red of 128 or more makes the packed int negative; Unpack
    /// reverses the shifts exactly.
    /// </summary>
    public int Pack() => IsNone ? 0 : R << 24 | G << 16 | B << 8 | Strength;

    public static PaintColor Unpack(int value)
    {
        var color = new PaintColor((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
        return color.IsNone ? None : color;
    }

    public static PaintColor FromPercent(Color32 color, int percent)
    {
        if (percent <= 0)
        {
            return None;
        }

        // Maps percent onto strength 1-255: 1% gives 3, 100% gives 255, and anything above 100 is
        // clamped to 255.
        var strength = Mathf.Clamp(Mathf.RoundToInt(percent * 2.55f), 1, 255);
        return new PaintColor(color.r, color.g, color.b, (byte)strength);
    }

    public bool Equals(PaintColor other) => Pack() == other.Pack();
    public override bool Equals(object obj) => obj is PaintColor other && Equals(other);
    public override int GetHashCode() => Pack();

    public static bool operator ==(PaintColor left, PaintColor right) => left.Equals(right);
    public static bool operator !=(PaintColor left, PaintColor right) => !left.Equals(right);
}
