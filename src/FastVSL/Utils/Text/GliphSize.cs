namespace FastVSL.Utils.Text
{
	/// <summary>
	/// Pixel size of one glyph of a font.
	/// </summary>
	public struct GliphSize
	{
		public int Width;
		public int Height;
	}
}
