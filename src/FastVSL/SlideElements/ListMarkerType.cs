namespace FastVSL.SlideElements
{
    /// <summary>
    /// The marker put before each line of a text element; saved by name.
    /// </summary>
    public enum ListMarkerType
    {
        None,
        Point,
        Number
    }
}
