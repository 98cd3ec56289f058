namespace FastVSL.UI.MediaLibrary
{
    /// <summary>
    /// The group the media library window shows: the Pixabay key form, the Pixabay results or the
    /// local images.
    /// </summary>
    public enum MediaLibraryWindowState
    {
        WebLogin,
        WebList,
        LocalList
    }
}
