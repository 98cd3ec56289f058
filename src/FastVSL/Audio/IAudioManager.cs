using System;
using System.Collections.Generic;
using FastVSL.Models.Audio;
using UnityEngine;

namespace FastVSL.Audio
{
	/// <summary>
	/// An audio library: imports files, keeps their descriptions and tells listeners of changes.
	/// </summary>
	public interface IAudioManager
	{
		void Import(Uri uri, Action<AudioFileDescription, Exception> operationResult, string name = null);
		string GetPath(AudioFileDescription desc);
		void Remove(AudioFileDescription item);
		IEnumerable<AudioFileDescription> GetAllDescriptions();
		void AddListener(IAudioManagerListener listener);
		void RemoveListener(IAudioManagerListener listener);
	}

	public interface IAudioManagerListener
	{
		void DidAdd(IAudioManager manager, AudioFileDescription audioDesc);
		void DidRemove(IAudioManager manager, AudioFileDescription audioDesc);
	}

	/// <summary>
	/// A loaded clip with the description and file it came from.
	/// </summary>
	public struct AudioItem
	{
		public AudioFileDescription AudioDescription;
		public Uri Path;
		public AudioClip Clip;
	}
}
