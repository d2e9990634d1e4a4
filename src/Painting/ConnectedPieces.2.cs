/*
 * Finds the pieces joined to a starting piece by flooding outward through overlapping colliders,
 * for Alt+Click painting or clearing. Find uses one list as a queue. For each solid collider of
 * the current piece it tests an enlarged box against the piece and default layers, and each newly
 * seen networked piece is appended and later scanned in turn. A config-bound cap stops the walk
 * early and reports that through limited. The overlap buffer and collider list are static and
 * shared, so searches must not run at the same time.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace PaintBrush.Painting;

internal static class ConnectedPieces
{
    private const float Margin = 0.15f;

    private static int _mask;
    private static ConfigEntry<int> _maxPieces;

    /// <summary>
    /// Falls back to 1000 before BindConfig has run and never drops below 1, so a configured value
    /// of 0 or less still returns the start piece.
    /// </summary>
    internal static int MaxPieces => _maxPieces == null ? 1000 : Mathf.Max(1, _maxPieces.Value);

    public static void BindConfig(ConfigFile config)
    {
        _maxPieces = config.Bind("Painting",
            "Max Connected Pieces", 1000,
            "The most pieces Alt+Click paints or clears in one go, so a click on a large build can't freeze the game.");
    }

    internal static List<Piece> Find(Piece start, out bool limited)
    {
        // A mask of 0 means it hasn't been built yet, so the layer lookup runs only on the first
        // search.
        if (_mask == 0)
        {
            _mask = LayerMask.GetMask("piece", "piece_nonsolid", "Default", "Default_small");
        }

        var max = MaxPieces;
        limited = false;

        // The list doubles as the breadth-first queue: index walks it while new pieces are
        // appended behind it. The start piece counts toward the cap.
        var pieces = new List<Piece>(1) { start };
        var found = new HashSet<Piece> { start };
        for (var index = 0; index < pieces.Count; index++)
        {
            var piece = pieces[index];
            if (piece == null)
            {
                continue;
            }

            Colliders.Clear();
            piece.GetComponentsInChildren(false, Colliders);
            foreach (var collider in Colliders)
            {
                if (!IsSolid(collider))
                {
                    continue;
                }

                GetBox(collider, out var center, out var halfSize, out var rotation);
                var hits = Physics.OverlapBoxNonAlloc(center, halfSize, Hits, rotation, _mask);
                for (var h = 0; h < hits; h++)
                {
                    if (!IsSolid(Hits[h]))
                    {
                        continue;
                    }

                    var other = Hits[h].GetComponentInParent<Piece>();
                    // A piece goes into found before its network check, so a piece without a valid
                    // view is rejected once and never tested again.
                    if (other == null || !found.Add(other))
                    {
                        continue;
                    }

                    var view = other.GetComponent<ZNetView>();
                    if (view == null || !view.IsValid())
                    {
                        continue;
                    }

                    // The cap is checked only when another valid piece turns up. With max 3, a
                    // build of exactly 3 pieces returns with limited false, while a fourth
                    // neighbour sets it true.
                    if (pieces.Count >= max)
                    {
                        limited = true;
                        // Clearing the shared list drops its references to scene colliders before
                        // returning.
                        Colliders.Clear();
                        return pieces;
                    }

                    pieces.Add(other);
                }
            }
        }

        Colliders.Clear();
        return pieces;
    }

    /// <summary>
    /// Triggers, disabled colliders and colliders on a rigidbody don't count as contact, both for
    /// the pieces scanned and for the ones hit.
    /// </summary>
    private static bool IsSolid(Collider collider)
    {
        return collider != null && collider.enabled && !collider.isTrigger && collider.attachedRigidbody == null;
    }

    /// <summary>
    /// Box colliders get an oriented box from their own transform, while other shapes use their
    /// world-aligned bounds. Either way Margin is added to each half-extent so pieces that only
    /// touch still overlap: a 2-unit box at scale 1 gives a half-size of 1.15.
    /// </summary>
    private static void GetBox(Collider collider, out Vector3 center, out Vector3 halfSize, out Quaternion rotation)
    {
        if (collider is BoxCollider box)
        {
            var transform = box.transform;
            var scale = transform.lossyScale;
            center = transform.TransformPoint(box.center);
            rotation = transform.rotation;
            halfSize = new Vector3(
                Mathf.Abs(scale.x * box.size.x),
                Mathf.Abs(scale.y * box.size.y),
                Mathf.Abs(scale.z * box.size.z)) * 0.5f;
        }
        else
        {
            var bounds = collider.bounds;
            center = bounds.center;
            rotation = Quaternion.identity;
            halfSize = bounds.extents;
        }

        halfSize += Vector3.one * Margin;
    }

    /// <summary>
    /// OverlapBoxNonAlloc writes at most 512 results per box, and overlaps past that are not
    /// returned.
    /// </summary>
    private static readonly Collider[] Hits = new Collider[512];
    private static readonly List<Collider> Colliders = new List<Collider>();
}
