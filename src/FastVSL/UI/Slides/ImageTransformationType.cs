namespace FastVSL.UI.Slides {
    /// <summary>
    /// How an image from the media library is fitted into the slide: at its own size (Normal), stretched
    /// to the slide, zoomed to cover it, or letter-boxed inside it.
    /// </summary>
    public enum ImageTransformationType {
        Normal,
        Stretch,
        Zoom,
        LetterBox
    }
}
