namespace FastVSL.UI.Dashboard
{
    /// <summary>
    /// The corner the per-project menu is attached by.
    /// </summary>
    public enum ElementAnchor
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}
