namespace FastVSL.UI.Alerts
{
    /// <summary>
    /// The buttons of an alert.
    /// </summary>
    public enum AlertType
    {
        /// <summary>
        /// One button ("OK").
        /// </summary>
        Simple,

        /// <summary>
        /// Two buttons ("Yes" and "No").
        /// </summary>
        YesNo
    }
}
