namespace FastVSL.UI.PublishSettings
{
    /// <summary>
    /// The export settings the dialog edits and the video creator reads.
    /// </summary>
    public interface IPublishSettingsModel
    {
        string DestPath { get; set; }
        string FileName { get; set; }
        float VideoQuality { get; set; }
        bool IsMetaEnabled { get; set; }
        string MetaTitle { get; set; }
        string MetaDescription { get; set; }
        string MetaKeywords { get; set; }
    }
}
