using FastVSL.Utils.JsonApi.Attributes;

namespace FastVSL.DesignTemplates
{
	/// <summary>
	/// Short entry of a template kept under the template's id: the panels list these, and a kinetic
	/// one from the asset store names the bundle that holds the template itself.
	/// </summary>
	[JsonApiType("animations")]
	public class TemplateBrief
	{
		public PatternType Type;
		public string Name;
		[JsonApiAttribute("bundle_path")]
		public string BundlePath;
	}
}
