namespace FastVSL.UI.TimelineSlidesList
{
    /// <summary>
    /// Receives a timeline cell's click, pin toggle and start-time edit.
    /// </summary>
    public interface ITimelineSlideListCellListener
    {
        void TrySelectCell(TimelineSlidesListViewCell sender);
        void TryPinSlide(TimelineSlidesListViewCell sender, bool value);
        void TryChangeTime(TimelineSlidesListViewCell sender, float time);
    }
}
