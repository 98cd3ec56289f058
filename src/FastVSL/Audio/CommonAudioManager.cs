/*
 * Loads audio clips for AudioFileDescription records through a lazily created shared instance,
 * reached by the static LoadStream and LoadNonStraem. Each load is cached in an AudioProxy per
 * key. A proxy queues callbacks until its clip exists and runs them once after the FileLoader task
 * finishes. The file is taken from the current presentation's library if it holds it, else from
 * the global library path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FastVSL.Models.Audio;
using FastVSL.Presentations;
using FastVSL.Utils;
using JetBrains.Annotations;
using Svelto.Tasks;
using UnityEngine;

namespace FastVSL.Audio
{
	public class CommonAudioManager
	{
		public const string DEFAULT_AUDIO_EXT = ".ogg";

		public CommonAudioManager()
		{
		}

		private static CommonAudioManager _instance;
		private static CommonAudioManager Instance { get { return _instance ?? (_instance = new CommonAudioManager()); } }

		private readonly IDictionary<string, AudioProxy> _audioProxies = new Dictionary<string, AudioProxy>();

		/// <summary>
		/// Load tasks and the success-path callback dispatch both run on this runner.
		/// </summary>
		private readonly IRunner _scheduler = new StaggeredMonoRunner("CommonAudioManagerSheduler", 1);

		public static void LoadStream([NotNull]AudioFileDescription description, [NotNull]Action<AudioItem> result)
		{
			Instance.LoadImpl(description, result, true);
		}

		public static void LoadNonStraem([NotNull]AudioFileDescription description, [NotNull]Action<AudioItem> result)
		{
			Instance.LoadImpl(description, result, false);
		}

		private void LoadImpl([NotNull]AudioFileDescription description, [NotNull]Action<AudioItem> result, bool isLoadStream)
		{
			// Uid "abc" gives key "Streamabc" when streaming and "abc" otherwise, so the two modes
			// load and cache separate clips.
			var key = isLoadStream
				          ? "Stream" + description.UniqueIdentifier
				          : description.UniqueIdentifier;
			// Proxies are only ever added here, so a loaded clip stays cached for the life of the
			// instance; a proxy whose load failed is replaced by a new load.
			if (_audioProxies.ContainsKey(key) && !_audioProxies[key].IsFailed)
			{
				_audioProxies[key].Subscribe(result);
			}
			else
			{
				var path = GetPath(description);
				var proxy = new AudioProxy(description, new Uri(path), _scheduler);
				// Subscribing before the task is scheduled ensures the callback is queued before
				// the load can finish.
				proxy.Subscribe(result);
				_audioProxies[key] = proxy;
				proxy.CreateTask(isLoadStream).ThreadSafeRunOnSchedule(_scheduler);
			}
		}

		private static string GetPath([NotNull]AudioFileDescription description)
		{
			var manager = Presentation.Current.AudioManager;
			return manager.Contains(description)
				       ? manager.GetPath(description)
				       : System.IO.Path.Combine(Configuration.AudioLibraryPath, description.UniqueIdentifier + DEFAULT_AUDIO_EXT);
		}

		private class AudioProxy
		{
			[NotNull]
			private readonly IRunner _scheduler;

			private AudioItem _audioItem;

			[CanBeNull]
			private Action<AudioItem> _subscription;

			public bool IsFailed { get; private set; }

			public AudioProxy([NotNull]AudioFileDescription description, [NotNull]Uri uri, [NotNull]IRunner scheduler)
			{
				_audioItem.AudioDescription = description;
				_audioItem.Path = uri;
				_scheduler = scheduler;
			}

			public void Subscribe(Action<AudioItem> subscription)
			{
				// Once the clip is set, new subscribers are called immediately; before that they
				// are queued in the multicast delegate.
				if (_audioItem.Clip != null)
				{
					subscription(_audioItem);
				}
				else
				{
					_subscription += subscription;
				}
			}

			public IEnumerator CreateTask(bool isLoadStream)
			{
				return FileLoader.CreateLoadFileTask(_audioItem.Path, www =>
					{
						_audioItem.Clip = www.GetAudioClip(false, isLoadStream);
						_audioItem.Clip.name = _audioItem.AudioDescription.Name;
						CallInMainThread().ThreadSafeRunOnSchedule(_scheduler);
					}, errorMessage =>
					{
						// After a failure, subscribers still receive the item, and Clip is never
						// assigned by this proxy.
						IsFailed = true;
						CallInMainThread().ThreadSafeRunOnSchedule(StandardSchedulers.multiThreadScheduler);
					});
			}

			private IEnumerator CallInMainThread()
			{
				if (_subscription == null)
				{
					yield break;
				}
				// The delegate is cleared before it is invoked, so each queued callback runs at
				// most once.
				var subscription = _subscription;
				_subscription = null;
				subscription(_audioItem);
				yield return null;
			}
		}
	}
}
