/*
 * Converts between an image's anchor rectangle and normalized size and a flat Hashtable of six
 * numeric entries. fromObject reads back the same six keys that toObject writes, so the pair
 * round-trips.
 */
using UnityEngine;
using System;
using System.Collections;

namespace FastVSL.Templates
{
	[Serializable]
	public struct ImageTransform
	{
		private const string ANCHOR_MIN_X_KEY = "anchorMinX";
		private const string ANCHOR_MIN_Y_KEY = "anchorMinY";
        private const string ANCHOR_MAX_X_KEY = "anchorMaxX";
		private const string ANCHOR_MAX_Y_KEY = "anchorMaxY";
		private const string NORMALIZED_WIDTH_KEY = "NormalizedWidth";
		private const string NORMALIZED_HEIGHT_KEY = "NormalizedHeight";
		public Vector2 anchorMin;
		public Vector2 anchorMax;
		public float normolizedWidth;
		public float normolizedHeight;

		/// <summary>
		/// Hashtable.Add throws if a key already exists, so the table passed in must not already
		/// hold any of these six keys.
		/// </summary>
		public void toObject(ref Hashtable value)
		{
            value.Add(ANCHOR_MIN_X_KEY, anchorMin.x);
            value.Add(ANCHOR_MIN_Y_KEY, anchorMin.y);
            value.Add(ANCHOR_MAX_X_KEY, anchorMax.x);
            value.Add(ANCHOR_MAX_Y_KEY, anchorMax.y);
            value.Add(NORMALIZED_WIDTH_KEY, normolizedWidth);
            value.Add(NORMALIZED_HEIGHT_KEY, normolizedHeight);
		}

		/// <summary>
		/// Every key must be present: a missing key gives null, and calling ToString on it throws.
		/// float.Parse uses the current culture, so a decimal separator written under another
		/// culture may fail to parse.
		/// </summary>
		public void fromObject(Hashtable value)
		{
			anchorMin.x = float.Parse(value[ANCHOR_MIN_X_KEY].ToString());
			anchorMin.y = float.Parse(value[ANCHOR_MIN_Y_KEY].ToString());
			anchorMax.x = float.Parse(value[ANCHOR_MAX_X_KEY].ToString());
			anchorMax.y = float.Parse(value[ANCHOR_MAX_Y_KEY].ToString());
			normolizedWidth = float.Parse(value[NORMALIZED_WIDTH_KEY].ToString());
			normolizedHeight = float.Parse(value[NORMALIZED_HEIGHT_KEY].ToString());
		}
	}
}
