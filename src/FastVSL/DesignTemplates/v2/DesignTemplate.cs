/*
 * Slide background templates: each subclass fixes its PatternType and a default display name, and
 * the image-based ones report their image as a resource that a project using the template needs.
 * Solid and gradient templates carry only colours and link nothing. A kinetic template holds the
 * slides themselves.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using FastVSL.Templates;
using UnityEngine;

namespace FastVSL.DesignTemplates.v2
{
	/// <summary>
	/// A slide background (or, kinetic, a set of template slides). Stored as XML under the type
	/// DesignTemplate, so every subclass is listed here.
	/// </summary>
	[XmlInclude(typeof(ImageDesignTemplate))]
	[XmlInclude(typeof(PresetDesignTemplate))]
	[XmlInclude(typeof(SolidDesignTemplate))]
	[XmlInclude(typeof(GradientDesignTemplate))]
	[XmlInclude(typeof(KineticDesignTemplate))]
	public abstract class DesignTemplate
	{
		/// <summary>
		/// Getter-only, so XmlSerializer does not write it; the concrete class read back decides
		/// it.
		/// </summary>
		public abstract PatternType Type { get; }

		public string Name { get; set; }

		/// <summary>
		/// Resources (key and type) that must be copied into a project with this template; null when
		/// there are none.
		/// </summary>
		[XmlIgnore]
		public virtual IEnumerable<KeyValuePair<object, Type>> LinkedResources
		{
			get { return null; }
		}
	}

	public class ImageDesignTemplate : DesignTemplate
	{
		public override PatternType Type { get { return PatternType.Image; } }

		public string ImageId { get; set; }

		public ImageTransform Size { get; set; }

		/// <summary>
		/// XmlSerializer calls this constructor and then sets Name from the XML, so this default
		/// stays only when the stored element has no Name.
		/// </summary>
		public ImageDesignTemplate()
		{
			Name = "Custom Theme";
		}

		public override IEnumerable<KeyValuePair<object, Type>> LinkedResources
		{
			// A new one-item array on each read, keyed by ImageId even before an image is set.
			get { return new[] { new KeyValuePair<object, Type>(ImageId, typeof(Texture2D)) }; }
		}
	}

	public class PresetDesignTemplate : DesignTemplate
	{
		public override PatternType Type { get { return PatternType.Preset; } }

		public string ImageId { get; set; }

		public PresetDesignTemplate()
		{
			Name = "Preset";
		}

		public override IEnumerable<KeyValuePair<object, Type>> LinkedResources
		{
			get { return new[] { new KeyValuePair<object, Type>(ImageId, typeof(Texture2D)) }; }
		}
	}

	public class SolidDesignTemplate : DesignTemplate
	{
		public override PatternType Type { get { return PatternType.Solid; } }

		public Color Color { get; set; }

		public SolidDesignTemplate()
		{
			Name = "Solid Color";
		}
	}

	public class GradientDesignTemplate : DesignTemplate
	{
		public override PatternType Type { get { return PatternType.Gradient; } }

		public Color StartColor { get; set; }

		public Color FinishColor { get; set; }

		public GradientDesignTemplate()
		{
			Name = "Gradient Color";
		}
	}

	public class KineticDesignTemplate : DesignTemplate
	{
		public override PatternType Type { get { return PatternType.Kinetic; } }

		/// <summary>
		/// Starts as an empty list, so a new kinetic template never has null Slides.
		/// </summary>
		public List<Slide> Slides { get; set; } = new List<Slide>();

		public KineticDesignTemplate()
		{
			Name = "Template";
		}
	}
}
