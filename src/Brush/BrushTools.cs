/*
 * Recognises the equipped brush and the picked tool, then turns clicks into paint writes. Left
 * clicks arrive through TryUse and right clicks through UpdateRemove, and both end in Apply unless
 * Shift alone makes the right click sample a colour through CopyColour. Apply checks the aimed-at
 * piece and picks a reach from the held modifiers. It lets Reached gather and filter the pieces,
 * then writes each one's paint to its network object, records the group as one history entry and
 * plays the swing and splash. Gather is shared with the preview, so both start from the same
 * pieces.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PaintBrush.Core;
using PaintBrush.History;
using PaintBrush.Painting;
using UnityEngine;

namespace PaintBrush.Brush
{
    internal static class BrushTools
    {
        public static bool IsEquipped(Player player)
        {
            // The brush is recognised by the piece table of the right-hand item, not by the item
            // itself.
            return player != null && BrushPrefabs.IsBrushTable(player.GetRightItem()?.m_shared?.m_buildPieces);
        }

        /// <summary>Which tool is picked, nothing otherwise - so the shared driver ignores us.</summary>
        public static BrushTool Selected(Player player)
        {
            // Outside place mode no tool counts as picked, even with the brush in hand.
            return IsEquipped(player) && player.InPlaceMode()
                ? ToolOf(player.m_buildPieces?.GetSelectedPiece())
                : BrushTool.None;
        }

        public static BrushTool ToolOf(Piece piece)
        {
            if (piece == null)
                return BrushTool.None;
            // Compared with the name the tool prefab was registered under.
            if (piece.gameObject.name == BrushPrefabs.PaintToolName)
                return BrushTool.Paint;
            return BrushTool.None;
        }

        /// <summary>Left click: paint the aimed-at piece. Returning false falls back to hammering.</summary>
        public static bool TryUse(Player player, ItemDrop.ItemData toolItem, Piece toolPiece)
        {
            // Only the local player paints; a foreign tool or another player returns false.
            if (ToolOf(toolPiece) == BrushTool.None || player != Player.m_localPlayer)
                return false;

            Piece target = player.GetHoveringPiece();
            if (target == null)
                return true; // nothing aimed at: handled, so the hammer does nothing either

            Apply(player, toolItem, target, BrushState.Paint);
            return true;
        }

        /// <summary>Right click clears the aimed-at paint, or samples it while copying.</summary>
        public static void UpdateRemove(Player player)
        {
            // Ignored while input is taken elsewhere or a piece menu or radial is open.
            if (Keys.Blocked() || Hud.IsPieceSelectionVisible() || Hud.InRadial())
                return;

            // Gamepad input is left alone, and so is any time no brush tool is picked.
            if (ZInput.IsGamepadActive() || Selected(player) == BrushTool.None)
                return;

            // Needs a fresh press of Remove, and the player's place delay must have passed since
            // the last tool use.
            if (!ZInput.GetButtonDown("Remove") || Time.time - player.m_lastToolUseTime < player.m_placeDelay)
                return;

            ItemDrop.ItemData toolItem = player.GetRightItem();
            Piece target = player.GetHoveringPiece();
            if (toolItem == null || target == null)
                return;

            // Sampling does not set m_lastToolUseTime, so it does not hold back the next clear.
            if (Copying)
            {
                CopyColour(player, target);
                return;
            }

            player.m_lastToolUseTime = Time.time; // the same gate vanilla uses, so a held stick doesn't spam
            // Writing PaintColor.None clears the paint on every reached piece.
            Apply(player, toolItem, target, PaintColor.None);
        }

        /// <summary>Shift without Alt: right click samples the colour instead of clearing it.</summary>
        internal static bool Copying => Keys.Shift && !Keys.Alt;

        private static void Apply(Player player, ItemDrop.ItemData toolItem, Piece target, PaintColor paint)
        {
            if (!PaintedPieces.CanPaint(target))
            {
                player.Message(MessageHud.MessageType.Center, "$paintbrush_msg_cannot_paint");
                return;
            }

            // ward protection at the aimed-at piece
            if (!PrivateArea.CheckAccess(target.transform.position, 0f, true))
                return;

            // Every reach ReachOf returns, Reach.Piece included, goes through Reached, which drops
            // unpaintable, already matching and warded pieces and reports the count.
            Reach reach = ReachOf(target);
            PaintColor before = PaintedPieces.StoredPaint(target);

            // a single piece that already has this paint needs nothing
            if (reach == Reach.None && before == paint)
                return;

            List<Piece> group = reach == Reach.None
                ? new List<Piece> { target }
                : Reached(player, target, reach, paint);

            // An empty group writes nothing and adds no history, no recent swatch and no
            // animation.
            if (group.Count == 0)
                return; // nothing left to paint

            List<PaintHistory.Change> changes = new();

            foreach (Piece piece in group)
            {
                PaintColor old = PaintedPieces.StoredPaint(piece);
                // The old paint is read before the write, so each history entry pairs the piece's
                // ZDO id with its before and after paint.
                changes.Add(new PaintHistory.Change(piece.m_nview.GetZDO().m_uid, old, paint));

                PaintStore.Write(piece.m_nview, paint);
                PaintedPieces.OnPaintWritten(piece, paint);
            }

            // All pieces of one click go into a single record.
            PaintHistory.Record(changes);

            // clearing adds nothing to the recent swatches
            if (!paint.IsNone)
                BrushState.AddRecent();

            player.FaceLookDirection();
            player.m_zanim.SetTrigger(toolItem.m_shared.m_attack.m_attackAnimation);

            Aim(player, target, out Vector3 point, out Vector3 normal);
            // A clear splashes the aimed-at piece's previous paint rather than None.
            PaintSplash.Play(point, normal, paint.IsNone ? before : paint, true);
        }

        /// <summary>Alt reaches every connected piece; Alt+Ctrl only those of the same type, Alt+Ctrl+Shift those of the same type in the build.</summary>
        internal static Reach ReachOf(Piece target)
        {
            // Example: Alt+Ctrl+Shift gives TypeInBuild, Alt+Shift gives Connected, and Shift
            // alone falls through to Piece or Selection.
            bool wide = Keys.Alt;
            bool type = Keys.Ctrl;
            bool inBuild = Keys.Shift;

            if (wide)
            {
                if (type)
                    return inBuild ? Reach.TypeInBuild : Reach.Type;

                return Reach.Connected;
            }

            // a multi-selection always takes the whole selection when painted plainly, so
            // several pieces can be done by eye without sampling each one first
            return HammerBridge.IsSelected(target) ? Reach.Selection : Reach.Piece;
        }

        /// <summary>
        /// The pieces a reach takes from the aimed-at one, before paint and access are checked
        /// </summary>
        internal static List<Piece> Gather(Piece target, Reach reach, out bool limited)
        {
            limited = false;

            // The target's type is read only for the two type reaches; other reaches never compare
            // it.
            int type = reach == Reach.Type || reach == Reach.TypeInBuild
                ? HammerBridge.TypeOf(target)
                : 0;

            switch (reach)
            {
                case Reach.Connected:
                    return ConnectedPieces.Find(target, out limited, null);
                case Reach.Type:
                    // Type hands the type test to Find, while TypeInBuild below finds every
                    // connected piece first and filters the result afterwards.
                    return ConnectedPieces.Find(target, out limited,
                        piece => HammerBridge.TypeOf(piece) == type);
                case Reach.TypeInBuild:
                    return ConnectedPieces.Find(target, out limited, null).FindAll(piece => HammerBridge.TypeOf(piece) == type);
                // Selection and the default leave limited false.
                case Reach.Selection:
                    return HammerBridge.Selection();
                default:
                    return new List<Piece> { target };
            }
        }

        /// <summary>The pieces a click will paint, reported to the player.</summary>
        private static List<Piece> Reached(Player player, Piece target, Reach reach, PaintColor paint)
        {
            List<Piece> group = new();

            // pieces a ward keeps from being painted
            int warded = 0;

            List<Piece> found = Gather(target, reach, out bool limited);

            foreach (Piece piece in found)
            {
                // Unpaintable pieces are dropped without being counted.
                if (!PaintedPieces.CanPaint(piece))
                    continue;

                // already that colour: left out of the write
                if (PaintedPieces.StoredPaint(piece) == paint)
                    continue;

                // access is checked at each piece that will be written, not only at the aimed-at one
                if (!PrivateArea.CheckAccess(piece.transform.position, 0f, false))
                {
                    // Counted so the player learns how many pieces a ward held back.
                    warded++;
                    continue;
                }

                group.Add(piece);
            }

            string count = group.Count.ToString(CultureInfo.InvariantCulture);
            // Piece and Connected share the connected wording; only the type and selection reaches
            // have their own.
            string key = reach switch
            {
                Reach.Type or Reach.TypeInBuild => paint.IsNone ? "$paintbrush_msg_cleared_type" : "$paintbrush_msg_painted_type",
                Reach.Selection => paint.IsNone ? "$paintbrush_msg_cleared_selection" : "$paintbrush_msg_painted_selection",
                _ => paint.IsNone ? "$paintbrush_msg_cleared_connected" : "$paintbrush_msg_painted_connected",
            };

            player.Message(MessageHud.MessageType.TopLeft, Localization.instance.Localize(key, count));

            // limited comes from Find, and its message shows the MaxPieces cap.
            if (limited)
            {
                player.Message(MessageHud.MessageType.TopLeft,
                    Localization.instance.Localize("$paintbrush_msg_connected_limit",
                        ConnectedPieces.MaxPieces.ToString(CultureInfo.InvariantCulture)));
            }

            if (warded > 0)
            {
                player.Message(MessageHud.MessageType.TopLeft,
                    Localization.instance.Localize("$paintbrush_msg_connected_warded",
                        warded.ToString(CultureInfo.InvariantCulture)));
            }

            return group;
        }

        /// <summary>
        /// Shift+right-click with the brush: takes the paint and strength of the aimed-at piece,
        /// or the average colour of its texture when it has never had paint
        /// </summary>
        private static void CopyColour(Player player, Piece target)
        {
            PaintColor stored = PaintedPieces.StoredPaint(target);
            Color32 color;

            if (stored.IsNone)
            {
                // unpainted: sample the piece's own texture
                if (!PaintedPieces.SampleTexture(target, out Texture texture, out bool srgb))
                {
                    player.Message(MessageHud.MessageType.Center, "$paintbrush_msg_cannot_copy");
                    return;
                }

                // An unpainted piece changes only the colour; the strength stays as it was.
                color = PaintTextures.AverageColor(texture, srgb);
                BrushState.SetColor(color);

                player.Message(MessageHud.MessageType.TopLeft,
                    Localization.instance.Localize("$paintbrush_msg_copied_vanilla", BrushState.ToHex(color)));
                return;
            }

            // A painted piece gives both colour and strength, and SetColor and SetStrength each
            // save.
            color = stored.Color;
            BrushState.SetColor(color);
            // Stored strength is taken as 0-255 and turned back into a percent, so 204 gives 80.
            BrushState.SetStrength(Mathf.RoundToInt(stored.Strength / 2.55f));

            player.Message(MessageHud.MessageType.TopLeft,
                Localization.instance.Localize("$paintbrush_msg_copied", BrushState.ToHex(color),
                    BrushState.Strength.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>Where the splash should sit: the real hit point when the piece under the cursor answers.</summary>
        private static void Aim(Player player, Piece target, out Vector3 point, out Vector3 normal)
        {
            Transform camera = GameCamera.instance != null ? GameCamera.instance.transform : null;

            // A 50-unit ray along the camera's forward using the remove mask; the hit counts only
            // when it belongs to the target.
            if (camera != null && Physics.Raycast(camera.position, camera.forward, out RaycastHit hit, 50f, player.m_removeRayMask) &&
                hit.collider.GetComponentInParent<Piece>() == target)
            {
                point = hit.point;
                normal = hit.normal;
                return;
            }

            // Otherwise the splash sits at the piece's origin facing the camera, or faces up when
            // there is no camera.
            point = target.transform.position;
            normal = camera != null ? -camera.forward : Vector3.up;
        }
    }
}
