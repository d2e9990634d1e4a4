/*
 * Starts the paint brush and runs it each frame: Awake loads the translations, binds four parts'
 * settings to the plug-in's config, registers the brush prefabs and applies the Harmony patches,
 * and Update steps the brush's parts in a fixed order while SafePatcher reports the mod enabled.
 */
using BepInEx;
using HarmonyLib;
using PaintBrush.Brush;
using PaintBrush.Core;
using PaintBrush.History;
using PaintBrush.Painting;
using PaintBrush.UI;

namespace PaintBrush
{
    // The start: the loader creates this, and Awake joins the parts; Update drives them each frame.
    [BepInPlugin(Guid, "Paint Brush", "1.0.0")]
    public sealed class PaintBrushPlugin : BaseUnityPlugin
    {
        public const string Guid = "modmaker.paintbrush";

        private Player _player;

        private void Awake()
        {
            Translations.Load();
            PhantomBrush.BindConfig(Config);
            PaintHistory.BindConfig(Config);
            ConnectedPieces.BindConfig(Config);
            PaintTextures.BindConfig(Config);
            BrushPrefabs.Register();
            SafePatcher.PatchAll(new Harmony(Guid), Config, Logger);
        }

        private void Update()
        {
            if (!SafePatcher.ModEnabled)
                return;

            Player player = Player.m_localPlayer;
            // Undo entries name pieces of the world they were made in.
            if (player != _player)
                PaintHistory.Reset();
            // Stored after the comparison, so the history is reset once per change of local
            // player, including when there stops being one.
            _player = player;

            BrushState.Sync(player);
            PhantomBrush.Update(player);
            BrushModel.Update(player);
            PaintPreview.Update(player);
            // Removing and the undo and redo keys run only with a player; the other updates here
            // are given null too.
            if (player != null)
            {
                BrushTools.UpdateRemove(player);
                PaintHistory.UpdateKeys(player);
            }
            PaintedPieces.Update();
            AutoPaint.UpdateGhost(player);
            PaintPanel.Update(player);
        }
    }
}
