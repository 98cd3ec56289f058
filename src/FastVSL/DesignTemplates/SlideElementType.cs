namespace FastVSL.SlideElements
{
	/// <summary>
	/// Kind of a slide element; saved as its name and parsed back, so the names are part of the file
	/// format.
	/// </summary>
	public enum SlideElementType
	{
		Text,
		Image,
		Watermark,
		Layout
	}
}
