/*
 * Drives one kinetic slide view: a background image, whose color and rect are exposed, and a list
 * of TextFx components that callers fill. Play moves the slide to the front and restarts each text
 * animation from the start. Stop starts each animation, advances it by an infinite time step and
 * pauses it.
 */
using System.Collections.Generic;
using TextFx;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.DesignTemplates
{
	public class KineticSlideController : MonoBehaviour
	{
		[SerializeField] private Image background;

		private readonly IList<TextFxUGUI> _textFxList = new List<TextFxUGUI>();

		public RectTransform BackgroundRectTransform
		{
			get
			{
				return background.rectTransform;
			}
		}

		public IList<TextFxUGUI> TextFxList
		{
			get
			{
				return _textFxList;
			}
		}

		public void SetBackgroundColor(Color value)
		{
			background.color = value;
		}

		public void Play()
		{
			// Becoming the last sibling draws this slide above the others under the same parent.
			transform.SetAsLastSibling();
			foreach (var textFx in _textFxList)
			{
				var animationManager = textFx.AnimationManager;
				// Components with no letter animations are skipped.
				if (animationManager.LetterAnimations.Count > 0)
				{
					animationManager.ResetAnimation();
					animationManager.PlayAnimation(0.0f, 0);
				}
			}
		}

		public void Stop()
		{
			foreach (var textFx in _textFxList)
			{
				var animationManager = textFx.AnimationManager;
				if (animationManager.LetterAnimations.Count > 0)
				{
					animationManager.PlayAnimation(0.0f, 0);
					animationManager.UpdateAnimation(float.PositiveInfinity);
					animationManager.Paused = true;
				}
			}
		}
	}
}
