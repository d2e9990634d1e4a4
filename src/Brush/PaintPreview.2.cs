using System.Collections.Generic;
using PaintBrush.Core;
using PaintBrush.Painting;
using UnityEngine;

namespace PaintBrush.Brush
{
    // Shows on the aimed piece - or on its connected area while Alt is held - what the brush
    // would do, before anything is written.
    internal static class PaintPreview
    {
        /// <summary>
        /// The piece the current group was built for. The group is rebuilt only when this, the Alt
        /// state or the tool changes.
        /// </summary>
        private static Piece _target;

        private static BrushTool _tool;
        private static bool _connected;
        private static readonly List<Piece> Group = new List<Piece>();

        public static Piece LastAimed { get; private set; }

        public static void Update(Player player)
        {
            BrushTool tool = BrushTools.Selected(player);
            // Without a brush tool nothing is aimed at, so the previous previews are cleared.
            Piece hovering = tool != BrushTool.None ? player.GetHoveringPiece() : null;

            // Anything the renderer cannot carry a paint on is left as the game had it.
            if (hovering != null && !PaintedPieces.CanPaint(hovering))
            {
                hovering = null;
            }

            bool connected = hovering != null && (tool == BrushTool.Paint || tool == BrushTool.Clear) && Keys.Alt;

            if (hovering != _target || connected != _connected || tool != _tool)
            {
                // Cleared before _target moves on, so the old pieces lose their preview.
                ClearGroup();
                _target = hovering;
                _connected = connected;

                if (connected)
                {
                    // What Alt would paint - the same connected area and the same ward checks as
                    // the action itself, computed once here rather than again every frame.
                    List<Piece> pieces = ConnectedPieces.Find(hovering, out bool _);

                    foreach (Piece piece in pieces)
                    {
                        if (PaintedPieces.CanPaint(piece) && PrivateArea.CheckAccess(piece.transform.position, 0, false, false))
                        {
                            Group.Add(piece);
                        }
                    }
                }
                else if (hovering != null)
                {
                    Group.Add(hovering);
                }
            }

            _tool = tool;

            if (_target == null)
            {
                return;
            }

            // Kept when the aim leaves a piece, so it names the last one aimed at.
            LastAimed = _target;

            // Nothing but Paint and Clear leaves a look behind - the pipette reads the piece
            // rather than changing it.
            PaintColor? preview = tool switch
            {
                BrushTool.Paint => BrushState.Paint,
                BrushTool.Clear => PaintColor.None,
                _ => null,
            };

            // Applied every frame, so a change of colour or strength shows without rebuilding the
            // group. For the pipette, null takes any preview off.
            foreach (Piece piece in Group)
            {
                PaintedPieces.SetPreview(piece, preview);
            }
        }

        private static void ClearGroup()
        {
            foreach (Piece piece in Group)
            {
                PaintedPieces.SetPreview(piece, null);
            }

            Group.Clear();
        }

        // True for the piece the paint tool is aimed at, whose hover highlight would cover the preview.
        public static bool HidesHighlight(WearNTear piece)
        {
            return _tool == BrushTool.Paint && _target != null
                && piece != null && piece.gameObject == _target.gameObject;
        }
    }
}
