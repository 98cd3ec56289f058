/*
 * Defines a ScriptableObject asset that lists named animation clips, each with an
 * ApplyCurrentSlide flag, and a plain pair of first-frame and last-frame textures.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace FastVSL.Animations
{
	public class AnimationSettings : ScriptableObject
	{
		public List<OptionItem> animationItems;
	}

	public class FirstAndLastSlideFrame
	{
		public Texture2D firstFrame;
		public Texture2D lastFrame;
	}

	[Serializable]
	public class OptionItem
	{
		/// <summary>
		/// FormerlySerializedAs lets data saved under the lowercase names load into these renamed
		/// fields.
		/// </summary>
		[FormerlySerializedAs("name")]
		public string Name;

		[FormerlySerializedAs("clip")]
		public AnimationClip Clip;

		[FormerlySerializedAs("applyCurrentSlide")]
		public bool ApplyCurrentSlide;
	}
}
