namespace FastVSL.UI.Dashboard
{
    /// <summary>
    /// Receives the choices of the per-project menu.
    /// </summary>
    public interface IControlPanelDelegate
    {
        void DuplicateWasChosen();
        void DeleteWasChosen();
        void ExportWasChosen();
        void RenameWasChosen();
        void TagsWasChosen();
    }
}
