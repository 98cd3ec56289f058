using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FastVSL.Audio;
using FastVSL.Presentations;
using FastVSL.UI.Slides;
using UnityEngine;

namespace FastVSL.ExportVideo
{
	/// <summary>
	/// Builds the video's soundtrack: AudioMixer mixes every audio track of the timeline and the
	/// transition sound of every slide on it, each from its start time, into one file as long as
	/// the presentation. The mixing runs on a background thread while the coroutine waits.
	/// </summary>
	public class TimelineAudioGenerator : MonoBehaviour
	{
		public IEnumerator GenerateCoroutine(string outputPath, float length)
		{
			List<KeyValuePair<string, float>> files = Presentation.Current.AudioTracks.Items
				.Select(track => new KeyValuePair<string, float>(track.AudioIdentifier, track.BeginFrom))
				.Concat(SlidesManager.Instance.Collection.InstalledData.Where(slide => !string.IsNullOrEmpty(slide.TransitionAudioId))
					.Select(slide => new KeyValuePair<string, float>(slide.TransitionAudioId, slide.StartTime))).ToList();
			Task mixing = Task.Run(() => new AudioMixer().StartProcess(length, files, outputPath));
			while (!mixing.IsCompleted)
			{
				yield return null;
			}
			if (mixing.IsFaulted)
			{
				Debug.LogException(mixing.Exception);
			}
		}
	}
}
