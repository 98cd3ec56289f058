namespace FastVSL.ExportVideo
{
	/// <summary>
	/// Text written into the video file's metadata.
	/// </summary>
	public interface IMetadataModel
	{
		string Title { get; }
		string Description { get; }
		string Comment { get; }
	}
}
