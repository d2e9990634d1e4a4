namespace PaintBrush.Brush
{
    /// <summary>Which pieces a click takes besides the aimed-at one, as BrushTools.ReachOf reads it from the held keys.</summary>
    internal enum Reach
    {
        /// <summary>No reach worked out: only the aimed-at piece.</summary>
        None,
        /// <summary>The aimed-at piece alone.</summary>
        Piece,
        /// <summary>Every piece connected to the aimed-at one (Alt).</summary>
        Connected,
        /// <summary>Connected pieces of the aimed-at piece's type (Alt+Ctrl).</summary>
        Type,
        /// <summary>Pieces of the aimed-at piece's type in its whole build (Alt+Ctrl+Shift).</summary>
        TypeInBuild,
        /// <summary>The pieces selected with the hammer plug-in (see HammerBridge).</summary>
        Selection
    }
}
