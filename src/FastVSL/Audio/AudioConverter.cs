/*
 * Runs ffmpeg as a hidden child process, either to re-encode one file's audio with libvorbis or to
 * concatenate several sources into one output. A lazily created singleton captures the ffmpeg path
 * once. Each entry point builds a command line and schedules a task on the multithread scheduler.
 * The task deletes any old output, starts ffmpeg, polls until it exits, and reports through the
 * callback on the coroutine scheduler. The callback receives true with the output path, or false
 * with a message.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using FastVSL.Internationalization;
using JetBrains.Annotations;
using Svelto.Tasks;
using Svelto.Tasks.Enumerators;
using UnityEngine;
using UnityEngine.Events;

namespace FastVSL.Audio
{
    public class AudioConverter
    {
		private static AudioConverter _instance;
        
		private readonly string _ffmpegPath;
        
		AudioConverter()
        {
			_ffmpegPath = FfmpegMain.FfMpegPath;
        }

		public static AudioConverter Instance
        {
			get { return _instance ?? (_instance = new AudioConverter()); }
        }

		public void Convert(string sourceAudioPath, string finalAudioPath, UnityAction<bool, string> callback)
		{
			// -map 0:a keeps only the input's audio streams, and -q:a 4 sets the Vorbis quality
			// level.
			var arguments = "-i \"" + EscapeArgument(sourceAudioPath) + "\" -map 0:a -c:a libvorbis -q:a 4 \"" + EscapeArgument(finalAudioPath) + "\"";
			try
			{
				var ffmpegProcess = new Process
				{
					StartInfo =
					{
						FileName = _ffmpegPath,
						Arguments = arguments,
						UseShellExecute = false,
						CreateNoWindow = true,
						Verb = "runas",
						RedirectStandardError = true
					}
				};

				TaskRunner.Instance.RunOnSchedule(StandardSchedulers.multiThreadScheduler, StartProcessEnumerator(ffmpegProcess, finalAudioPath, callback));
			}
			catch (Exception exception)
			{
				// Errors from building or scheduling the process are reported through the callback
				// instead of being thrown.
				callback.Invoke(false, exception.Message); 
			}
		}

		public void Join(string[] sourceAudioPaths, string finalAudioPath, string filterSecondPart, UnityAction<bool, string> callback)
		{
			string sourceAudioPathFormatted = string.Empty;

			string filterFirstPart = string.Empty;
			string filterThirdPart = "concat=n={0}:v=0:a=1[a]";

			// n counts every '[' in filterSecondPart, so each bracketed label counts once. For
			// example, "[a0][a2]" gives concat=n=2:v=0:a=1[a].
			var concatFilter = string.Format(filterThirdPart, filterSecondPart.Count(character => character == '['));
			var inputIndex = 0;
			for (var i = 0; i < sourceAudioPaths.Length; i++)
			{
				// Only sources named in filterSecondPart become inputs, renumbered by inputIndex. Paths
				// 0,1,2 with "[a0][a2]" give "[0:a]afifo[a0];[1:a]afifo[a2];".
				if (!filterSecondPart.Contains(string.Format("[a{0}]", i)))
				{
                    continue;
				}

				sourceAudioPathFormatted += string.Format("-i \"{0}\" ", EscapeArgument(sourceAudioPaths[i]));
				filterFirstPart += string.Format("[{0}:a]afifo[a{1}];", inputIndex, i);

				inputIndex++;
			}

			// The whole graph is quoted as one argument: the afifo chains for the inputs, then the
			// caller's labels, then concat writing [a], which -map selects.
			var filterComplex = string.Format("\"{0}{1}{2}\"", filterFirstPart, filterSecondPart, concatFilter);
			var arguments = string.Format(" -y {0} -filter_complex {1} -map \"[a]\" \"{2}\"", sourceAudioPathFormatted, filterComplex, EscapeArgument(finalAudioPath));

			UnityEngine.Debug.Log(arguments);

			try
			{
				var ffmpegProcess = new Process
				{
					StartInfo =
					{
						FileName = _ffmpegPath,
						Arguments = arguments,
						UseShellExecute = false,
						CreateNoWindow = true,
						Verb = "runas",
						RedirectStandardError = true
					}
				};

				TaskRunner.Instance.RunOnSchedule(StandardSchedulers.multiThreadScheduler, StartProcessEnumerator(ffmpegProcess, finalAudioPath, callback));
			}
			catch (Exception exception)
			{
				callback.Invoke(false, exception.Message);
			}

		}

		/// <summary>
		/// Only double quotes are backslash-escaped, which keeps paths inside their quoted
		/// arguments; null is returned unchanged.
		/// </summary>
		private static string EscapeArgument(string value)
		{
			return value == null ? value : value.Replace("\"", "\\\"");
		}

		private static IEnumerator StartProcessEnumerator([NotNull] Process ffmpegProcess, [NotNull] string finalAudioPath, [NotNull] UnityAction<bool, string> callback)
		{
			// Yields once before any file or process work starts.
			yield return null;

			// The old output is deleted first, so a failed run leaves no earlier file at that
			// path. A failure to delete it or to start ffmpeg is reported through the callback.
			Exception failure = null;
			try
			{
				if (File.Exists(finalAudioPath))
				{
					File.Delete(finalAudioPath);
				}

				ffmpegProcess.Start();
			}
			catch (Exception exception)
			{
				failure = exception;
			}

			if (failure != null)
			{
				yield return CallInMainThread(false, failure.Message, callback).ThreadSafeRunOnSchedule(StandardSchedulers.coroutineScheduler);
				yield break;
			}

			while (!ffmpegProcess.HasExited)
			{
				yield return new WaitForSeconds(0.1f);
				// Standard error is redirected, so it is read and discarded here. ReadToEnd
				// returns only when ffmpeg closes the stream, and Refresh updates HasExited.
				ffmpegProcess.StandardError.ReadToEnd();
				ffmpegProcess.Refresh();
			}

			// Any nonzero exit code gives a localized generic error rather than ffmpeg's own
			// output.
			if (ffmpegProcess.ExitCode == 0)
			{
				yield return CallInMainThread(true, finalAudioPath, callback).ThreadSafeRunOnSchedule(StandardSchedulers.coroutineScheduler);
			}
			else
			{
				yield return CallInMainThread(false, Localization.Localize("Error while converting the file"), callback).ThreadSafeRunOnSchedule(StandardSchedulers.coroutineScheduler);
			}
		}

		/// <summary>
		/// Runs on the coroutine scheduler, so the callback is invoked there rather than on the
		/// worker that waited for ffmpeg.
		/// </summary>
		private static IEnumerator CallInMainThread(bool result, string value, UnityAction<bool, string> callback)
		{
			callback.Invoke(result, value);
			yield return null;
		}

    }
}
