/*
 * Mixes several audio files into one with ffmpeg in three stages. First it makes a silent mono Ogg
 * file as long as the whole duration. Then, for each listed audio id, it writes a temporary copy
 * with the given number of seconds of silence in front. Finally it amixes the silent file with all
 * the copies into finalAudioPath. Each ffmpeg run in StartProcess waits for exit, so every stage
 * finds the previous stage's files in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using FastVSL.Presentations;


namespace FastVSL.Audio
{
	public class AudioMixer
	{
		private readonly string _ffmpegPath;
		/// <summary>
		/// Used both as the exit timeout and as the wait for each output stream to close.
		/// </summary>
		private const int timeoutMilliseconds = 30000;

		public AudioMixer()
		{
			this._ffmpegPath = FfmpegMain.FfMpegPath;
		}

		public void StartProcess(float duration, IEnumerable<KeyValuePair<string,float>> fileList, string finalAudioPath)
		{

			string workDir = Path.Combine(UnityEngine.Application.temporaryCachePath, "VSLmakerAudio");
			if (!Directory.Exists(workDir))
			{
				Directory.CreateDirectory(workDir);
			}

            string blankFilePath = Path.Combine(workDir, "blank.ogg");

			// Old output is deleted first, because the ffmpeg commands pass no overwrite flag.
			if (File.Exists(blankFilePath))
				File.Delete(blankFilePath);

			// The en-US culture makes a duration like 12.5 print with a dot, which ffmpeg
			// requires; the command writes 44.1 kHz mono silence.
			string optBlank =
				String.Format(new CultureInfo("en-US"),
					"-f lavfi -i anullsrc=r=44100:cl=mono -t {0} -q:a 9 -acodec libvorbis \"{1}\"", duration, EscapeQuotes(blankFilePath));
			StartProcess(optBlank);


			var newFilePathList = new List<string>();
		    var index = 0;
		    // Ids with no description are skipped, and index only advances for files that are
		    // written, so the temp names stay numbered without gaps.
		    foreach (var keyValuePair in fileList)
		    {
		        var file = Presentation.Current.AudioManager.GetAudioDescription(keyValuePair.Key);
		        if (file == null)
		        {
                    continue;
		        }
                string inputFile = Presentation.Current.AudioManager.GetPath(file);
		        
		        string resultFile = Path.Combine(workDir, string.Format("temp_{0}.ogg", index));

				if (File.Exists(resultFile))
					File.Delete(resultFile);

                // The silence comes from aevalsrc, and only the second input is concatenated after
                // it. For example, a value of 3.5 yields 3.5 seconds of silence followed by the
                // clip.
                var prependSilenceArguments =
                    String.Format(new CultureInfo("en-US"),
                        "-i \"{0}\" -i \"{1}\" -filter_complex \"aevalsrc=0:d={2} [s1];[s1][1:a]concat=n=2:v=0:a=1[aout]\" -map [aout] \"{3}\"",
                        EscapeQuotes(blankFilePath), EscapeQuotes(inputFile), keyValuePair.Value, EscapeQuotes(resultFile));
                StartProcess(prependSilenceArguments);


				newFilePathList.Add(resultFile);
                index++;
            }


		    if (File.Exists(finalAudioPath))
		        File.Delete(finalAudioPath);
		    // For two files the filter becomes "[0:a]volume=0.0[a0]; [1:a]volume=1.0[a1];
		    // [2:a]volume=1.0[a2]; [a0][a1][a2]amix=inputs=3:duration=longest". The muted blank
		    // input keeps the result at least as long as the full duration.
		    string opt = string.Format(" -i \"{0}\"", EscapeQuotes(blankFilePath));
		    opt = newFilePathList.Aggregate(opt,
		        (current, path) => current + string.Format(" -i \"{0}\"", EscapeQuotes(path)));
		    opt += " -filter_complex \"";
		    opt += "[0:a]volume=0.0[a0]; ";
		    for (index = 1; index <= newFilePathList.Count; index++)
		    {
		        opt += string.Format("[{0}:a]volume=1.0[a{0}]; ", index);
		    }
		    for (index = 0; index <= newFilePathList.Count; index++)
		    {
		        opt += string.Format("[a{0}]", index);
		    }
		    opt += string.Format("amix=inputs={0}:duration=longest\"", newFilePathList.Count + 1);
		    opt += string.Format(" \"{0}\"", EscapeQuotes(finalAudioPath));
		    StartProcess(opt);


		}

		private static string EscapeQuotes(string value)
		{
			return value == null ? null : value.Replace("\"", "\\\"");
		}

		/// <summary>
		/// Runs ffmpeg once and collects its stdout and stderr into one log. The process gets up to
		/// 30 seconds, then it is killed, and each stream gets another 30 seconds to close.
		/// </summary>
		private void StartProcess(string opt)
		{
			using (AutoResetEvent outputWaitHandle = new AutoResetEvent(false))
			using (AutoResetEvent errorWaitHandle = new AutoResetEvent(false))
			using (var process = new Process())
			{
				ProcessStartInfo info = new ProcessStartInfo
				{
					FileName = this._ffmpegPath,
					Arguments = opt,
					UseShellExecute = false,
					CreateNoWindow = true,
					RedirectStandardOutput = true,
					RedirectStandardError = true
				};

				process.StartInfo = info;
				StringBuilder outputBuilder = new StringBuilder();

				try
				{
					// A null line marks the end of the stream and releases the matching wait in
					// the finally block.
					process.OutputDataReceived += (sender, e) =>
					{
						
						if (e.Data == null)
						{
							outputWaitHandle.Set();
						}
						else
						{
							outputBuilder.AppendLine(e.Data);
						}
					};
					process.ErrorDataReceived += (sender, e) =>
					{
						if (e.Data == null)
						{
							errorWaitHandle.Set();
						}
						else
						{
							outputBuilder.AppendLine(e.Data);
						}
					};

					process.Start();

					process.BeginOutputReadLine();
					process.BeginErrorReadLine();

					// Stays -1 when the process timed out and was killed.
					int exitCode = -1;
					if (process.WaitForExit(timeoutMilliseconds))
					{
						exitCode = process.ExitCode;
					}
					else
					{
						UnityEngine.Debug.LogWarning("AudioMixer: timed out.");
						// Killed so it writes no more into a file the next step reads, and its
						// streams close at once.
						process.Kill();
						process.WaitForExit();
					}

					string output = outputBuilder.ToString();
					UnityEngine.Debug.Log("AudioMixer: preoccess is finished with code: " + exitCode + "; Output: " +
					                      output);
				}
				finally
				{
					// Holds disposal of the wait handles until each stream has signalled its end
					// or the timeout has passed.
					outputWaitHandle.WaitOne(timeoutMilliseconds);
					errorWaitHandle.WaitOne(timeoutMilliseconds);
					
				}
			}
		}
	}
}
