/*
 * Each update works out which pieces the brush would take under the cursor and tints them with the
 * brush's paint. The group is rebuilt only when the aimed piece, the reach or the tool changes,
 * and ClearGroup first takes the preview off the old pieces. The tint itself is reapplied on every
 * call, so colour changes show without a rebuild. HidesHighlight lets the outline be skipped for
 * the piece the preview covers.
 */
using System.Collections.Generic;
using PaintBrush.Core;
using PaintBrush.Painting;
using UnityEngine;

namespace PaintBrush.Brush
{
    /// <summary>
    /// Shows which pieces a click with the brush would take, previewed in the brush's paint
    /// </summary>
    internal static class PaintPreview
    {
        private static readonly List<Piece> Group = new();

        private static Piece _target;
        private static BrushTool _tool;
        private static Reach _reach;

        public static Piece LastAimed { get; private set; }

        public static void Update(Player player)
        {
            BrushTool tool = BrushTools.Selected(player);
            Piece piece = tool != BrushTool.None ? player.GetHoveringPiece() : null;

            if (piece != null && !PaintedPieces.CanPaint(piece))
                piece = null; // an unpaintable piece is not highlighted as if it would be taken

            Reach reach = piece != null && tool == BrushTool.Paint
                ? BrushTools.ReachOf(piece)
                : Reach.None;

            // Rebuilding only on change keeps Gather's connected search out of most calls.
            if (piece != _target || reach != _reach || tool != _tool)
            {
                ClearGroup();

                _target = piece;
                _reach = reach;

                if (reach != Reach.None)
                {
                    // access is per-piece, as a plain click is per-piece: an area warded to someone
                    // else is never highlighted as if a click would take it
                    foreach (Piece reached in BrushTools.Gather(piece, reach, out _))
                    {
                        // Unlike Reached, this keeps pieces that already have the brush's paint in
                        // the group.
                        if (PaintedPieces.CanPaint(reached) && PrivateArea.CheckAccess(reached.transform.position, 0f, false))
                            Group.Add(reached);
                    }
                }
                else if (piece != null)
                {
                    Group.Add(piece);
                }
            }

            // Stored after the comparison above, so a tool change triggers one rebuild.
            _tool = tool;

            if (_target == null)
                return;

            // When nothing is aimed at, LastAimed keeps the last piece.
            LastAimed = _target;

            // While copying, the preview is null, so the pieces show their stored paint.
            PaintColor? preview = tool == BrushTool.Paint && !BrushTools.Copying
                ? BrushState.Paint
                : null;

            foreach (Piece reached in Group)
                PaintedPieces.SetPreview(reached, preview);
        }

        private static void ClearGroup()
        {
            foreach (Piece piece in Group)
                PaintedPieces.SetPreview(piece, null);

            Group.Clear();
        }

        /// <summary>The preview replaces the outline rather than adding to it, so one is never stale.</summary>
        public static bool HidesHighlight(WearNTear piece)
        {
            return _tool == BrushTool.Paint && _target != null && piece != null &&
                   piece.gameObject == _target.gameObject;
        }
    }
}
