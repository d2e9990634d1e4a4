/*
 * Gathers the building pieces joined to a starting piece by a breadth-first walk over physics
 * overlaps. Every solid collider of each found piece is grown a little into a box and tested
 * against the piece layers. Each new piece with a valid network view that passes the optional
 * filter is added to the results, and the results list is also the queue. The walk stops at the
 * configured limit and reports when it does. Hits, Colliders and the mask are shared between
 * calls.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using UnityEngine;

namespace PaintBrush.Painting {
    // Alt+Click takes everything that's joined to the piece you point at, which is how
    // a whole fence or wall is recoloured without clicking each post.
    //
    // Only building pieces with a valid network view count. How many are collected is
    // capped, so a click on a very large build can't block the game for a while.
    internal static class ConnectedPieces {
        /// <summary>
        /// Added to each half extent, so every box is 0.3 units wider on each axis than the
        /// collider.
        /// </summary>
        private const float Margin = 0.15f;

        /// <summary>
        /// Buffer for each overlap test. One collider reports at most 512 hits.
        /// </summary>
        private static readonly Collider[] Hits = new Collider[512];
        /// <summary>
        /// Reused for each piece's colliders and emptied on each return.
        /// </summary>
        private static readonly List<Collider> Colliders = new();

        // The layers searched for neighbouring pieces, looked up on first use.
        private static int _mask;

        /// <summary>
        /// Null until BindConfig has run.
        /// </summary>
        private static ConfigEntry<int> _maxPieces;

        /// <summary>
        /// Defaults to 1000 until BindConfig runs, and never drops below 1.
        /// </summary>
        internal static int MaxPieces => _maxPieces == null ? 1000 : Mathf.Max(1, _maxPieces.Value);

        public static void BindConfig(ConfigFile config) {
            _maxPieces = config.Bind("Painting", "Max Connected Pieces", 1000, "The most pieces Alt+Click paints or clears in one go, so a click on a large build can't freeze the game.");
        }

        // `through` decides which of the touching pieces count. Null counts them all,
        // which Alt+Click does.
        internal static List<Piece> Find(Piece start, out bool limited, System.Func<Piece, bool> through = null) {
            // The mask is looked up on the first call and kept from then on.
            if (_mask == 0) {
                _mask = LayerMask.GetMask("piece", "piece_nonsolid", "Default", "Default_small");
            }

            int max = MaxPieces;
            limited = false;

            // The start piece is always in the result, without any network view or filter check.
            List<Piece> found = new() { start };
            // seen also holds pieces that were rejected, so none of them is tested twice. The
            // piece's own colliders show up in its overlaps and are dropped here too.
            HashSet<Piece> seen = new() { start };

            // Walk outwards from the piece that was clicked. The queue is the results
            // themselves, so everything found is also queued to be checked.
            for (int i = 0; i < found.Count; i++) {
                // found grows while it is walked, so the loop also reaches the pieces added during
                // the walk.
                Piece piece = found[i];

                // A piece may have been destroyed since it was found.
                if (piece == null) {
                    continue;
                }

                // Each collider is tested as a box in its real pose, so pieces along a
                // diagonal fence still connect.
                Colliders.Clear();
                // Only colliders on active objects are collected, since inactive ones are left
                // out.
                piece.GetComponentsInChildren(false, Colliders);

                foreach (Collider collider in Colliders) {
                    if (!IsSolid(collider)) {
                        continue;
                    }

                    GetBox(collider, out Vector3 center, out Vector3 halfSize, out Quaternion rotation);
                    // The search uses the piece, non-solid piece and default layers, and triggers
                    // and colliders with a rigidbody are filtered below.
                    int count = Physics.OverlapBoxNonAlloc(center, halfSize, Hits, rotation, _mask);

                    for (int h = 0; h < count; h++) {
                        if (!IsSolid(Hits[h])) {
                            continue;
                        }

                        Piece other = Hits[h].GetComponentInParent<Piece>();
                        // seen.Add returns false for a piece already met, which skips it.
                        if (other == null || !seen.Add(other)) {
                            continue;
                        }

                        ZNetView nview = other.GetComponent<ZNetView>();
                        if (nview == null || !nview.IsValid()) {
                            continue;
                        }

                        // The filter runs after the validity checks, so it only ever sees pieces
                        // with a valid network view.
                        if (through != null && !through(other)) {
                            continue;
                        }

                        // At the limit, stop and report that the run was cut short.
                        if (found.Count >= max) {
                            // This is set only when one more qualifying piece turns up. With a
                            // limit of 3, the start and two neighbours fill found, and a third
                            // neighbour sets limited and returns those 3. A run of exactly 3
                            // returns with limited false.
                            limited = true;
                            Colliders.Clear();
                            return found;
                        }

                        // found is the queue as well, so this piece's own colliders are tested
                        // later in the loop.
                        found.Add(other);
                    }
                }
            }

            // Emptying the shared list means it holds no colliders between calls.
            Colliders.Clear();
            return found;
        }

        // Colliders belonging to a rigidbody are logs, crates and boats carried on a
        // piece - never part of its fixed structure.
        private static bool IsSolid(Collider collider) {
            // Disabled and trigger colliders are left out, both for a piece's own colliders and
            // for its hits.
            return collider != null && collider.enabled && !collider.isTrigger && collider.attachedRigidbody == null;
        }

        // A collider's world pose as an oriented half extent box, with a sliver of
        // slack so that pieces that only just touch still connect.
        private static void GetBox(Collider collider, out Vector3 center, out Vector3 halfSize, out Quaternion rotation) {
            // A box collider keeps its true orientation. Other shapes use world bounds, which line
            // up with the axes and can be larger than the shape.
            if (collider is BoxCollider box) {
                Transform transform = box.transform;
                Vector3 scale = transform.lossyScale;
                center = transform.TransformPoint(box.center);
                rotation = transform.rotation;
                // Abs handles a negative scale. A 2 by 1 by 0.2 box at scale 1 gives half extents
                // of 1, 0.5 and 0.1, and the margin turns them into 1.15, 0.65 and 0.25.
                halfSize = new Vector3(Mathf.Abs(scale.x * box.size.x), Mathf.Abs(scale.y * box.size.y), Mathf.Abs(scale.z * box.size.z)) * 0.5f;
            } else {
                Bounds bounds = collider.bounds;
                center = bounds.center;
                rotation = Quaternion.identity;
                halfSize = bounds.extents;
            }

            // The margin is added after scaling, so it is the same in world units for every piece.
            halfSize += Vector3.one * Margin;
        }
    }
}
