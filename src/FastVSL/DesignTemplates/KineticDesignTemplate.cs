/*
 * Template holding an ordered list of slides. ToObject writes each slide as its own table inside a
 * list under the slides key. FromObject clears the list, rebuilds it from the parsed JSON list and
 * then reads the base fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FastVSL.Utils.Text;

namespace FastVSL.DesignTemplates
{
	[Obsolete()]
	public class KineticDesignTemplate : DesignTemplate
	{
		private const string _DEFAULT_NAME = "Template";
		private const string _SLIDES_PROPERTY_NAME = "Slides";

		public KineticDesignTemplate() : base(_DEFAULT_NAME)
		{
			Slides = new List<Slide>();
		}

		public override PatternType Type
		{
			get
			{
				return PatternType.Kinetic;
			}
		}

		public List<Slide> Slides { get; private set; }

		[Obsolete()]
		public override void ToObject(ref Hashtable value)
		{
			base.ToObject(ref value);

			var list = new ArrayList();
			foreach (var slide in Slides)
			{
				var json = new Hashtable();
				slide.ToObject(ref json);
				list.Add(json);
			}

			value.Add(_SLIDES_PROPERTY_NAME, list);
		}

		[Obsolete()]
		public override void FromObject(Hashtable value)
		{
			if (value == null)
			{
				return;
			}
			
			// Clearing first means a repeated load replaces the slides rather than appending. A
			// missing or non-list slides value leaves the list empty.
			Slides.Clear();
			if (value[_SLIDES_PROPERTY_NAME] != null)
			{
				if (value[_SLIDES_PROPERTY_NAME] is List<object> rawSlides)
				{
					// Each element is cast to a dictionary; null entries are skipped, and an
					// element of another type throws.
					foreach (Dictionary<string, object> rawSlide in rawSlides)
					{
						if (rawSlide != null)
						{
							var slide = new Slide();
							slide.FromObject(JsonUtils.FromDictionary(rawSlide));
							Slides.Add(slide);
						}
					}
				}
			}

			base.FromObject(value);
		}
	}
}
