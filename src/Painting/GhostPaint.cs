/*
 * Puts a paint on a placement ghost's materials through PaintedPieces and keeps the record
 * PaintObject returns, so UnpaintObject can undo that later. A component is added to the ghost
 * only when there is paint to show. Set clears the old paint before applying a new one, and
 * OnDestroy clears whatever is left. The static Live list holds the components that have painted,
 * and Sweep drops the ones Unity has destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PaintBrush.Painting {
    // Paints a placement ghost and remembers which materials it changed, so the paint can
    // be taken off again.
    internal sealed class GhostPaint : MonoBehaviour {
        /// <summary>
        /// Components that have applied paint. OnDestroy and Sweep take them out.
        /// </summary>
        private static readonly List<GhostPaint> Live = new();

        /// <summary>
        /// The record PaintObject returned, which goes back to UnpaintObject. It is null while
        /// nothing is applied.
        /// </summary>
        private List<(Renderer, int, Material, Material)> _painted;
        /// <summary>
        /// The paint the record was made with, so the same paint is passed to UnpaintObject.
        /// </summary>
        private PaintColor _paint;

        public static void Show(GameObject target, PaintColor paint) {
            if (target == null) {
                return;
            }

            // A ghost without the component has nothing to take off, so asking for no paint leaves
            // it as it is.
            if (!target.TryGetComponent(out GhostPaint ghost)) {
                if (paint.IsNone) {
                    return;
                }

                ghost = target.AddComponent<GhostPaint>();
            }

            // Set ignores a request for the paint already applied.
            ghost.Set(paint);
        }

        public static PaintColor Current(GameObject target) {
            // Gives None for a null target, for one without the component, and for a component
            // holding no applied record.
            return target != null && target.TryGetComponent(out GhostPaint ghost) && ghost._painted != null ? ghost._paint : PaintColor.None;
        }

        // Releases the paint of ghosts that have been destroyed.
        public static void Sweep() {
            // The loop runs from the end so that RemoveAt doesn't shift entries not yet visited.
            // Under Unity's equality a destroyed component compares equal to null.
            for (int i = Live.Count - 1; i >= 0; i--) {
                GhostPaint ghost = Live[i];
                if (ghost == null) {
                    ghost.Clear();
                    Live.RemoveAt(i);
                }
            }
        }

        private void Set(PaintColor paint) {
            // The same paint is applied only once. A component that has been cleared applies it
            // again.
            if (paint == _paint && _painted != null) {
                return;
            }

            // The old paint comes off before the new one goes on, so two paints are never stacked.
            Clear();
            if (paint.IsNone) {
                return;
            }

            _paint = paint;
            // The whole ghost object is passed, so every material PaintObject changes under it is
            // recorded.
            _painted = PaintedPieces.PaintObject(gameObject, paint);
            // Repeated Sets don't add the component to Live twice.
            if (!Live.Contains(this)) {
                Live.Add(this);
            }
        }

        /// <summary>
        /// Takes the recorded paint off and resets to None. Calling it again does nothing, because
        /// the record is already null.
        /// </summary>
        private void Clear() {
            if (_painted != null) {
                // Takes the paint off before _paint is reset, so UnpaintObject gets the paint that
                // was applied.
                PaintedPieces.UnpaintObject(_painted, _paint);
                _painted = null;
            }

            _paint = PaintColor.None;
        }

        /// <summary>
        /// The ghost's materials get their paint taken off when the ghost goes, and the component
        /// leaves Live.
        /// </summary>
        private void OnDestroy() {
            Clear();
            Live.Remove(this);
        }
    }
}
