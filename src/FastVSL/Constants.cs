using SFB;

namespace FastVSL
{
    /// <summary>
    /// File kinds the open-file dialogs offer.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The audio file extensions an import accepts, lower case, without the dot. Anything but
        /// Ogg is converted to Ogg on import.
        /// </summary>
        public static readonly string[] SupportedExtentions = {"mp3", "wav", "ogg"};

        /// <summary>
        /// Declared after SupportedExtentions, which it is built from.
        /// </summary>
        public static readonly ExtensionFilter[] AudioFileTypeFilter =
        {
            new ExtensionFilter("Audio Files", SupportedExtentions)
        };

        /// <summary>
        /// The images the media library and the custom backgrounds import.
        /// </summary>
        public static readonly ExtensionFilter[] MediaLibraryFileTypeFilter =
        {
            new ExtensionFilter("Image Files", "png", "jpg", "jpeg")
        };

        /// <summary>
        /// The project archives a presentation is exported to and imported from.
        /// </summary>
        public static readonly ExtensionFilter[] FastVideoSalesFileTypeFilter =
        {
            new ExtensionFilter("Fast Video Sales Project", "pfvsl")
        };
    }
}
