namespace FastVSL.Youtube
{
	/// <summary>
	/// The pending upload: the file and what the window's fields give it.
	/// </summary>
	public class YoutubeRequestData
	{
		public readonly string path;
		public string title;
		public string description;
		public int categoryId;
		public YoutubePrivacyEnum privacyStatus;

		public YoutubeRequestData( string path, string title, string description, int categoryId, YoutubePrivacyEnum privacyStatus )
		{
			this.path = path;
			this.title = title;
			this.description = description;
			this.categoryId = categoryId;
			this.privacyStatus = privacyStatus;
		}
	}
}
