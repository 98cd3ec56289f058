/*
 * Imports audio files into a per-manager library folder and keeps a container of
 * AudioFileDescription records keyed by UniqueIdentifier. Import hashes the source with
 * FileLoader.ComputeMd5Hash to get the uid, converts non-ogg input to a temporary ogg, then hands
 * off to ImportOgg. ImportOgg copies the file into RootPath as "<uid>.ogg" and lets the subclass's
 * AddFile decide which description to record. Add and Remove update the container and then notify
 * registered listeners, while subclasses supply RootPath and AddFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FastVSL.Core.Data;
using FastVSL.Models.Audio;
using FastVSL.Utils;
using JetBrains.Annotations;
using UnityEngine;

namespace FastVSL.Audio
{
	public abstract class BaseAudioManager : IAudioManager
	{
		protected BaseAudioManager([NotNull]IContainer container)
		{
			Container = container;
		}

		[NotNull] protected IContainer Container { get; private set; }

		/// <summary>
		/// A listener added twice is notified twice, and null entries are skipped when notifying.
		/// </summary>
		private readonly List<IAudioManagerListener> _listeners = new List<IAudioManagerListener>();
		private List<IAudioManagerListener> Listeners { get { return _listeners; } }

		/// <summary>
		/// Initiate the asset import process from a local device.
		/// </summary>
		/// <param name="uri">The path to the resource.</param>
		/// <param name="name">Asset name</param>
		public void Import(Uri uri, Action<AudioFileDescription, Exception> operationResult, string name = null)
		{
			// AbsolutePath is percent-escaped, so it is unescaped to get a usable file path; for
			// example "My%20Song.ogg" becomes "My Song.ogg".
			var localPath = WWW.UnEscapeURL(uri.AbsolutePath);
			// Only file URIs are checked for existence; other schemes go straight to hashing.
			if (uri.IsFile && !File.Exists(localPath))
			{
				operationResult(null, new FileNotFoundException("Incorrect file path", uri.AbsolutePath));
				return;
			}
			if (name == null)
			{
				// For example "/music/track.mp3" gives the name "track".
				name = Path.GetFileNameWithoutExtension(localPath);
			}

			var rootPath = RootPath;
			if (!Directory.Exists(rootPath))
			{
				Directory.CreateDirectory(rootPath);
			}

			// The uid is the MD5 of the content, so the same content imported twice gets the same
			// uid and the same stored file name.
			FileLoader.ComputeMd5Hash(uri, (uid, error) =>
				{
					if (uid == null)
					{
						operationResult(null, error);
						return;
					}

					// This is a substring test on the whole path, so a path containing ".ogg"
					// anywhere skips conversion.
					if (localPath.Contains(CommonAudioManager.DEFAULT_AUDIO_EXT))
					{
						ImportOgg(uid, uri, operationResult, name);
					}
					else
					{
						// Each conversion writes to a temporary path of its own, which ImportOgg
						// then copies into RootPath, so imports at the same time keep their files apart.
						var convertedUri = new Uri(Path.Combine(Path.GetTempPath(), "converted_file_" + Guid.NewGuid().ToString("N") + CommonAudioManager.DEFAULT_AUDIO_EXT));
						AudioConverter.Instance.Convert(localPath, WWW.UnEscapeURL(convertedUri.AbsolutePath),
							(result, value) =>
							{
								if (result)
								{
									ImportOgg(uid, convertedUri, operationResult, name);
									// ImportOgg copies synchronously, so the temporary converted
									// file is no longer needed once it returns.
									File.Delete(WWW.UnEscapeURL(convertedUri.AbsolutePath));
								}
								else
								{
									operationResult(null, new ApplicationException(value));
								}
							});
					}
				});
		}

		private void ImportOgg(string uid, Uri uri, Action<AudioFileDescription, Exception> operationResult, string name = null)
		{
			var localPath = WWW.UnEscapeURL(uri.AbsolutePath);
			// The check is repeated because ImportOgg can also be reached with the converted
			// file's URI.
			if (!localPath.Contains(CommonAudioManager.DEFAULT_AUDIO_EXT))
			{
				operationResult(null, new IOException("Only ogg files can be imported"));
				return;
			}

			if (uri.IsFile && !File.Exists(localPath))
			{
				operationResult(null, new FileNotFoundException("Incorrect file path", uri.AbsolutePath));
				return;
			}
			if (name == null)
			{
				name = Path.GetFileNameWithoutExtension(localPath);
			}

			var rootPath = RootPath;
			if (!Directory.Exists(rootPath))
			{
				Directory.CreateDirectory(rootPath);
			}

			// An existing description means "<uid>.ogg" was stored earlier, so the copy is
			// skipped; otherwise any stale file at the destination is overwritten.
			var result = GetAudioDescription(uid);
			if (result == null)
			{
				var dest = Path.Combine(rootPath, uid + CommonAudioManager.DEFAULT_AUDIO_EXT);
				File.Copy(localPath, dest, true);
			}
			// AddFile receives either null or the existing record and returns the description
			// reported to the caller.
			result = AddFile(result, uid, name);

			operationResult(result, null);
		}

		/// <summary>
		/// Get the audio track description by its uid
		/// </summary>
		/// <param name="uid">Asset file uid.</param>
		[CanBeNull]
		public AudioFileDescription GetAudioDescription(string uid)
		{
			return (Container.Contains<AudioFileDescription>(uid) == false)
				       ? null
				       : Container.Get<AudioFileDescription>(uid);
		}

		/// <summary>
		/// Get the path by asset
		/// </summary>
		/// <param name="desc">track asset .</param>
		public string GetPath(AudioFileDescription desc)
		{
			// The path comes from the uid, not the display name; uid "abc" maps to
			// RootPath/abc.ogg.
			return Path.Combine(RootPath, desc.UniqueIdentifier + CommonAudioManager.DEFAULT_AUDIO_EXT);
		}

		/// <summary>
		/// add track to archive
		/// </summary>
		/// <param name="item">track asset .</param>
		public virtual void Add(AudioFileDescription item)
		{
			Container.Put(item, item.UniqueIdentifier);
			Listeners.ForEach(listener =>
				{
					if (listener != null) listener.DidAdd(this, item);
				});
		}

		public virtual void Remove(AudioFileDescription item)
		{
			// The container entry goes first, then the file if present, and listeners are told
			// last.
			Container.Remove<AudioFileDescription>(item.UniqueIdentifier);

			var path = GetPath(item);
			if (File.Exists(path))
			{
				File.Delete(path);
			}
		
			Listeners.ForEach(listener =>
				{
					if (listener != null) listener.DidRemove(this, item);
				});
		}
       
		/// <summary>
		/// Get a list of all records of the audio track
		/// </summary>
		public IEnumerable<AudioFileDescription> GetAllDescriptions()
		{
			// Query yields ids, and each is looked up again to get its description.
			return Container.Query<AudioFileDescription>().Select(id => Container.Get<AudioFileDescription>(id));
		}

		protected abstract string RootPath { get; }

		protected abstract AudioFileDescription AddFile(AudioFileDescription result, string uid, string name);

		public void AddListener(IAudioManagerListener listener)
		{
			Listeners.Add(listener);
		}

		public void RemoveListener(IAudioManagerListener listener)
		{
			Listeners.Remove(listener);
		}
	}
}
