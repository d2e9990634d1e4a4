namespace PaintBrush.Brush
{
    /// <summary>Which of the brush's tools is picked in place mode; None when no brush tool is.</summary>
    internal enum BrushTool
    {
        None,
        Paint,
        Clear,
        Pick
    }
}
