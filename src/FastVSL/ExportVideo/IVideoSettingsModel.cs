namespace FastVSL.ExportVideo
{
	/// <summary>
	/// What an exporter needs to encode the rendered frames and the audio track into a video file.
	/// </summary>
	public interface IVideoSettingsModel
	{
		string PathToFarmes { get; }
		string FrameFileFormat { get; }
		string PathToAudioTrack { get; }
		string DestinationFolder { get; }
		string OutputFileName { get; }
		float PresentationLenght { get; }
		float TargetFps { get; }
		/// <summary>
		/// 1 (best) to 50 (smallest file).
		/// </summary>
		int VideoQuality { get; }
		void SetVideoQuality(float normalizedValue);
	}
}
