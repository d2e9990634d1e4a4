/*
 * Creates the brush item, its own piece table and its paint tool once the game's prefabs exist,
 * and lets other code recognise that table and switch the tool's repair flag. Register only
 * subscribes Create. Create builds the table first, because the item and the tool name it through
 * TableName, then the item, the splash and the tool. Each tool piece is kept in Tools, which
 * SetToolsAsRepair walks later.
 */
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace PaintBrush.Brush
{
    internal static class BrushPrefabs
    {
        public const string ItemName = "PaintBrush";
        public const string TableName = "_PaintBrushPieceTable";
        public const string PaintToolName = "PaintBrush_Paint";

        private const string BaseItem = "Hammer";
        private const string BaseTool = "piece_repair";

        /// <summary>
        /// Filled by AddTool. Unity's null check in SetToolsAsRepair skips entries whose objects
        /// have been destroyed.
        /// </summary>
        private static readonly List<Piece> Tools = new();

        public static void Register()
        {
            PrefabManager.OnVanillaPrefabsAvailable += Create;
        }

        public static void SetToolsAsRepair(bool repair)
        {
            foreach (Piece piece in Tools)
            {
                if (piece != null)
                    piece.m_repairPiece = repair;
            }
        }

        public static bool IsBrushTable(PieceTable table)
        {
            // Matched by name alone, and a null table is never the brush's.
            return table != null && table.name == TableName;
        }

        private static void Create()
        {
            // Unsubscribing first means the table, item and tool are built once even if the event
            // is raised again.
            PrefabManager.OnVanillaPrefabsAvailable -= Create;

            CustomPieceTable table = new(TableName, new PieceTableConfig
            {
                CanRemovePieces = false,
            });
            table.PieceTable.m_hideAdvancedMenu = true;
            table.PieceTable.m_canRemoveFeasts = false;
            PieceManager.Instance.AddPieceTable(table);

            CustomItem item = new(ItemName, BaseItem, new ItemConfig
            {
                Name = "$paintbrush_item",
                Description = "$paintbrush_item_description",
                PieceTable = TableName,
            });

            ItemDrop.ItemData.SharedData shared = item.ItemDrop.m_itemData.m_shared;
            shared.m_useDurability = false;
            shared.m_canBeReparied = false;
            BrushModel.Apply(item.ItemPrefab);

            Sprite toolbarIcon = ToolIcons.Paint();
            // Without a loaded icon, the item keeps the icons it was cloned with.
            if (toolbarIcon != null)
                shared.m_icons = new[] { toolbarIcon };

            ItemManager.Instance.AddItem(item);

            PaintSplash.Create();

            AddTool(PaintToolName, "$paintbrush_piece_paint", "$paintbrush_piece_paint_description",
                ToolIcons.Paint());
        }

        private static void AddTool(string name, string displayName, string description, Sprite icon)
        {
            CustomPiece piece = new(name, BaseTool, new PieceConfig
            {
                Name = displayName,
                Description = description,
                PieceTable = TableName,
                Icon = icon,
            });

            // No requirements and no crafting station, so selecting the tool asks for neither
            // materials nor a nearby station.
            piece.Piece.m_resources = System.Array.Empty<Piece.Requirement>();
            piece.Piece.m_craftingStation = null;

            // the tools count as repair pieces; SetToolsAsRepair switches this later
            piece.Piece.m_repairPiece = true;

            PieceManager.Instance.AddPiece(piece);
            Tools.Add(piece.Piece);
        }
    }
}
