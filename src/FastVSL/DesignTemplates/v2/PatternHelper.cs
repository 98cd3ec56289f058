using System;
using FastVSL.Core.Data;
using JetBrains.Annotations;

namespace FastVSL.DesignTemplates.v2
{
	public static class PatternHelper
	{
		/// <summary>
		/// Stores the template and its brief under a new id in the container and returns the id.
		/// The template goes first, so a listener that sees the brief finds the template too.
		/// </summary>
		[NotNull]
		public static string Register([NotNull] DesignTemplate template, [NotNull] IContainer container)
		{
			var id = Guid.NewGuid().ToString();
			container.Put<string, DesignTemplate>(template, id);
			container.Put(new TemplateBrief { Type = template.Type, Name = template.Name }, id);
			return id;
		}
	}
}
