/*
 * Registers the brush item and its tools once vanilla prefabs exist: a custom piece table, an item
 * cloned from the Hammer that points at that table, and three free pieces cloned from the repair
 * piece. The pieces are kept in registration order, so the first is the paint tool, and their
 * repair flag can be switched for all of them together later.
 */
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace PaintBrush.Brush
{
    // The item equips like the Hammer and the tools are the pieces of its own piece table.
    internal static class BrushPrefabs
    {
        public const string ItemName = "PaintBrush";
        public const string TableName = "_PaintBrushPieceTable";
        public const string PaintToolName = "PaintBrush_Paint";
        public const string ClearToolName = "PaintBrush_Clear";
        public const string PickToolName = "PaintBrush_Pick";

        private const string BaseItem = "Hammer";
        private const string BaseTool = "piece_repair";

        public static Piece PaintTool
        {
            // Null before Create has run, since Tools is filled only there.
            get => Tools.Count > 0 ? Tools[0] : null;
        }

        public static void SetToolsAsRepair(bool repair)
        {
            foreach (Piece piece in Tools)
            {
                // Null entries in the list are skipped.
                if (piece != null) piece.m_repairPiece = repair;
            }
        }

        public static bool IsBrushTable(PieceTable table)
        {
            // Tables are told apart only by their name.
            return table != null && table.name == TableName;
        }

        public static void Register()
        {
            PrefabManager.OnVanillaPrefabsAvailable += Create;
        }

        private static void Create()
        {
            // Unsubscribing first makes Create run once even if the event fires again.
            PrefabManager.OnVanillaPrefabsAvailable -= Create;

            CustomPieceTable table = new CustomPieceTable(TableName, new PieceTableConfig { CanRemovePieces = false });
            table.PieceTable.m_hideAdvancedMenu = true;
            table.PieceTable.m_canRemoveFeasts = false;

            PieceManager.Instance.AddPieceTable(table);

            CustomItem brush = new CustomItem(ItemName, BaseItem, new ItemConfig
            {
                Name = "$paintbrush_item",
                Description = "$paintbrush_item_description",
                PieceTable = TableName,
            });
            // Shared item data of the clone; durability and repair are turned off so the brush
            // never wears out.
            ItemDrop.ItemData.SharedData shared = brush.ItemDrop.m_itemData.m_shared;
            shared.m_useDurability = false;
            shared.m_canBeReparied = false;
            // The model is swapped on the prefab itself, before the item is added.
            BrushModel.Apply(brush.ItemPrefab);

            Sprite itemIcon = ToolIcons.Paint();
            // If no icon is produced, the Hammer's icons stay.
            if (itemIcon != null) shared.m_icons = new[] { itemIcon };

            ItemManager.Instance.AddItem(brush);

            PaintSplash.Create();

            AddTool(PaintToolName, "$paintbrush_piece_paint", "$paintbrush_piece_paint_description", ToolIcons.Paint());
            AddTool(ClearToolName, "$paintbrush_piece_clear", "$paintbrush_piece_clear_description", ToolIcons.Clear());
            AddTool(PickToolName, "$paintbrush_piece_pick", "$paintbrush_piece_pick_description", ToolIcons.Pick());
        }

        private static void AddTool(string name, string displayName, string description, Sprite icon)
        {
            CustomPiece tool = new CustomPiece(name, BaseTool, new PieceConfig
            {
                Name = displayName,
                Description = description,
                PieceTable = TableName,
                Icon = icon,
            });
            // Free to build, and no crafting station needed.
            tool.Piece.m_resources = System.Array.Empty<Piece.Requirement>();
            tool.Piece.m_craftingStation = null;
            // Marked as repair pieces by default; SetToolsAsRepair changes the flag on all of
            // them.
            tool.Piece.m_repairPiece = true;

            PieceManager.Instance.AddPiece(tool);
            // Added after registration, so the list order follows the order of the AddTool calls.
            Tools.Add(tool.Piece);
        }

        private static readonly List<Piece> Tools = new List<Piece>();
    }
}
