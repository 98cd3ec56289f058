namespace FastVSL.UI.FullScreenProgressbar
{
    /// <summary>
    /// A progress value as the progress bar shows it.
    /// </summary>
    public interface IProgressValueModel
    {
        string StringValue { get; }
    }
}
