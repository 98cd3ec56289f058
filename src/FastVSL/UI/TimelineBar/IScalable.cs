namespace FastVSL.UI.TimelineBar
{
    /// <summary>
    /// A timeline row that sizes itself by the zoom (pixels per second).
    /// </summary>
    public interface IScalable
    {
        void SetScale(float scale);
    }

    /// <summary>
    /// A timeline row that follows the shared horizontal scroll (0..1).
    /// </summary>
    public interface IScrollable
    {
        void SetNormalizedScroll(float normalizedPosition);
    }
}
