using System;
using System.IO;

namespace FastVSL
{
	/// <summary>
	/// Both paths point to the installed ffmpeg and ffprobe in the folder the setting FASTVSL_FFMPEG_DIR names
	/// (without it, the ones on PATH) and are computed once, on first access.
	/// </summary>
	public static class FfmpegMain
	{
		private static readonly string _ffProbePath = InitializeFfprobePath();
		private static readonly string _ffMpegPath = InitializeFfmpegPath();

		public static string FfMpegPath => _ffMpegPath;

		public static string FfProbePath => _ffProbePath;

		private static string InitializeFfmpegPath()
		{
			return Path.Combine(Environment.GetEnvironmentVariable("FASTVSL_FFMPEG_DIR") ?? string.Empty, "ffmpeg");
		}

		private static string InitializeFfprobePath()
		{
			return Path.Combine(Environment.GetEnvironmentVariable("FASTVSL_FFMPEG_DIR") ?? string.Empty, "ffprobe");
		}
	}
}
