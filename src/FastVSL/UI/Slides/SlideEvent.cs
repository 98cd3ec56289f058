/*
 * Collects the changes from one batch of slide operations. Each Did* method sets flags in a bool
 * array indexed by EventType and adds affected slides to lists created on first use. The list
 * controller reads the flags and lists through the getters. Installing and uninstalling the same
 * slide within a batch cancel each other in the lists, and both record ids whose duration changed.
 * Cleanup resets everything so the instance can hold the next batch, and HasChanges reports
 * whether any flag is set.
 */
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

namespace FastVSL.UI.Slides {
	public class SlideEvent {
		/// <summary>
		/// One flag per EventType member; Count only sizes the array.
		/// </summary>
		private readonly bool[]                      _flags = new bool[(uint) EventType.Count];
		/// <summary>
		/// Each list stays null until its first entry, so its getter returns null when that change
		/// did not happen.
		/// </summary>
		[CanBeNull] private IList<SlideData>         _insertedSlides;
		[CanBeNull] private IList<SlideData>         _removedSlides;
		[CanBeNull] private IList<SlideData>         _installedSlides;
		[CanBeNull] private IList<SlideData>         _uninstalledSlides;
		[CanBeNull] private IList<SlideData>         _updatedSlides;
		[CanBeNull] private HashSet<string>          _listOfIdOfSlidesWithChangedDuration;

		private enum EventType : uint {
			SlideAdded,
			SlideRemoved,
			SlideInserted,
			SlideUpdated,
			SlideMoved,
			InstalledSlideMoved,
			SlideInstalled,
			SlideUninstalled,
			SlideBecameSelected,

			Count
		}

		public bool IsSlideAdded {
			get { return _flags[(int) EventType.SlideAdded]; }
		}

		public bool IsSlideRemoved {
			get { return _flags[(int) EventType.SlideRemoved]; }
		}

		public bool IsSlideInserted {
			get { return _flags[(int) EventType.SlideInserted]; }
		}

		/// <summary>
		/// True when a cell's shown content may differ: after an update, move, install or
		/// uninstall.
		/// </summary>
		public bool IsCountentOfSlideChanged {
			get {
				return _flags[(int) EventType.SlideUpdated] || _flags[(int) EventType.SlideMoved] ||
					   _flags[(int) EventType.SlideInstalled] || _flags[(int) EventType.SlideUninstalled];
			}
		}

		/// <summary>
		/// True when the set or order of on-timeline slides changed.
		/// </summary>
		public bool IsInstalledListChanged {
			get {
				return _flags[(int) EventType.SlideInstalled] || _flags[(int) EventType.SlideUninstalled] ||
					   _flags[(int) EventType.InstalledSlideMoved];
			}
		}

		public bool IsSlideUpdated {
			get { return _flags[(int) EventType.SlideUpdated]; }
		}

		public bool IsSlideBecameSelected {
			get { return _flags[(int) EventType.SlideBecameSelected]; }
		}

		[CanBeNull] public string CurrentIndentifier { get; private set; }

		[CanBeNull]
		public IEnumerable<SlideData> ListOfRemovedSlides {
			get { return _removedSlides; }
		}

		[CanBeNull]
		public IEnumerable<SlideData> ListOfInsertedSlides {
			get { return _insertedSlides; }
		}

		[CanBeNull]
		public IEnumerable<SlideData> ListOfInstalledSlides {
			get { return _installedSlides; }
		}

		[CanBeNull]
		public IEnumerable<SlideData> ListOfUninstalledSlides {
			get { return _uninstalledSlides; }
		}

		[CanBeNull]
		public IEnumerable<SlideData> ListOfUpdatedSlides {
			get { return _updatedSlides; }
		}

		public HashSet<string> ListOfIdOfSlidesWithChangedDuration {
			get {
				return _listOfIdOfSlidesWithChangedDuration;
			}
		}

		/// <summary>
		/// Only flags are set; the list controller reacts to an add by re-reading the collection
		/// count.
		/// </summary>
		public void DidAdd([NotNull] SlideData data) {
			_flags[(int) EventType.SlideAdded] = true;
			if (data.IsOnTimeline) {
				_flags[(int) EventType.SlideInstalled] = true;
			}
		}

		/// <summary>
		/// An empty array sets nothing; the Installed flag is set only if at least one slide is on
		/// the timeline.
		/// </summary>
		public void DidAdd([NotNull] SlideData[] datas) {
			if (datas.Length <= 0) {
				return;
			}

			_flags[(int) EventType.SlideAdded] = true;
			if (datas.Any(slideData => slideData.IsOnTimeline) == false) {
				return;
			}

			_flags[(int) EventType.SlideInstalled] = true;
		}

		/// <summary>
		/// A removed on-timeline slide also sets the Uninstalled flag but is not added to the
		/// uninstalled list.
		/// </summary>
		public void DidRemove([NotNull] SlideData data) {
			_flags[(int) EventType.SlideRemoved] = true;
			if (_removedSlides == null) {
				_removedSlides = new List<SlideData>();
			}
			_removedSlides.Add(data);
			if (data.IsOnTimeline) {
				_flags[(int)EventType.SlideUninstalled] = true;
			}
		}

		public void DidInsert([NotNull] SlideData data) {
			_flags[(int) EventType.SlideInserted] = true;
			if (_insertedSlides == null) {
				_insertedSlides = new List<SlideData>();
			}
			_insertedSlides.Add(data);
			if (data.IsOnTimeline) {
				_flags[(int) EventType.SlideInstalled] = true;
			}
		}

		/// <summary>
		/// Each slide is stored once, compared with ==; null is accepted and stored as an entry.
		/// </summary>
		public void DidUpdate([CanBeNull] SlideData data) {
			_flags[(int) EventType.SlideUpdated] = true;
			if (_updatedSlides == null) {
				_updatedSlides = new List<SlideData>();
			}

			if (_updatedSlides.Any(entity => entity == data)) {
				return;
			}

			_updatedSlides.Add(data);
		}

		/// <summary>
		/// Only flags are recorded; a move of an on-timeline slide also marks the installed list as
		/// changed.
		/// </summary>
		public void DidMove([NotNull] SlideData data, int fromIndex, int toIndex) {
			_flags[(int) EventType.SlideMoved] = true;

			if (data.IsOnTimeline) {
				_flags[(int) EventType.InstalledSlideMoved] = true;
			}
		}

		/// <summary>
		/// Repeated installs of one slide return early. A slide uninstalled earlier in the batch
		/// leaves the uninstalled list, so uninstall then install leaves it only as installed. The
		/// ids of both data and prevData are marked as duration changed, so prevData must not be
		/// null.
		/// </summary>
		public void DidInstall([NotNull] SlideData data, SlideData prevData) {
			_flags[(int) EventType.SlideInstalled] = true;
			if (_installedSlides == null) {
				_installedSlides = new List<SlideData>();
			}

			if (_installedSlides.Contains(data)) {
				return;
			}

			if ((_uninstalledSlides != null) && _uninstalledSlides.Contains(data)) {
				_uninstalledSlides.Remove(data);
			}

			if (_listOfIdOfSlidesWithChangedDuration == null) {
				_listOfIdOfSlidesWithChangedDuration = new HashSet<string>();
			}

			_listOfIdOfSlidesWithChangedDuration.Add(data.Id);
			_listOfIdOfSlidesWithChangedDuration.Add(prevData.Id);

			_installedSlides.Add(data);
		}

		/// <summary>
		/// Mirrors DidInstall, but only prevData's id is marked as duration changed.
		/// </summary>
		public void DidUninstall([NotNull] SlideData data, SlideData prevData) {
			_flags[(int) EventType.SlideUninstalled] = true;
			if (_uninstalledSlides == null) {
				_uninstalledSlides = new List<SlideData>();
			}

			if (_uninstalledSlides.Contains(data)) {
				return;
			}

			if ((_installedSlides != null) && _installedSlides.Contains(data)) {
				_installedSlides.Remove(data);
			}

			if (_listOfIdOfSlidesWithChangedDuration == null) {
				_listOfIdOfSlidesWithChangedDuration = new HashSet<string>();
			}

			_listOfIdOfSlidesWithChangedDuration.Add(prevData.Id);

			_uninstalledSlides.Add(data);
		}

		/// <summary>
		/// Stores the new id; OnSlideEvent uses it to mark that slide's controller as changed.
		/// </summary>
		public void DidSelect([NotNull] string id, [NotNull] string prevSlideId) {
			_flags[(int) EventType.SlideBecameSelected] = true;
			CurrentIndentifier = id;
		}

		public bool HasChanges() {
			return _flags.Contains(true);
		}

		/// <summary>
		/// Resets flags and drops all lists, so the next batch starts empty.
		/// </summary>
		public void Cleanup() {
			for (var i = 0; i < _flags.Length; i++) {
				_flags[i] = false;
			}

			CurrentIndentifier = null;
			_removedSlides = null;
			_insertedSlides = null;
			_installedSlides = null;
			_uninstalledSlides = null;
			_updatedSlides = null;
			_listOfIdOfSlidesWithChangedDuration = null;
		}
	}
}
