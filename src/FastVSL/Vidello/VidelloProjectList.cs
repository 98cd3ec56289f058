/*
 * Vidello project list, parsed after the response array is wrapped under videlloProjectItems.
 */
using System;

namespace FastVSL.Vidello
{
	[Serializable]
	public class VidelloProjectItem
	{
		public string id;
		public string name;
	}

	[Serializable]
	public class VidelloProjectList
	{
		public VidelloProjectItem[] videlloProjectItems;
	}
}
