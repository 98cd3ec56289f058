using System;
using FastVSL.OAuth2;

using UnityEngine;

using JetBrains.Annotations;

namespace FastVSL.Models.Presentations
{
    /// <summary>
    /// Data that represents metadata of a presentation
    /// </summary>
    [Serializable]
    public class PresentationBrief : ICloneable
    {
        /// <summary>
        /// <see cref="PresentationMetadata.CreationDateTime"/>
        /// </summary>
        public DateTime CreationDateTime;

        /// <summary>
        /// <see cref="PresentationMetadata.Name"/>
        /// </summary>
        public string Name;

		/// <summary>
		/// Starts empty, not null, so a new brief's tags can be read without a null check.
		/// </summary>
		public string TagString = String.Empty;

        #region ICloneable Implementation
        public object Clone()
		{
			var brief = new PresentationBrief();
			brief.Name = this.Name;
			// The copy is stamped with the current local time, not the source's creation time;
			// only Name and TagString are carried over.
			brief.CreationDateTime = DateTime.Now;
			brief.TagString = this.TagString;
			return brief;
		}
        #endregion

    }
}
