using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

namespace FastVSL.ExportVideo
{
	/// <summary>
	/// Encodes the numbered frames and the audio track into an H.264/AAC MP4 with ffmpeg. ffmpeg runs
	/// as its own process while the coroutine waits for it one frame at a time, so a stop request
	/// can end it midway.
	/// </summary>
	public class ExporterToMP4 : IVideoExporter
	{
		private Process _process;
		private bool _isStopRequested;

		public string FileExtension
		{
			get { return ".mp4"; }
		}

		public IEnumerator ExportVideo(IVideoSettingsModel settings, UnityAction<string> onSuccess, UnityAction<string> onFail)
		{
			string outputPath = Path.Combine(settings.DestinationFolder, settings.OutputFileName + FileExtension);
			var arguments = new List<string>
			{
				"-y", "-nostdin", "-loglevel", "error",
				"-framerate", settings.TargetFps.ToString(CultureInfo.InvariantCulture),
				"-i", Path.Combine(settings.PathToFarmes, settings.FrameFileFormat)
			};
			bool hasAudio = File.Exists(settings.PathToAudioTrack);
			if (hasAudio)
			{
				arguments.AddRange(new[] {"-i", settings.PathToAudioTrack, "-c:a", "aac", "-b:a", "192k"});
			}
			// The last frame lies at or past the end, so the length cuts the video to the presentation.
			arguments.AddRange(new[]
			{
				"-t", settings.PresentationLenght.ToString(CultureInfo.InvariantCulture),
				"-c:v", "libx264", "-pix_fmt", "yuv420p", "-crf", settings.VideoQuality.ToString(CultureInfo.InvariantCulture)
			});
			var metadata = settings as IMetadataModel;
			if (metadata != null)
			{
				arguments.AddRange(new[]
				{
					"-metadata", "title=" + metadata.Title, "-metadata", "description=" + metadata.Description,
					"-metadata", "comment=" + metadata.Comment
				});
			}
			arguments.Add(outputPath);

			var info = new ProcessStartInfo(FfmpegMain.FfMpegPath)
			{
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardError = true
			};
			arguments.ForEach(info.ArgumentList.Add);
			var errors = new StringBuilder();
			_process = new Process {StartInfo = info};
			_process.ErrorDataReceived += (sender, e) =>
			{
				lock (errors)
				{
					errors.AppendLine(e.Data);
				}
			};
			try
			{
				_process.Start();
				_process.BeginErrorReadLine();
			}
			catch (Exception exception)
			{
				_process = null;
				onFail("Video encoding could not start: " + exception.Message);
				yield break;
			}

			while (!_process.HasExited)
			{
				yield return null;
			}
			// Waits for the end of the error output too.
			_process.WaitForExit();
			int exitCode = _process.ExitCode;
			_process.Dispose();
			_process = null;

			if (_isStopRequested || exitCode != 0)
			{
				if (File.Exists(outputPath))
				{
					File.Delete(outputPath);
				}
				if (!_isStopRequested)
				{
					string message;
					lock (errors)
					{
						message = errors.ToString().Trim();
					}
					Debug.LogError("ffmpeg exited with code " + exitCode + ": " + message);
					onFail("Video encoding failed: " + message);
				}
				yield break;
			}
			onSuccess(outputPath);
		}

		public void RequestStopExport()
		{
			_isStopRequested = true;
			if (_process != null)
			{
				try
				{
					_process.Kill();
				}
				catch (InvalidOperationException)
				{
					// It has exited already.
				}
			}
		}
	}
}
