namespace FastVSL.DesignTemplates
{
	/// <summary>
	/// Kind of a design template; stored by name, so the member names are part of the file format.
	/// </summary>
	public enum PatternType
	{
		Image,
		Preset,
		Solid,
		Gradient,
		Kinetic
	}
}
