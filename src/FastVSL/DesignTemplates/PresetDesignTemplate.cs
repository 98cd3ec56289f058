/*
 * Template of preset type with a settable texture. It writes no extra keys, and FromObject reads
 * only the base id and name, ignoring a null table; neither method stores Image.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;

namespace FastVSL.DesignTemplates
{
	[Obsolete()]
	public class PresetDesignTemplate : DesignTemplate
    {
		private const string _NAME = "Preset";

		public PresetDesignTemplate() : base(_NAME)
		{
	    }

	    public override PatternType Type
	    {
		    get
		    {
			    return PatternType.Preset;
		    }
	    }

	    [UsedImplicitly]
	    public Texture2D Image { get; set; }

		[Obsolete()]
		public override void FromObject(Hashtable value)
	    {
		    if (value == null)
		    {
			    return;
		    }

			base.FromObject(value);
		}
    }
}
