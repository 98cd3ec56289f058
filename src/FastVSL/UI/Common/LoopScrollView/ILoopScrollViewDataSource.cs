namespace FastVSL.UI.Common.LoopScrollView
{
    /// <summary>
    /// Supplies the cells of a LoopScrollViewController and fills them with the data at an index.
    /// </summary>
    public interface ILoopScrollViewDataSource
    {
        void ProvideData(ILoopScrollViewCell sender, int index);
        ILoopScrollViewCell ProvideCell(LoopScrollViewController loopScroll, int index);
    }
}
