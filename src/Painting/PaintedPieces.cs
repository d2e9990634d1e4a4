using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace PaintBrush.Painting;

/// <summary>
/// Gives a piece the colour it was painted with: the renderers it uses are switched to copies of their
/// materials that carry a texture painted in that colour.
///
/// The result is read off the piece every frame - it has to follow edits that happen anywhere in the
/// game, destruction and undo included. Doing that per frame for everything would be wasteful, so
/// <see cref="Update"/> checks a bounded slice of the pieces each frame, and the rare edit paths call
/// straight in.
/// </summary>
internal static class PaintedPieces
{
    /// <summary>How many pieces Update reads each frame, however many there are.</summary>
    private const int ChecksPerFrame = 300;

    /// <summary>How far <see cref="Update"/> has got through <see cref="Piece.s_allPieces"/>.</summary>
    private static int _cursor;

    /// <summary>What a piece ought to show, on its own - the loop checks this, and applies it when it differs from what's showing.</summary>
    public static PaintColor StoredPaint(Piece piece) =>
        piece != null ? PaintStore.Read(piece.m_nview) : PaintColor.None;

    /// <summary>Whether a piece can be painted at all.</summary>
    public static bool CanPaint(Piece piece) =>
        piece != null && piece.IsPlacedByPlayer() && piece.m_nview != null && piece.m_nview.IsValid() &&
        SampleTexture(piece, out Texture _, out bool _);

    /// <summary>The texture a piece is sampled from, and whether it cuts a shape out.</summary>
    /// <remarks>
    /// Read from the original materials rather than the painted copies a piece may already wear - sampling
    /// those would average its own tint back in and compound it with every stroke.
    /// </remarks>
    public static bool SampleTexture(Piece piece, out Texture texture, out bool cutout)
    {
        // Both outs are assigned before any return, so callers never read stale values.
        texture = null;
        cutout = false;
        if (piece == null)
            return false;

        // RendererBuffer is shared, so nothing that gathers again may run inside this loop.
        GatherRenderers(piece);
        foreach (Renderer renderer in RendererBuffer)
        {
            Material[] materials = renderer.sharedMaterials;
            for (int index = 0; index < materials.Length; index++)
            {
                Material material = PaintMaterials.Original(materials[index]);
                MaterialInfo info = Info(material);
                if (!info.Paintable)
                    continue;
                texture = info.Texture;
                cutout = info.Cutout;
                return true;
            }
        }
        return false;
    }

    /// <summary>The state of each piece that is painted or previewed.</summary>
    private static readonly Dictionary<Piece, State> States = new Dictionary<Piece, State>();

    /// <summary>
    /// A piece has a state only while something is stored, previewed or applied; Forget drops it
    /// once none of these holds.
    /// </summary>
    private sealed class State
    {
        public Piece Piece;

        /// <summary>What is stored, regardless of any hover over it.</summary>
        public PaintColor Stored;

        /// <summary>What the hover is showing instead of it, if anything is being hovered.</summary>
        public PaintColor? Preview;

        /// <summary>What is actually being shown: <see cref="Preview"/> while there is one, otherwise <see cref="Stored"/>.</summary>
        public PaintColor Shown;

        /// <summary>Whether what is shown is <see cref="Preview"/>, so that a preview ending on the stored colour is still put back.</summary>
        public bool ShownIsPreview;

        /// <summary>What this piece has been shown painted as, per renderer and slot.</summary>
        public readonly List<Slot> Slots = new List<Slot>();

        /// <summary>Whether the game's painted-piece effects have been set on this one, so that it isn't written on every colour change.</summary>
        public bool Flagged;
    }

    /// <summary>
    /// One renderer slot of a piece that has been shown painted, and the original it goes back to.
    /// </summary>
    private sealed class Slot
    {
        public Renderer Renderer;
        public int Index;
        public Material Original;
        public Material Painted;

        /// <summary>Whether the painted material was acquired, and so has to be released - previews aren't counted.</summary>
        public bool Counted;
    }

    private static readonly int MainTex = Shader.PropertyToID("_MainTex");

    /// <summary>
    /// Set on a piece through the game's MaterialMan while it shows paint.
    /// </summary>
    private static readonly int PaintedFlag = Shader.PropertyToID("_PaintBrushPainted");

    /// <summary>
    /// Shaders whose materials are never painted.
    /// </summary>
    private static readonly string[] SkippedShaders =
    {
        "Snow", "Particle", "Unlit", "Distortion", "Water", "Decal", "TextMeshPro", "Flow", "Lighting",
        "Invis", "Sprites", "Blob", "Tar", "UI", "Cloud", "Heightmap", "Grass", "Skybox"
    };

    /// <summary>
    /// The default value means "not paintable", and every rejected material gets it.
    /// </summary>
    private readonly struct MaterialInfo
    {
        public readonly bool Paintable;
        public readonly Texture Texture;
        public readonly bool Cutout;

        public MaterialInfo(bool paintable, Texture texture, bool cutout)
        {
            Paintable = paintable;
            Texture = texture;
            Cutout = cutout;
        }
    }

    /// <summary>
    /// Keyed by instance ID, and entries are never removed here.
    /// </summary>
    private static readonly Dictionary<int, MaterialInfo> Materials = new Dictionary<int, MaterialInfo>();

    public static void OnPieceAwake(Piece piece)
    {
        // Only painted pieces get a state here; unpainted ones cost nothing until Update or a
        // hover reaches them.
        PaintColor paint = StoredPaint(piece);
        if (!paint.IsNone)
        {
            State state = GetState(piece);
            state.Stored = paint;
            Refresh(state);
        }
    }

    public static void OnPieceDestroy(Piece piece)
    {
        if (!States.TryGetValue(piece, out State state))
            return;

        // Must run before the state is dropped: ClearSlots releases the counted copies, and
        // without it their users never reach zero.
        ClearSlots(state);
        States.Remove(piece);
    }

    public static void OnPaintWritten(Piece piece, PaintColor paint)
    {
        State state = GetState(piece);
        state.Stored = paint;
        Refresh(state);
    }

    public static void SetPreview(Piece piece, PaintColor? preview)
    {
        if (piece == null)
            return;

        if (!States.TryGetValue(piece, out State state))
        {
            // Nothing about it is stored, and there's nothing being hovered - leave it alone.
            if (preview == null)
                return;
            // The stored paint is read before the preview is set, so that when the hover ends
            // Refresh falls back to it rather than to nothing.
            state = GetState(piece);
            state.Stored = StoredPaint(piece);
        }

        state.Preview = preview;
        Refresh(state);
    }

    /// <summary>
    /// Each frame, reads the stored paint off up to <see cref="ChecksPerFrame"/> pieces and repaints
    /// any that show something else - paint written by another client, for one - or whose painted
    /// materials have been swapped off them.
    /// </summary>
    public static void Update()
    {
        // Runs every frame, even with no pieces, so unused copies still expire.
        PaintMaterials.FreeUnused();
        GhostPaint.Sweep();

        List<Piece> all = Piece.s_allPieces;
        if (all == null || all.Count == 0)
            return;

        // Capped at the piece count, so no piece is read twice in a frame. With 1000 pieces, a
        // full pass takes 4 frames.
        int limit = Mathf.Min(ChecksPerFrame, all.Count);
        for (int i = 0; i < limit; i++)
        {
            // Checked inside the loop, because the list can shrink between frames and the cursor
            // can pass its end mid-slice.
            if (_cursor >= all.Count)
                _cursor = 0;

            Piece piece = all[_cursor++];
            if (piece == null)
                continue;

            PaintColor paint = StoredPaint(piece);
            States.TryGetValue(piece, out State state);
            // With a state, the stored colour is compared. Without one, the piece is only out of
            // line if it has paint.
            if (state != null ? state.Stored != paint : !paint.IsNone)
            {
                if (state == null)
                    state = GetState(piece);

                state.Stored = paint;
                Refresh(state);
            }
            else if (state != null && !SlotsIntact(state))
                Repaint(state);
        }
    }

    /// <summary>Whether the renderers still hold the painted materials that were put on them.</summary>
    private static bool SlotsIntact(State state)
    {
        foreach (Slot slot in state.Slots)
        {
            // A destroyed renderer is skipped, not counted as swapped off.
            if (slot.Renderer == null)
                continue;

            Material[] materials = slot.Renderer.sharedMaterials;
            if (slot.Index >= materials.Length || materials[slot.Index] != slot.Painted)
                return false;
        }
        return true;
    }

    private static State GetState(Piece piece)
    {
        if (!States.TryGetValue(piece, out State state))
        {
            state = new State { Piece = piece };
            States[piece] = state;
        }
        return state;
    }

    /// <summary>Makes a piece show exactly what it should: its hover preview if it has one, otherwise its stored paint. Does nothing if it is already as it should be.</summary>
    private static void Refresh(State state)
    {
        PaintColor shown = state.Preview ?? state.Stored;
        bool isPreview = state.Preview != null;

        // Repainting is skipped only when the colour and whether it is a preview both match, and a
        // colour already has slots. A preview of the stored colour uses an uncounted material, so
        // it still has to be swapped for a counted one.
        if (shown == state.Shown && isPreview == state.ShownIsPreview && (shown.IsNone || state.Slots.Count > 0))
        {
            // Called even when nothing changes, so a state that holds nothing is still dropped.
            Forget(state);
            return;
        }

        Repaint(state);
    }

    /// <summary>Brings a piece into line with what it should be showing.</summary>
    private static void Repaint(State state)
    {
        PaintColor shown = state.Preview ?? state.Stored;
        bool isPreview = state.Preview != null;

        // Must come before Shown is updated: Release is keyed by state.Shown, the colour the
        // counted copies were acquired under.
        ClearSlots(state);
        state.Shown = shown;
        state.ShownIsPreview = isPreview;

        if (!shown.IsNone)
            PaintSlots(state, shown, isPreview);

        // The flag follows whether any slot is painted, not which colour it is.
        SetFlag(state, state.Slots.Count > 0);
        Forget(state);
    }

    /// <summary>Sets or clears the game's flag, once per change - need not fire on each colour change.</summary>
    private static void SetFlag(State state, bool painted)
    {
        // Flagged is only set after a write, so with no MaterialMan the flag is tried again on the
        // next repaint.
        if (state.Flagged == painted || MaterialMan.instance == null || state.Piece == null)
            return;

        state.Flagged = painted;

        if (painted)
            MaterialMan.instance.SetValue(state.Piece.gameObject, PaintedFlag, 1f);
        else
            MaterialMan.instance.ResetValue(state.Piece.gameObject, PaintedFlag);
    }

    private static void Forget(State state)
    {
        if (state.Stored.IsNone && state.Preview == null && state.Slots.Count == 0)
            States.Remove(state.Piece);
    }

    private static void PaintSlots(State state, PaintColor paint, bool preview)
    {
        GatherRenderers(state.Piece);
        foreach (Renderer renderer in RendererBuffer)
        {
            Material[] materials = renderer.sharedMaterials;
            bool changed = false;

            for (int index = 0; index < materials.Length; index++)
            {
                Material original = PaintMaterials.Original(materials[index]);
                MaterialInfo info = Info(original);
                if (!info.Paintable)
                    continue;

                Material painted = preview
                    ? PaintMaterials.Preview(original, info.Texture, info.Cutout, paint)
                    : PaintMaterials.Acquire(original, info.Texture, info.Cutout, paint);

                // Preview materials are not reference-counted, so their slots must never be
                // released.
                state.Slots.Add(new Slot { Renderer = renderer, Index = index, Original = original, Painted = painted, Counted = !preview });

                // sharedMaterials hands back a copy of the array, so changes only take effect once
                // it is assigned back.
                materials[index] = painted;
                changed = true;
            }

            if (changed)
                renderer.sharedMaterials = materials;
        }
    }

    private static void ClearSlots(State state)
    {
        foreach (Slot slot in state.Slots)
        {
            if (slot.Renderer != null)
            {
                Material[] materials = slot.Renderer.sharedMaterials;
                // The original is only put back over a copy made here. A material the game has
                // since put in that slot is left alone.
                if (slot.Index < materials.Length && PaintMaterials.IsCopy(materials[slot.Index]))
                {
                    materials[slot.Index] = slot.Original;
                    slot.Renderer.sharedMaterials = materials;
                }
            }

            // Released even when the renderer is gone, so each Acquire still gets its Release.
            if (slot.Counted)
                PaintMaterials.Release(slot.Original, state.Shown);
        }
        state.Slots.Clear();
    }

    /// <summary>
    /// Paints every paintable renderer under an object once, and returns what was done so that <see cref="UnpaintObject"/> can undo it.
    /// </summary>
    internal static List<(Renderer renderer, int index, Material original, Material painted)> PaintObject(GameObject root, PaintColor paint)
    {
        // Every entry holds one Acquire. The caller must pass the list, with the same colour, to
        // UnpaintObject.
        List<(Renderer, int, Material, Material)> done = new List<(Renderer, int, Material, Material)>();

        GatherRenderers(root.transform);
        foreach (Renderer renderer in RendererBuffer)
        {
            Material[] materials = renderer.sharedMaterials;
            bool changed = false;
            for (int index = 0; index < materials.Length; index++)
            {
                Material original = PaintMaterials.Original(materials[index]);
                MaterialInfo info = Info(original);
                if (!info.Paintable)
                    continue;

                Material painted = PaintMaterials.Acquire(original, info.Texture, info.Cutout, paint);
                done.Add((renderer, index, original, painted));
                materials[index] = painted;
                changed = true;
            }
            if (changed)
                renderer.sharedMaterials = materials;
        }
        return done;
    }

    internal static void UnpaintObject(List<(Renderer renderer, int index, Material original, Material painted)> painted, PaintColor paint)
    {
        foreach ((Renderer renderer, int index, Material original, Material copy) in painted)
        {
            if (renderer != null)
            {
                Material[] materials = renderer.sharedMaterials;
                if (index < materials.Length && PaintMaterials.IsCopy(materials[index]))
                {
                    materials[index] = original;
                    renderer.sharedMaterials = materials;
                }
            }
            // Released for every entry, whether or not the slot was put back, to match the Acquire
            // in PaintObject.
            PaintMaterials.Release(original, paint);
        }
    }

    /// <summary>Reused by <see cref="GatherRenderers"/>, which keeps only mesh and skinned mesh renderers in it.</summary>
    private static readonly List<Renderer> RendererBuffer = new List<Renderer>();

    private static void GatherRenderers(Component root)
    {
        RendererBuffer.Clear();
        // Inactive children are included, so their renderers are painted too.
        root.GetComponentsInChildren(true, RendererBuffer);

        // Walks backwards, so RemoveAt never skips an element.
        for (int i = RendererBuffer.Count - 1; i >= 0; i--)
        {
            Renderer renderer = RendererBuffer[i];
            if (!(renderer is MeshRenderer) && !(renderer is SkinnedMeshRenderer))
                RendererBuffer.RemoveAt(i);
        }
    }

    /// <summary>What this material is, and it doesn't change, so it's only asked once.</summary>
    private static MaterialInfo Info(Material material)
    {
        // Null materials are never cached.
        if (material == null)
            return new MaterialInfo();

        int id = material.GetInstanceID();
        if (!Materials.TryGetValue(id, out MaterialInfo info))
            Materials[id] = info = Examine(material);

        return info;
    }

    private static MaterialInfo Examine(Material material)
    {
        // A material without a shader gets an empty name, which matches no skipped shader and goes
        // on to the property checks.
        string name = material.shader != null ? material.shader.name : "";
        foreach (string skipped in SkippedShaders)
        {
            if (name.IndexOf(skipped, System.StringComparison.OrdinalIgnoreCase) >= 0)
                return new MaterialInfo();
        }

        if (!material.HasProperty(MainTex))
            return new MaterialInfo();

        int queue = material.renderQueue;
        if (queue >= 2950)
            return new MaterialInfo();

        Texture texture = material.GetTexture(MainTex);
        if (texture == null)
            return new MaterialInfo();

        // Queue 2450 is Unity's AlphaTest queue, and _Mode 1 is the Standard shader's Cutout mode.
        bool cutout = material.IsKeywordEnabled("_ALPHATEST_ON") ||
                      queue >= 2450 ||
                      (material.HasProperty("_Mode") && Mathf.Approximately(material.GetFloat("_Mode"), 1f));

        return new MaterialInfo(true, texture, cutout);
    }
}
