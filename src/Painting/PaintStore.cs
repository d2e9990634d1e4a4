using UnityEngine;

namespace PaintBrush.Painting;

/// <summary>
/// How a piece remembers what it is painted - as a single int in its ZDO, so that it survives logging out
/// and back in, and is shared with everyone.
/// </summary>
internal static class PaintStore
{
    /// <summary>
    /// Hashed the same way on every client, so all of them read and write the same ZDO field.
    /// </summary>
    private static readonly int Key = "PaintBrush_Paint".GetStableHashCode();

    public static PaintColor Read(ZNetView view)
    {
        return view != null && view.IsValid()
            ? PaintColor.Unpack(view.GetZDO().GetInt(Key, 0))
            : PaintColor.None;
    }

    public static void Write(ZNetView view, PaintColor paint)
    {
        if (view == null || !view.IsValid())
            return;

        // Ownership is claimed before the write, so the value is set as the ZDO's owner.
        view.ClaimOwnership();
        view.GetZDO().Set(Key, paint.Pack());
    }
}
