namespace FastVSL.UI.Slides {
    /// <summary>
    /// Receives the select, remove and duplicate requests of the slide list cells.
    /// </summary>
    public interface IAbstractEditSlideListViewCellListener {
        void DoSelect(AbstractEditSlideListViewCell sender);
        void DoRemove(AbstractEditSlideListViewCell sender);
        void DoDublicate(AbstractEditSlideListViewCell sender);
    }
}
