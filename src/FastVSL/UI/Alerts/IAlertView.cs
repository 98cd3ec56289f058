namespace FastVSL.UI.Alerts
{
    /// <summary>
    /// An alert that has been set up and can be shown.
    /// </summary>
    public interface IAlertView
    {
        /// <summary>
        /// Opens the alert. Call on the main thread.
        /// </summary>
        void Display();
    }
}
