/*
 * Drives the slide editor's text-effect dropdown. The dropdown is filled from mEffectsList, so a
 * dropdown index is also an index into that list. Selecting a slide moves the dropdown to that
 * slide's animation. Picking an option writes the animation through undoable steps, to the
 * selected slide or, during a bulk action, to every slide. The changeEnabled flag keeps dropdown
 * changes made from code from being handled as user choices.
 */
using System.Collections.Generic;
using System.Linq;
using FastVSL.UI.Slides;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.EditSlidesPanel
{
    public class EffectsManager : MonoBehaviour
    {
		[SerializeField]
		private Dropdown effectsDropdown;

		[SerializeField]
		private Button effectsView;

		/// <summary>
		/// Maps display name to animation name. The empty value in the first entry means no effect
		/// and is also the fallback for names not in the list.
		/// </summary>
		private readonly List<KeyValuePair<string, string>> mEffectsList =
				new List<KeyValuePair<string, string>>
		{
			new KeyValuePair<string, string>("Select effect", string.Empty),
			new KeyValuePair<string, string>("Slide", "effect_slide"),
			new KeyValuePair<string, string>("Scramble", "effect_scramble")
		};

		/// <summary>
		/// Set to false around code that assigns effectsDropdown.value, because that assignment
		/// raises onValueChanged and would otherwise reach OnEffectChanged.
		/// </summary>
		private bool changeEnabled = true;

		private void Awake()
		{
			effectsDropdown.ClearOptions();

			var dropdownOptions = new List<Dropdown.OptionData>();
			foreach (var pair in mEffectsList)
			{
				var option = new Dropdown.OptionData(pair.Key);
				dropdownOptions.Add(option);
			}
			effectsDropdown.AddOptions(dropdownOptions);

			effectsDropdown.onValueChanged.AddListener(OnEffectChanged);
			effectsView.onClick.AddListener(OnViewRequested);

			// This is a static event, so OnDestroy has to unsubscribe.
			SlidesManager.OnSlideEvent += OnSlideChanged;
		}

		private void OnDestroy()
		{
			SlidesManager.OnSlideEvent -= OnSlideChanged;
		}

		private void Start()
		{
			// A null event passes the filter in OnSlideChanged, which syncs the dropdown to
			// whatever slide is selected at start.
			OnSlideChanged(null);
		}

		private void OnSlideChanged(SlideEvent slideEvent)
		{
			// Only events where a slide became selected are handled; all other slide events are
			// ignored.
			if (slideEvent != null && !slideEvent.IsSlideBecameSelected)
			{
				return;
			}

			if (SlidesManager.Instance != null)
			{
				var currentSlide = SlidesManager.Instance.SelectedSlide;
				if (currentSlide != null)
				{
					var animName = currentSlide.Data.TextAnimationName ?? string.Empty;

					// A name not in the list leaves index 0. For example, "effect_scramble" gives
					// 2, and a null or unknown name gives 0.
					var itemIndex = 0;
					var counter = 0;
					foreach (var pair in mEffectsList)
					{
						if (pair.Value.Equals(animName))
						{
							itemIndex = counter;
							break;
						}
						counter++;
					}

					changeEnabled = false;
					effectsDropdown.value = itemIndex;
					changeEnabled = true;

					currentSlide.StopTextAnimation();
				}
			}
		}

		private void OnEffectChanged(int val)
		{
			if (!changeEnabled)
			{
				return;
			}

			var animName = string.Empty;
			// An out-of-range index falls back to the empty name, meaning no effect.
			if (val >= 0 && val < mEffectsList.Count)
			{
				animName = mEffectsList[val].Value;
			}

			if (SlidesManager.Instance.BulkAction)
			{
				// Wraps the per-slide undo steps of the bulk change in one group.
				UndoController.Singleton.BeginGroup();
				var slides = SlidesManager.Instance.SlideList;
				foreach (var slide in slides)
				{
					ChangeEffect(slide.Data.Id, animName);
				}

				UndoController.Singleton.FinishGroup();
			}
			else
			{
				var slideId = SlidesManager.Instance.SelectedSlide.Data.Id;
				ChangeEffect(slideId, animName);
			}
		}

		private void ChangeEffect(string slideId, string newAnimationName)
		{
			// Captured before the change so the undo step can restore it; it may be null.
			var oldAnimationName =
					SlidesManager.Instance.SlideList.First(
						(controller => controller.Data.Id.Equals(slideId))).Data.TextAnimationName;

			// The first application and every redo share this delegate. The slide is looked up by
			// id each time, and the dropdown is resynced only when that slide is the selected one.
			// newAnimationName always comes from mEffectsList through OnEffectChanged, so First
			// finds it.
			UnityEngine.Events.UnityAction redoAction = delegate
			{
				StopAnimation();
				var slide = SlidesManager.Instance.GetSlideById(slideId);
				if (slide == SlidesManager.Instance.SelectedSlide)
				{
					var item = mEffectsList.First((pair => pair.Value.Equals(newAnimationName)));
					changeEnabled = false;
					effectsDropdown.value = mEffectsList.IndexOf(item);
					changeEnabled = true;
				}
				ApplyAnimation(slide, newAnimationName);
			};

			redoAction.Invoke();
			UndoController.Singleton.Add(delegate
			{
				StopAnimation();
				var slide = SlidesManager.Instance.GetSlideById(slideId);
				if (slide == SlidesManager.Instance.SelectedSlide)
				{
					// A null old name is matched to the empty entry for the dropdown, but
					// ApplyAnimation below still stores the null itself.
					var item = mEffectsList.First((pair => pair.Value.Equals(oldAnimationName ?? string.Empty)));
					changeEnabled = false;
					effectsDropdown.value = mEffectsList.IndexOf(item);
					changeEnabled = true;
				}
				ApplyAnimation(slide, oldAnimationName);
			}, redoAction);
		}

		private void ApplyAnimation(SlideController slide, string name)
		{
			// The slide may no longer exist when an undo or redo runs; in that case nothing is
			// applied.
			if (slide != null)
			{
				slide.Data.TextAnimationName = name;
				slide.ApplyTextEffects();
			}
		}

		private void OnViewRequested()
		{
			var slide = SlidesManager.Instance.SelectedSlide;
			if (slide != null)
			{
				slide.StartTextAnimation();
			}
		}

		internal void StopAnimation()
		{
			var slide = SlidesManager.Instance.SelectedSlide;
			if (slide != null)
			{
				slide.StopTextAnimation();
			}
		}
	}
}
