/*
 * Stamps each newly placed piece with the brush's paint and shows that paint on the placement
 * ghost. BeforePlace, OnCreated and AfterPlace work as a sequence around one placement: the first
 * notes the selected piece, the second catches the instance made from it, and the third writes
 * paint to it. UpdateGhost runs separately and keeps track of which ghost it painted and with
 * what, so it only ever undoes its own paint.
 */
using BepInEx.Configuration;
using PaintBrush.Brush;
using PaintBrush.Core;
using UnityEngine;

namespace PaintBrush.Painting {
    // Auto-Paint: every piece you place is stamped with the brush's current paint as it
    // goes down, and the placement ghost is shown in that paint while you aim.
    internal static class AutoPaint {
        /// <summary>
        /// SafePatcher.IsOn is asked with this name, so the ghost preview can be switched off on
        /// its own.
        /// </summary>
        public const string Feature = "Paint as you build";

        /// <summary>
        /// The selected piece a placement is under way for. It stays null when auto-paint doesn't
        /// apply.
        /// </summary>
        private static Piece _placing;
        /// <summary>
        /// The instance OnCreated matched during this placement.
        /// </summary>
        private static Piece _placed;
        /// <summary>
        /// The ghost seen on the last update. A different one resets _applied.
        /// </summary>
        private static GameObject _ghost;
        /// <summary>
        /// The paint this code last put on _ghost, or null when it put none.
        /// </summary>
        private static PaintColor? _applied;

        // Remembers the piece about to be placed; OnCreated picks up the instance it
        // makes, and AfterPlace paints it. A place that makes nothing paints nothing.
        public static void BeforePlace(Player player, Piece piece) {
            // _placed is reset first so that an instance from an earlier placement is never
            // painted.
            _placed = null;
            // Only the local player's placement of the piece they have selected is followed, and
            // only while auto-paint is on.
            _placing = BrushState.AutoPaint && player == Player.m_localPlayer && piece != null && piece == player.GetSelectedPiece() ? piece : null;
        }

        public static void OnCreated(Piece piece) {
            // An instance counts only when its prefab name matches the selected piece's object
            // name.
            if (_placing != null && piece != null && Utils.GetPrefabName(piece.gameObject) == _placing.gameObject.name) {
                _placed = piece;
            }
        }

        // Only a piece that can be painted and has no paint of its own yet is stamped.
        public static void AfterPlace() {
            // Both fields are cleared before the checks, so each placement starts from scratch.
            Piece piece = _placed;
            _placing = null;
            _placed = null;
            // A piece that already has stored paint keeps it.
            if (!PaintedPieces.CanPaint(piece) || !PaintedPieces.StoredPaint(piece).IsNone) {
                return;
            }

            PaintColor paint = BrushState.Paint;
            // The paint is written to the piece's network view, and PaintedPieces is told of it
            // afterwards.
            PaintStore.Write(piece.m_nview, paint);
            PaintedPieces.OnPaintWritten(piece, paint);
        }

        // Called every frame; the ghost is only repainted when the paint it should show
        // has changed, or when a new ghost has appeared.
        public static void UpdateGhost(Player player) {
            // With no player the ghost reads as null, which only resets the tracking.
            GameObject ghost = player != null ? player.m_placementGhost : null;
            if (ghost != _ghost) {
                _ghost = ghost;
                _applied = null;
            }

            if (ghost == null) {
                return;
            }

            // shown is what the ghost has on it now, and done is true when that was put there by
            // this code.
            PaintColor shown = GhostPaint.Current(ghost);
            bool done = _applied.HasValue && shown == _applied.Value;

            // When the preview isn't wanted, only paint put on by this code is taken off.
            if (!Wanted(player)) {
                if (done) {
                    GhostPaint.Show(ghost, PaintColor.None);
                }

                _applied = null;
                return;
            }

            // A ghost showing a paint that wasn't applied here is left alone.
            if (!shown.IsNone && !done) {
                return;
            }

            // Paint A was applied, so shown and _applied are both A. When the brush changes to B,
            // shown no longer matches the paint, so the ghost gets B and _applied becomes B.
            PaintColor paint = BrushState.Paint;
            if (shown != paint) {
                GhostPaint.Show(ghost, paint);
            }

            // This is recorded even when nothing needed showing, so the next update counts the
            // ghost as painted here.
            _applied = paint;
        }

        /// <summary>
        /// Wanted only in place mode with auto-paint and this feature on. It also needs no repair
        /// mode, no move or copy placement as HammerBridge reports, and a selected piece whose
        /// texture can be sampled.
        /// </summary>
        private static bool Wanted(Player player) {
            if (!BrushState.AutoPaint || !SafePatcherOn() || !player.InPlaceMode() || player.InRepairMode() || HammerBridge.MovingOrPlacingCopy()) {
                return false;
            }

            Piece selected = player.GetSelectedPiece();
            // The selected piece has to be the registered prefab itself, which is checked by
            // looking up its name in ZNetScene.
            return selected != null && ZNetScene.instance != null && ZNetScene.instance.GetPrefab(selected.gameObject.name) == selected.gameObject && PaintedPieces.SampleTexture(selected, out _, out _);
        }

        /// <summary>
        /// Asks SafePatcher with this class's Feature name.
        /// </summary>
        private static bool SafePatcherOn() {
            return SafePatcher.IsOn(Feature);
        }
    }
}
