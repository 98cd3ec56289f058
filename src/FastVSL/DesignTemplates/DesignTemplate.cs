/*
 * Base for pattern templates that carry a generated identifier and a display name, and write or
 * read them, plus the subclass's pattern type, as entries in a Hashtable. Subclasses override
 * ToObject and FromObject and call the base to add or read these shared keys.
 */
using System;
using System.Collections;
using FastVSL.Templates;
using JetBrains.Annotations;

namespace FastVSL.DesignTemplates
{
	[Obsolete()]
	public abstract class DesignTemplate : IPattern
	{
		public const string TYPE_PROPERTY_NAME = "Type";
		private const string _ID_PROPERTY_NAME = "Id";
		private const string _NAME_PROPERTY_NAME = "Name";

		public abstract PatternType Type { get; }
		
		public string Id { get; private set; }

		public string Name { get; set; }

		protected DesignTemplate(string name)
		{
			// Each construction gets a new GUID; FromObject later overwrites it with the stored
			// one.
			Id = Guid.NewGuid().ToString();
			Name = name;
		}

		[Obsolete()]
	    public virtual void ToObject(ref Hashtable value)
	    {
		    // Hashtable.Add throws if a key is already present, so the same table can't receive
		    // these keys twice.
		    value.Add(TYPE_PROPERTY_NAME, Type.ToString());
		    value.Add(_ID_PROPERTY_NAME, Id);
		    value.Add(_NAME_PROPERTY_NAME, Name);
		}

	    [Obsolete()]
	    public virtual void FromObject(Hashtable value)
	    {
		    // Both keys must be present: a missing key yields null from the indexer, and ToString
		    // then throws.
		    Id = value[_ID_PROPERTY_NAME].ToString();
		    Name = value[_NAME_PROPERTY_NAME].ToString();
		}
	}
}
