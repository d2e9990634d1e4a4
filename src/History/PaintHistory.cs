/*
 * Keeps a bounded undo list and a redo stack of per-piece paint changes, and plays them back when
 * the bound keys are pressed. Record stores a finished action, clears the redo stack and trims the
 * oldest actions beyond the configured size. UpdateKeys runs Step, which looks up each recorded
 * piece in the scene, checks build access for all of them, writes the restored colours through
 * PaintStore and PaintedPieces, plays splashes with Replay, and only then moves the entry between
 * the two collections. Reset empties both.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BepInEx.Configuration;
using PaintBrush.Brush;
using PaintBrush.Core;
using PaintBrush.Painting;
using UnityEngine;

namespace PaintBrush.History;

/// <summary>
///     Ctrl + Z and Ctrl + Y take the last painting (or clearing) back out, and put it back in again.
///     Build permission is checked for every piece first.
///     Each undo and redo plays a splash on the nearest restored pieces.
/// </summary>
internal static class PaintHistory
{
    private const int MaxSplashes = 12;

    /// <summary>
    ///     One piece's paint before and after a painting action.
    /// </summary>
    internal readonly struct Change
    {
        public readonly ZDOID Piece;
        public readonly PaintColor Before, After;

        public Change(ZDOID piece, PaintColor before, PaintColor after)
        {
            Piece = piece;
            Before = before;
            After = after;
        }
    }

    /// <summary>
    /// A linked list rather than a stack, so the oldest action can be dropped from the front while
    /// undo takes the newest from the end.
    /// </summary>
    private static readonly LinkedList<List<Change>> Undos = new();
    private static readonly Stack<List<Change>> Redos = new();

    /// <summary>
    /// Stays null until BindConfig runs, and Record reads it, so BindConfig has to come first.
    /// </summary>
    private static ConfigEntry<int> _size = null!;

    internal static KeyBinding UndoKey { get; private set; } = null!;
    internal static KeyBinding RedoKey { get; private set; } = null!;
    internal static bool CanUndo => Undos.Count > 0;
    internal static bool CanRedo => Redos.Count > 0;

    public static void BindConfig(ConfigFile config)
    {
        UndoKey = KeyBinding.Bind(config, "Keybinds", "Undo", KeyCode.Z, KeyModifier.Ctrl,
            "Undoes the last painting or clearing done with the brush.");
        RedoKey = KeyBinding.Bind(config, "Keybinds", "Redo", KeyCode.Y, KeyModifier.Ctrl,
            "Redoes the last painting or clearing you undid.");

        _size = config.Bind("Undo", "History Size", 50,
            new ConfigDescription("How many paint actions can be undone.", new AcceptableValueRange<int>(1, 500)));
    }

    public static void Reset()
    {
        Undos.Clear();
        Redos.Clear();
    }

    public static void Record(List<Change> changes)
    {
        // Empty actions are never stored, so every entry holds at least one change.
        if (changes.Count == 0) return;

        Undos.AddLast(changes);
        // A new action ends the redo branch. With a size of 50, recording the 51st action drops
        // the oldest one.
        Redos.Clear();
        while (Undos.Count > _size.Value) Undos.RemoveFirst();
    }

    /// <summary>
    ///     Undoes or redoes on the bound keys, unless the keys are blocked or the build menu is open.
    /// </summary>
    public static void UpdateKeys(Player player)
    {
        if (Keys.Blocked() || Hud.IsPieceSelectionVisible()) return;

        // If both keys go down in the same frame, only the undo runs.
        if (UndoKey.IsDown()) Step(player, true);
        else if (RedoKey.IsDown()) Step(player, false);
    }

    /// <summary>
    ///     Plays the attack animation and a splash on each of the nearest restored pieces.
    /// </summary>
    private static void Replay(Player player, List<(Piece piece, PaintColor from, PaintColor to)> targets)
    {
        ItemDrop.ItemData? club = player.GetRightItem();
        if (club != null) player.m_zanim.SetTrigger(club.m_shared.m_attack.m_attackAnimation);

        Vector3 eye = player.m_eye != null ? player.m_eye.position : player.transform.position;
        // Nearest pieces come first, compared by squared distance, so the splash limit keeps the
        // closest ones.
        targets.Sort((a, b) =>
            (a.piece.transform.position - eye).sqrMagnitude.CompareTo(
                (b.piece.transform.position - eye).sqrMagnitude));

        int shown = Mathf.Min(MaxSplashes, targets.Count);
        for (int i = 0; i < shown; i++)
        {
            (Piece piece, PaintColor written, PaintColor replaced) = targets[i];
            Collider? collider = piece.GetComponentInChildren<Collider>();
            Vector3 point = collider != null ? collider.ClosestPointOnBounds(eye) : piece.transform.position;
            Vector3 outward = eye - point;
            // If the eye is on or inside the piece's bounds (squared distance under 0.0001), the
            // splash faces straight up instead.
            Vector3 normal = outward.sqrMagnitude > 1e-4f ? outward.normalized : Vector3.up;

            // The first colour is the one just written. When that is none, as when a piece goes
            // back to unpainted, the splash shows the colour that was removed.
            PaintSplash.Play(point, normal, written.IsNone ? replaced : written, i == 0);
        }
    }

    private static void Step(Player player, bool undo)
    {
        if (undo ? Undos.Count == 0 : Redos.Count == 0)
        {
            player.Message(MessageHud.MessageType.TopLeft,
                undo ? "$paintbrush_msg_undo_nothing" : "$paintbrush_msg_redo_nothing");
            return;
        }

        // The entry is only peeked here and moved after the writes, so a step that stops early
        // leaves both histories as they were.
        List<Change> entry = undo ? Undos.Last!.Value : Redos.Peek();
        var pending = new List<(Piece piece, PaintColor from, PaintColor to)>();

        foreach (Change change in entry)
        {
            GameObject? found = ZNetScene.instance != null ? ZNetScene.instance.FindInstance(change.Piece) : null;
            Piece? piece = found != null ? found.GetComponent<Piece>() : null;
            // Pieces that are not loaded or no longer exist are skipped, and only the found ones
            // are restored.
            if (piece == null || piece.m_nview == null || !piece.m_nview.IsValid()) continue;

            // One piece without build access stops the whole step.
            if (!PrivateArea.CheckAccess(piece.transform.position)) return;

            // Undo writes Before and redo writes After. The first tuple colour is always the one
            // to write.
            pending.Add(undo
                ? (piece, change.Before, change.After)
                : (piece, change.After, change.Before));
        }

        // Nothing was found to restore, so the entry stays where it is.
        if (pending.Count == 0)
        {
            player.Message(MessageHud.MessageType.Center, "$paintbrush_msg_undo_too_far");
            return;
        }

        foreach ((Piece piece, PaintColor from, PaintColor to) in pending)
        {
            // Writing starts only after every found piece has passed the access check, so a step
            // never paints some pieces and then stops.
            PaintStore.Write(piece.m_nview, from);
            PaintedPieces.OnPaintWritten(piece, from);
        }

        Replay(player, pending);

        if (undo)
        {
            Undos.RemoveLast();
            Redos.Push(entry);
        }
        else
        {
            Redos.Pop();
            Undos.AddLast(entry);
        }

        // The count is the number of pieces actually restored, which can be smaller than the entry
        // when pieces were skipped.
        player.Message(MessageHud.MessageType.TopLeft,
            Localization.instance.Localize(undo ? "$paintbrush_msg_undone" : "$paintbrush_msg_redone",
                pending.Count.ToString(CultureInfo.InvariantCulture)));
    }
}
