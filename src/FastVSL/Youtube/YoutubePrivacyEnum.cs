namespace FastVSL.Youtube
{
	/// <summary>
	/// Who may watch the uploaded video; the privacy dropdown lists them in this order.
	/// </summary>
	public enum YoutubePrivacyEnum
	{
		PRIVATE,
		PUBLIC,
		UNLISTED
	}
}
