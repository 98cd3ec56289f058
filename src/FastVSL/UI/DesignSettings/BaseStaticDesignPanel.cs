/*
 * Shows stored design templates as clickable cells and keeps them in step with
 * Configuration.MainStorage. Open rebuilds the cells from every TemplateBrief key and subscribes
 * two listeners: one adds or removes cells as briefs come and go, the other pushes textures into
 * cells whose PatternId matches. Close, also run from OnDestroy, unsubscribes both and destroys
 * the cells. The listeners collect matching cells first, then do their Unity work through
 * TaskUtil.RunInMainThread. Users can also import a JPEG or PNG file, which is then handed to the
 * background setup window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FastVSL.Core.Data;
using FastVSL.DesignTemplates;
using FastVSL.UI.Alerts;
using FastVSL.UI.FullScreenProgressbar;
using FastVSL.Utils;
using FastVSL.Utils.UI;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace FastVSL.UI.DesignSettings
{
	public abstract class BaseStaticDesignPanel : MonoBehaviour, IDesignPanel
	{
		[SerializeField]
		private FullScreenProgressbarController _activityIndicator;
		[SerializeField]
		private Transform _containerOfCells;
		[SerializeField]
		private CustomDesignCell _customPatternCellPrefab;
		[SerializeField]
		private PresetDesignCell _presetPatternCellPrefab;
		[SerializeField]
		private SetupBackgroundWindow _setupBackgroundWindow;

		/// <summary>
		/// Cells created by this panel and not yet destroyed. The field is readonly, and
		/// TextureListener holds this same list, so its lookups see the current cells.
		/// </summary>
		private readonly List<BaseDesignCell> _cellList = new List<BaseDesignCell>();

		/// <summary>
		/// Created on the first Open and reused after that, so Close unsubscribes the same
		/// instances that were subscribed.
		/// </summary>
		private IContainerListener _templateBriefListener;
		private IContainerListener _textureListener;

		/// <summary>
		/// Set only by OnCellSelected and null until a cell is clicked; DesignSettingsWindow checks
		/// it before going to the next step.
		/// </summary>
		public BaseDesignCell SelectedCell { get; private set; }

		/// <summary>
		/// Open clears the existing cells before calling this, so repeated opens do not duplicate
		/// cells.
		/// </summary>
		private void AddTemplates()
		{
			var storage = Configuration.MainStorage;
			foreach (var key in storage.Query<TemplateBrief>())
			{
				CreateViewCell(storage.Get<TemplateBrief>(key), key);
			}
		}

		/// <summary>
		/// Only image and preset briefs get a cell, and only image cells get the delete callback.
		/// Solid, gradient and kinetic briefs are skipped without error, and any other type throws.
		/// </summary>
		protected virtual void CreateViewCell(TemplateBrief forPattern, string withId)
		{
			Transform positionToSort = null;
			switch (forPattern.Type)
			{
				case PatternType.Image:
					var customPatternCell = Instantiate(_customPatternCellPrefab, _containerOfCells);
					customPatternCell.OnClickCell.AddListener(OnCellSelected);
					customPatternCell.OnDeletePattern = RemoveItem;
					customPatternCell.Configure(withId, forPattern.Name);
					positionToSort = customPatternCell.transform;
					_cellList.Add(customPatternCell);
					break;
				case PatternType.Preset:
					var presetPatternCell = Instantiate(_presetPatternCellPrefab, _containerOfCells);
					presetPatternCell.OnClickCell.AddListener(OnCellSelected);
					presetPatternCell.Configure(withId, forPattern.Name);
					positionToSort = presetPatternCell.transform;
					_cellList.Add(presetPatternCell);
					break;
				case PatternType.Solid:
					break;
				case PatternType.Gradient:
					break;
				case PatternType.Kinetic:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			// Runs after each insertion. The comparison keeps a transform at sibling index 0 first
			// and otherwise orders by ordinal name, e.g. "Beach" before "city" because 'B' (66) is
			// below 'c' (99).
			if (positionToSort != null)
			{
				TransformExtend.Sort(positionToSort,
					(first, second) =>
					{
						return first.GetSiblingIndex() == 0 ? -1 :
							string.CompareOrdinal(first.name, second.name);
					});
			}
		}

		/// <summary>
		/// Removes the brief, the v2 template and the texture stored under the key, on the main
		/// thread. The cell is not destroyed here; that is left to
		/// TemplateBriefListener.ObjectWasRemoved, which Open subscribes to TemplateBrief changes.
		/// </summary>
		private static void RemoveItem(string withKey)
		{
			TaskUtil.RunInMainThread(delegate
			{
				var storage = Configuration.MainStorage;
				storage.Remove<TemplateBrief>(withKey);
				storage.Remove<DesignTemplates.v2.DesignTemplate>(withKey);
				storage.Remove<Texture2D>(withKey);
			});
		}

		/// <summary>
		/// The cell leaves the list before it is destroyed, so later listener lookups no longer
		/// match it.
		/// </summary>
		protected virtual void RemoveCell(BaseDesignCell cell)
		{
			var cellObject = cell.gameObject;
			_cellList.Remove(cell);
			Destroy(cellObject);
		}

		/// <summary>
		/// A previously selected solid-color or gradient cell has its template removed from main
		/// storage under its PatternId before the new cell replaces it. Other cell types leave
		/// storage untouched.
		/// </summary>
		[UsedImplicitly]
		public virtual void OnCellSelected(BaseDesignCell cell)
		{
			if (SelectedCell != null)
			{
				if (SelectedCell is SolidColorPatternCell)
				{
					Configuration.MainStorage.Remove<string, DesignTemplates.v2.DesignTemplate>(SelectedCell.PatternId);
				}
				else if (SelectedCell is GradientPatternCell)
				{
					Configuration.MainStorage.Remove<string, DesignTemplates.v2.DesignTemplate>(SelectedCell.PatternId);
				}
			}
			SelectedCell = cell;
		}

		[UsedImplicitly]
		public void SelectImageForNewCustomPattern()
		{
			EventSystem.current.SetSelectedGameObject(null);
			var directory = System.IO.Path.GetDirectoryName(PlayerPrefs.GetString("MediaLibraryLastLoadedImagePath", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)));
			// Opens a single-file dialog. An empty result or an empty first path imports nothing.
			var paths = SFB.StandaloneFileBrowser.OpenFilePanel("Select image", directory, Constants.MediaLibraryFileTypeFilter, false);
			if (paths.Length < 1)
			{
				return;
			}

			var path = paths[0];
			if (!string.IsNullOrEmpty(path))
			{
				ImportImage(path);
			}
		}

		private void ImportImage(string filePath)
		{
			// Extensions are compared without regard to case, so "photo.JPG" passes. "photo.gif",
			// or a path with no extension, shows an alert instead.
			var extenstion = System.IO.Path.GetExtension(filePath);
			if (extenstion == null || (!extenstion.Equals(".jpg",    StringComparison.OrdinalIgnoreCase) &&
			                           !extenstion.Equals(".png", StringComparison.OrdinalIgnoreCase) &&
			                           !extenstion.Equals(".jpeg", StringComparison.OrdinalIgnoreCase)))
			{
				Alert.Build(AlertType.Simple)
					.SetTitle("Import Error!")
					.SetText("Invalid file format.")
					.Display();
				return;
			}

			if (!System.IO.File.Exists(filePath))
			{
				Alert.Build(AlertType.Simple).SetTitle("Import Error!")
					.SetText("File not found.")
					.Display();
				return;
			}

			// The directory is saved only after both checks pass, so a rejected file does not
			// change where the next dialog opens.
			PlayerPrefs.SetString("MediaLibraryLastLoadedImagePath", System.IO.Path.GetDirectoryName(filePath));
			if (_activityIndicator != null)
			{
				_activityIndicator.Show(true);
				_activityIndicator.SetTranslucent(true);
			}

			var fileName = System.IO.Path.GetFileNameWithoutExtension(filePath);
			// On success, the new object id goes to the background setup window under the file's
			// name. On failure, the error message is shown. Both callbacks hide the indicator if
			// it is set.
			ImageTools.ImportImage(Configuration.MainStorage, new Uri(filePath), (oid, thumbnailId) =>
				{
					_setupBackgroundWindow.OpenAndAddImage(oid, fileName, _ => { });

					if (_activityIndicator != null)
					{
						_activityIndicator.Show(false);
					}
				}, message =>
				{
					Alert.ShowErrorMessage(message);
					if (_activityIndicator != null)
					{
						_activityIndicator.Show(false);
					}
				}, false);
		}

		/// <summary>
		/// Unsubscribes the storage listeners even when the panel is destroyed while still open.
		/// </summary>
		private void OnDestroy()
		{
			Close();
		}

		#region IDesignsPanel implementation

		public virtual void Open()
		{
			ClearCellContainer();
			AddTemplates();
			_templateBriefListener = _templateBriefListener ?? new TemplateBriefListener(this);
			_textureListener = _textureListener ?? new TextureListener(_cellList);
			var subscriberManager = Configuration.MainStorage.SubscriberManager;
			subscriberManager.Subscribe<TemplateBrief>(_templateBriefListener);
			subscriberManager.Subscribe<Texture2D>(_textureListener);
		}

		public virtual void Close()
		{
			var subscriberManager = Configuration.MainStorage.SubscriberManager;
			// The listeners are still null if Open never ran.
			if (_templateBriefListener != null)
			{
				subscriberManager.Unsubcribe<TemplateBrief>(_templateBriefListener);
			}

			if (_textureListener != null)
			{
				subscriberManager.Unsubcribe<Texture2D>(_textureListener);
			}

			ClearCellContainer();
		}

		#endregion

		private void ClearCellContainer()
		{
			foreach (var design in _cellList)
			{
				Destroy(design.gameObject);
			}

			_cellList.Clear();
		}

		#region Inner class

		/// <summary>
		/// Holds a back-reference so nested listeners can reach the panel's private cell list and
		/// methods.
		/// </summary>
		private class InnerListenner : BasicContainerListener
		{
			protected InnerListenner(BaseStaticDesignPanel parrent)
			{
				Parrent = parrent;
			}

			protected BaseStaticDesignPanel Parrent { get; private set; }
		}
		
		private class TemplateBriefListener : InnerListenner
		{
			public TemplateBriefListener(BaseStaticDesignPanel parrent) : base(parrent)
			{
			}

			/// <summary>
			/// The key is converted to a string to match PatternId, and the cell is built on the
			/// main thread.
			/// </summary>
			public override void ObjectWasAdded<TKey, TValue>(object sender, TKey key, TValue value)
			{
				if (key == null)
					return;

				var keyValue = (key as string) ?? key.ToString();
				TaskUtil.RunInMainThread(() => Parrent.CreateViewCell(value as TemplateBrief, keyValue));
			}

			public override void ObjectWasRemoved<TKey>(object sender, TKey key, Type type)
			{
				if (key == null)
					return;

				var keyValue = (key as string) ?? key.ToString();
				// Matching cells are collected now, before the main-thread work runs. Unity's null
				// check then skips a panel or cell that was destroyed in between, for example by
				// Close.
				var cells = Parrent._cellList.Where(cell => keyValue.Equals(cell.PatternId)).ToArray();
				TaskUtil.RunInMainThread(() =>
				{
					if (Parrent == null)
						return;
					foreach (var cell in cells)
					{
						if (cell == null)
							continue;
						Parrent.RemoveCell(cell);
					}
				});
			}
		}
		
		/// <summary>
		/// Sets the thumbnail on every cell whose PatternId equals the key of a newly added
		/// texture. It does not handle removals.
		/// </summary>
		internal class TextureListener : BasicContainerListener
		{
			[NotNull]
			private readonly IEnumerable<BaseDesignCell> _cellList;

			public TextureListener([NotNull] IEnumerable<BaseDesignCell> cells)
			{
				_cellList = cells;
			}

			public override void ObjectWasAdded<TKey, TValue>(object sender, TKey key, TValue value)
			{
				if (key == null)
					return;

				var keyValue = (key as string) ?? key.ToString();
				var cellListToUpdate = _cellList.Where(cell => string.Equals(keyValue, cell.PatternId)).ToArray();
				TaskUtil.RunInMainThread(() =>
				{
					foreach (var cell in cellListToUpdate)
					{
						if (cell == null)
							continue;
						cell.SetThumbnail(value as Texture2D);
					}
				});
			}
		}
		#endregion
	}
}
