/*
 * A cell that edits a two-color gradient template. In play mode it sets up the thumbnail's
 * UIGradient, registers a new gradient template in the presentation container, and wires two color
 * buttons. Color changes update the preview at once, and leaving a button writes that color back
 * to the template stored under PatternId.
 */
using FastVSL.Presentations;
using UnityEngine;

namespace FastVSL.UI.DesignSettings
{
	public class GradientPatternCell : BaseDesignCell
	{
		private UIGradient _gradientComponent;

		[SerializeField]
		private ColorPickerButton _mainColorButton;
		[SerializeField]
		private ColorPickerButton _secondColorButton;

		/// <summary>
		/// The end color of the gradient and the initial color of the second button.
		/// </summary>
		[SerializeField]
		private Color _defaultGradientColor = Color.black;
		[Header("Settings for cell with gradient color")]
		[SerializeField]
		private Color _defaultMainColor = Color.blue;

		protected override void Start()
		{
			base.Start();
			// Outside play mode, only the base Start runs.
			if (!Application.isPlaying)
				return;

			// Must be assigned before CreateNewTemplate, which reads the gradient's colors.
			_gradientComponent = Thumbnail.GetComponent<UIGradient>();
			_gradientComponent.enabled = false;
			_gradientComponent.StartColor = _defaultMainColor;
			_gradientComponent.EndColor = _defaultGradientColor;

			CreateNewTemplate();

			_mainColorButton.SelectedColor = _defaultMainColor;
			_mainColorButton.OnColorChangedCallback = color =>
			{
				_gradientComponent.enabled = false;
				_gradientComponent.StartColor = color;
				_gradientComponent.enabled = true;
			};

			_mainColorButton.OnExitCallback = () =>
			{
				var template = Presentation.Current.Container
					.Get<string, DesignTemplates.v2.DesignTemplate>(PatternId) as DesignTemplates.v2.GradientDesignTemplate;
				template.StartColor = _gradientComponent.StartColor;
				Presentation.Current.Container.Put<string, DesignTemplates.v2.DesignTemplate>(template, PatternId);
			};

			_secondColorButton.SelectedColor = _defaultGradientColor;
			_secondColorButton.OnColorChangedCallback = color =>
			{
				_gradientComponent.enabled = false;
				_gradientComponent.EndColor = color;
				_gradientComponent.enabled = true;
			};

			_secondColorButton.OnExitCallback = () =>
			{
				var template = Presentation.Current.Container
					.Get<string, DesignTemplates.v2.DesignTemplate>(PatternId) as DesignTemplates.v2.GradientDesignTemplate;
				template.FinishColor = _gradientComponent.EndColor;
				Presentation.Current.Container.Put<string, DesignTemplates.v2.DesignTemplate>(template, PatternId);
			};

			_gradientComponent.enabled = true;
		}

		/// <summary>
		/// The id returned by PatternHelper.Register becomes this cell's PatternId through
		/// Configure, and the template's Name becomes the cell's name.
		/// </summary>
		internal override void CreateNewTemplate()
		{
			var template = new DesignTemplates.v2.GradientDesignTemplate
			{
				StartColor = _gradientComponent.StartColor,
				FinishColor = _gradientComponent.EndColor
			};

			Configure(DesignTemplates.v2.PatternHelper.Register(
				template, Presentation.Current.Container), template.Name);
		}
	}
}
