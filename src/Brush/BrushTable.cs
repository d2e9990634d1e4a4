using System;
using System.Collections.Generic;
using System.Globalization;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using PaintBrush.Core;
using PaintBrush.History;
using PaintBrush.Painting;
using UnityEngine;

namespace PaintBrush.Brush
{
    // Everything that puts the brush in the game: the item, its own piece table and its three tools.
    internal static class BrushPrefabs
    {
        public const string ItemName = "PaintBrush";
        /// <summary>
        /// IsBrushTable recognises the brush by this name on the held item's build table.
        /// </summary>
        public const string TableName = "_PaintBrushPieceTable";
        /// <summary>
        /// ToolOf matches a piece's object name against these three names.
        /// </summary>
        public const string PaintToolName = "PaintBrush_Paint";
        public const string ClearToolName = "PaintBrush_Clear";
        public const string PickToolName = "PaintBrush_Pick";

        private const string BaseItem = "Hammer";        // the brush is a hammer dressed up
        private const string BaseTool = "piece_repair";  // the tools are clones of the hammer's repair piece

        /// <summary>
        /// Paint is registered first, so it is Tools[0]; this is null until Create has run.
        /// </summary>
        public static Piece PaintTool => Tools.Count > 0 ? Tools[0] : null;

        public static void Register()
        {
            PrefabManager.OnVanillaPrefabsAvailable += Create;
        }

        public static void SetToolsAsRepair(bool repair)
        {
            foreach (Piece tool in Tools)
            {
                if (tool != null)
                {
                    tool.m_repairPiece = repair;
                }
            }
        }

        public static bool IsBrushTable(PieceTable table) => table != null && table.name == TableName;

        private static void Create()
        {
            // Unsubscribed at once so the prefabs are created only a single time.
            PrefabManager.OnVanillaPrefabsAvailable -= Create;

            // A table of our own, or the tools would ride into every hammer's menu.
            CustomPieceTable table = new CustomPieceTable(TableName, new PieceTableConfig
            {
                CanRemovePieces = false
            });

            table.PieceTable.m_hideAdvancedMenu = true;
            table.PieceTable.m_canRemoveFeasts = false;

            PieceManager.Instance.AddPieceTable(table);

            CustomItem item = new CustomItem(ItemName, BaseItem, new ItemConfig
            {
                Name = "$paintbrush_item",
                Description = "$paintbrush_item_description",
                PieceTable = TableName
            });

            ItemDrop.ItemData.SharedData shared = item.ItemDrop.m_itemData.m_shared;
            shared.m_useDurability = false;
            shared.m_canBeReparied = false;

            BrushModel.Apply(item.ItemPrefab);

            // Replaced only when an icon is found; otherwise the hammer's icons stay.
            Sprite icon = ToolIcons.Paint();
            if (icon != null)
            {
                shared.m_icons = new[] { icon };
            }

            ItemManager.Instance.AddItem(item);

            // Created here because the splash is cloned from a vanilla effect, which exists only
            // once vanilla prefabs are available.
            PaintSplash.Create();

            // The order matters: PaintTool takes the first one added.
            AddTool(PaintToolName,
                "$paintbrush_piece_paint", "$paintbrush_piece_paint_description", ToolIcons.Paint());
            AddTool(ClearToolName,
                "$paintbrush_piece_clear", "$paintbrush_piece_clear_description", ToolIcons.Clear());
            AddTool(PickToolName,
                "$paintbrush_piece_pick", "$paintbrush_piece_pick_description", ToolIcons.Pick());
        }

        private static void AddTool(string name, string displayName, string description, Sprite icon)
        {
            CustomPiece tool = new CustomPiece(name, BaseTool, new PieceConfig
            {
                Name = displayName,
                Description = description,
                PieceTable = TableName,
                Icon = icon
            });

            // No cost and no station, so a tool can be used anywhere for free. As a repair piece
            // it is used on a target rather than placed.
            tool.Piece.m_resources = Array.Empty<Piece.Requirement>();
            tool.Piece.m_craftingStation = null;
            tool.Piece.m_repairPiece = true;

            PieceManager.Instance.AddPiece(tool);
            Tools.Add(tool.Piece);
        }

        private static readonly List<Piece> Tools = new List<Piece>();
    }

    // What each brush tool does when used. Only while building is the selection looked at.
    internal static class BrushTools
    {
        /// <summary>
        /// Judged by the held item's build table, so any item carrying the brush table counts.
        /// </summary>
        public static bool IsEquipped(Player player)
        {
            return player != null && BrushPrefabs.IsBrushTable(player.GetRightItem()?.m_shared?.m_buildPieces);
        }

        public static BrushTool Selected(Player player)
        {
            // Outside place mode no tool counts as selected.
            if (!IsEquipped(player) || !player.InPlaceMode())
            {
                return BrushTool.None;
            }

            return ToolOf(player.m_buildPieces?.GetSelectedPiece());
        }

        public static BrushTool ToolOf(Piece piece)
        {
            if (piece == null)
            {
                return BrushTool.None;
            }

            return piece.gameObject.name switch
            {
                BrushPrefabs.PaintToolName => BrushTool.Paint,
                BrushPrefabs.ClearToolName => BrushTool.Clear,
                BrushPrefabs.PickToolName => BrushTool.Pick,
                _ => BrushTool.None
            };
        }

        // Decides what a use aimed at the brush means, or hands it back to the vanilla repair for
        // any other piece.
        public static bool TryUse(Player player, ItemDrop.ItemData toolItem, Piece toolPiece)
        {
            // True means the use is handled here; false lets the vanilla repair run. Only the
            // local player's uses are taken.
            BrushTool tool = ToolOf(toolPiece);

            if (tool == BrushTool.None || player != Player.m_localPlayer)
            {
                return false;
            }

            Piece piece = player.GetHoveringPiece();

            // The cursor over nothing at all is treated as a use too, so a vanilla repair never
            // gets offered it.
            if (piece == null)
            {
                return true;
            }

            // The pipette comes before the CanPaint check, so reading a colour doesn't need a
            // piece that can take paint.
            if (tool == BrushTool.Pick)
            {
                Pick(player, piece);
                return true;
            }

            if (!PaintedPieces.CanPaint(piece))
            {
                player.Message(MessageHud.MessageType.Center, "$paintbrush_msg_cannot_paint");
                return true;
            }

            // Wards are checked before anything is written, flashing the one that refuses.
            if (!PrivateArea.CheckAccess(piece.transform.position, 0, true, false))
            {
                return true;
            }

            PaintColor paint = tool == BrushTool.Paint ? BrushState.Paint : PaintColor.None;
            PaintColor was = PaintedPieces.StoredPaint(piece);

            // Repainting what is already that colour is left alone unless Alt asks for the whole
            // structure, where it still has to go over the rest.
            if (!Keys.Alt && was == paint)
            {
                return true;
            }

            List<Piece> pieces = Keys.Alt
                ? Connected(player, piece, paint)
                : new List<Piece> { piece };

            // When every piece of the area is already that colour, unpaintable or warded, there is
            // no history, recent colour or splash. Connected has already reported the count.
            if (pieces.Count == 0)
            {
                return true;
            }

            // One change per use, each one remembered as it was before anything was written - the
            // ZDO is what undo finds each piece again by.
            List<PaintHistory.Change> changes = new List<PaintHistory.Change>();

            foreach (Piece target in pieces)
            {
                // Read per piece, since an area can mix colours; this is what undo restores.
                PaintColor previous = PaintedPieces.StoredPaint(target);

                changes.Add(new PaintHistory.Change(target.m_nview.GetZDO().m_uid, previous, paint));

                PaintStore.Write(target.m_nview, paint);
                PaintedPieces.OnPaintWritten(target, paint);
            }

            PaintHistory.Record(changes);

            // Clearing adds nothing to the recent colours.
            if (!paint.IsNone)
            {
                BrushState.AddRecent();
            }

            player.FaceLookDirection();
            player.m_zanim.SetTrigger(toolItem.m_shared.m_attack.m_attackAnimation);

            Aim(player, piece, out Vector3 point, out Vector3 normal);
            // A clear bursts in the colour it took off the aimed piece. If that piece had none,
            // only the sound plays.
            PaintSplash.Play(point, normal, paint.IsNone ? was : paint);

            return true;
        }

        // Where the crosshair lands on the piece, for a splash to land on; otherwise the piece's
        // position, facing back towards the camera.
        private static void Aim(Player player, Piece target, out Vector3 point, out Vector3 normal)
        {
            Transform look = GameCamera.instance != null ? GameCamera.instance.transform : null;

            if (look != null
                && Physics.Raycast(look.position, look.forward, out RaycastHit hit, 50f, player.m_removeRayMask)
                && hit.collider.GetComponentInParent<Piece>() == target)
            {
                point = hit.point;
                normal = hit.normal;
                return;
            }

            point = target.transform.position;
            normal = look != null ? -look.forward : Vector3.up;
        }

        // The connected area, with pieces under someone else's ward skipped and counted.
        private static List<Piece> Connected(Player player, Piece target, PaintColor paint)
        {
            List<Piece> painted = new List<Piece>();
            int warded = 0;

            List<Piece> selection = ConnectedPieces.Find(target, out bool capped);

            for (int i = 0; i < selection.Count; i++)
            {
                Piece piece = selection[i];

                // Pieces already in that colour, or unable to take paint, are skipped without
                // being counted.
                if (!PaintedPieces.CanPaint(piece) || PaintedPieces.StoredPaint(piece) == paint)
                {
                    continue;
                }

                // Without flashing the ward, since one use may cross many pieces.
                if (!PrivateArea.CheckAccess(piece.transform.position, 0f, false, false))
                {
                    warded++;
                    continue;
                }

                painted.Add(piece);
            }

            // The reported count is of pieces that will be written, not of the whole area found.
            string count = painted.Count.ToString(CultureInfo.InvariantCulture);
            string key = paint.IsNone ? "$paintbrush_msg_cleared_connected" : "$paintbrush_msg_painted_connected";

            player.Message(MessageHud.MessageType.TopLeft, Localization.instance.Localize(key, count));

            if (capped)
            {
                player.Message(MessageHud.MessageType.TopLeft, Localization.instance.Localize(
                    "$paintbrush_msg_connected_limit",
                    ConnectedPieces.MaxPieces.ToString(CultureInfo.InvariantCulture)));
            }

            if (warded > 0)
            {
                player.Message(MessageHud.MessageType.TopLeft, Localization.instance.Localize(
                    "$paintbrush_msg_connected_warded",
                    warded.ToString(CultureInfo.InvariantCulture)));
            }

            return painted;
        }

        // Takes the colour on the piece as the colour to use next. A piece with nothing of ours on
        // it - or Shift held - has the colour read from its vanilla texture instead.
        private static void Pick(Player player, Piece target)
        {
            PaintColor storedPaint = PaintedPieces.StoredPaint(target);

            // Shift forces a texture sample even over our own paint.
            if (storedPaint.IsNone || Keys.Shift)
            {
                if (!PaintedPieces.SampleTexture(target, out Texture picked, out bool usesDetail))
                {
                    player.Message(MessageHud.MessageType.Center, "$paintbrush_msg_cannot_pick");
                    return;
                }

                Color32 colour = PaintTextures.AverageColor(picked, usesDetail);

                // SetColor also drops any shade row, so the picked colour becomes the new base.
                BrushState.SetColor(colour);
                player.Message(MessageHud.MessageType.TopLeft,
                    Localization.instance.Localize("$paintbrush_msg_picked_vanilla", BrushState.ToHex(colour)));
            }
            else
            {
                Color32 colour = storedPaint.Color;

                BrushState.SetColor(colour);
                // Back to a percent: a stored 204 gives 204 / 2.55 = 80.
                BrushState.SetStrength(Mathf.RoundToInt(storedPaint.Strength / 2.55f));

                player.Message(MessageHud.MessageType.TopLeft,
                    Localization.instance.Localize("$paintbrush_msg_picked",
                        BrushState.ToHex(colour),
                        BrushState.Strength.ToString(CultureInfo.InvariantCulture)));
            }

            // Back to the paint tool once a colour is taken.
            Piece tool = BrushPrefabs.PaintTool;

            if (tool != null)
            {
                player.SetSelectedPiece(tool);
            }
        }
    }
}
