/*
 * Carries the paths, file names, length, frame rate, quality and metadata that the video exporter
 * reads; VideoCreator fills it in.
 */
using UnityEngine;

namespace FastVSL.ExportVideo
{
	public class VideoSettingsModel : IVideoSettingsModel, IMetadataModel
	{
		public VideoSettingsModel()
		{
		}

		public string Title { get; set; }
		public string Description { get; set; }
		public string Comment { get; set; }

		public string PathToFarmes { get; set; }

		public string FrameFileFormat { get; set; }

		public string PathToAudioTrack { get; set; }

		public string DestinationFolder { get; set; }

		public string OutputFileName { get; set; }

		public float PresentationLenght { get; set; }

		public float TargetFps { get; set; }

		public int VideoQuality { get; set; }

		/// <summary>
		/// Maps 0..1 onto 50..1 in reverse: 0 gives 50, 1 gives 1, and 0.5 gives RoundToInt(24.5) +
		/// 1 = 25; input outside 0..1 is not clamped.
		/// </summary>
		public void SetVideoQuality(float normalizedValue)
		{
			VideoQuality = Mathf.RoundToInt((1 - normalizedValue) * 49) + 1;
		}
	}
}
