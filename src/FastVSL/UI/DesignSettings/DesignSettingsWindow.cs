/*
 * Drives the design-selection step of a new presentation. In Awake it picks the kinetic or static
 * panel according to the presentation's mode. Open shows that panel while the presentation
 * container holds DesignSettingsData; otherwise it shows the split panel if text-splitting data
 * exists. On the next step, the window checks the selection, copies the chosen pattern into the
 * presentation, and then either queues phrases for splitting or creates slides for the editor. It
 * then removes DesignSettingsData, so later opens go to the split panel.
 */
using System;
using UnityEngine;
using FastVSL.Presentations;
using FastVSL.UI.Alerts;
using FastVSL.UI.StageBar;
using FastVSL.UI.Slides;
using FastVSL.Internationalization;
using FastVSL.DesignTemplates;
using FastVSL.SlideElements;
using System.Linq;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine.Serialization;

namespace FastVSL.UI.DesignSettings
{
	public class DesignSettingsWindow : MonoBehaviour
	{
		private IDesignPanel _currentPanel;

		[SerializeField]
		private KineticDesignPanel _kineticPanel;
		[SerializeField]
		private StaticDesignPanel _staticPanel;

		private string _filePath;
		private bool _isOpen;
		[FormerlySerializedAs("splitPanel")]
		[SerializeField]
		private SplitPanel _splitPanel;
		[FormerlySerializedAs("stageBar")]
		[SerializeField]
		private StagebarController _stageBar;

		private void Awake()
		{
			// The panel is chosen once here; a later change of mode does not switch panels.
			_currentPanel = Presentation.Current.IsKineticModeEnabled ? _kineticPanel : (IDesignPanel)_staticPanel;
		}

		/// <summary>
		/// Closes only a panel that Open actually opened.
		/// </summary>
		public void OnDisable()
		{
			if (_isOpen)
				Close();
		}

		public void Open()
		{
			var container = Presentation.Current.Container;
			if (container.Contains<DesignSettingsData>())
			{
				_currentPanel.Open();
				_isOpen = true;
			}
			else if (container.Contains<TextToSplittingData>() ||
					 container.Contains<SplittedTextData>())
				_splitPanel.OpenPanel();
		}

		private void Close()
		{
			_isOpen = false;
			_currentPanel.Close();
		}

		#region Buttons callbacks

		[UsedImplicitly]
		public void OnCancelClick()
		{
			var id = Presentation.Current.Id;
			// Deletes the current presentation and passes SceneController.LoadDashboard as the
			// callback.
			PresentationManager.DeletePresentation(id, SceneController.LoadDashboard);
		}

		[UsedImplicitly]
		public void OnNextStepClick()
		{
			var container = Presentation.Current.Container;
			if (container.Contains<DesignSettingsData>())
			{
				var data = container.Get<DesignSettingsData>();

				if (_currentPanel == null || _currentPanel.SelectedCell == null)
				{
					Alert.ShowErrorMessage(Localization.Localize("You must select a template!"));
					return;
				}

				// The template can be in main storage or in the presentation container; gradient
				// cells register theirs in the presentation container.
				if (!Configuration.MainStorage.Contains<DesignTemplates.v2.DesignTemplate>(_currentPanel.SelectedCell.PatternId) &&
					!Presentation.Current.Container.Contains<DesignTemplates.v2.DesignTemplate>(_currentPanel.SelectedCell.PatternId))
				{
					Alert.Build(AlertType.Simple)
						.SetTitle("Attention")
						.SetText("Selected template hasn't been downloaded yet")
						.Display();
					return;
				}

				SetDesignSettingsToPresentation(Presentation.Current, data);

				// With pasted text, a static presentation gets one empty phrase. A kinetic one
				// gets every text element of every slide, top to bottom by descending y, with
				// newlines turned into spaces. For example, "Hello\nworld" at y 200 and "Bye" at y
				// 100 give "Hello world", then "Bye".
				if (data.TypeTextStyle.Equals("TextTypePaste"))
				{
					var listOfPhrases = new List<string>();
					if (!Presentation.Current.IsKineticModeEnabled)
					{
						listOfPhrases.Add(string.Empty);
					}
					else
					{
						// Reads the keyless template that SetDesignSettingsToPresentation just
						// copied.
						var designTemplate = Presentation.Current.Container.Get<DesignTemplates.v2.DesignTemplate>() as DesignTemplates.v2.KineticDesignTemplate;
						foreach (var slide in designTemplate.Slides)
						{
							var lines = slide.Elements
								.Where(item => item.Type == SlideElementType.Text)
								.OrderByDescending(item => item.Position.y)
								.Select(item => ((TextSlideElement)item).Text.Replace("\n", " "));
							listOfPhrases.AddRange(lines);
						}
					}

					container.Put(new TextToSplittingData { ListOfPhrases = listOfPhrases });
					_splitPanel.OpenPanel();
				}
				else
				{
					_stageBar.DidClickEditSlide();
					var manager = SlidesManager.Instance;
					var collection = SlidesManager.Instance.Collection;

					var slidesData = new List<SlideData>();
					// The first slide covers the whole presentation, starting at 0 on the
					// timeline.
					slidesData.Add(new SlideData(Guid.NewGuid().ToString()) { IsOnTimeline = true, StartTime = 0, Duration = Presentation.Current.PresentationLength });

					if (_currentPanel is KineticDesignPanel)
					{
						var designTemplate = Presentation.Current.Container.Get<DesignTemplates.v2.DesignTemplate>() as DesignTemplates.v2.KineticDesignTemplate;
						// Starts from the one existing slide, so the total matches the template: 4
						// template slides add 3 more, and only the first is on the timeline.
						for (int i = slidesData.Count; i < designTemplate.Slides.Count; i++)
						{
							slidesData.Add(new SlideData(Guid.NewGuid().ToString()));
						}

					}

					collection.PushBack(slidesData.ToArray());
					manager.SetSelectedSlideIdentifier(slidesData.First().Id);

					Presentation.Current.Save(false);
				}

				container.Remove<DesignSettingsData>();
			}
			else if (container.Contains<TextToSplittingData>() ||
					 container.Contains<SplittedTextData>())
			{
				_splitPanel.OpenPanel();
			}
			// Runs on every path, including when the container holds neither kind of data.
			Presentation.Current.NotifyLoaded();
			Close();
		}

		#endregion

		private void SetDesignSettingsToPresentation(Presentation presentation, DesignSettingsData data)
		{
			// Both the selected pattern and the one named in the settings data are copied into the
			// presentation's keyless slot, the template of slides that have no TemplateId.
			presentation.CopyPattern(_currentPanel.SelectedCell.PatternId, null);
			presentation.CopyPattern(data.TemplateId, null);

			// Font and color are stored only for the static panel.
			var panel = _currentPanel as StaticDesignPanel;
			if (panel == null)
				return;

			var container = presentation.Container;
			container.Put(new TextFontAndColor
			{
				FontName = data.FontName,
				TextColor = data.TextColor
			});
		}
	}
}
