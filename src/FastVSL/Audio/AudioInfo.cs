/*
 * Runs ffprobe on an audio file and hands its stream listing, read from stdout, to
 * AudioInformation.ParseData. Any exception is logged and not rethrown. The first instance to run
 * Awake becomes the shared Instance.
 */
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Process = System.Diagnostics.Process;

namespace FastVSL.Audio
{
	public class AudioInfo : MonoBehaviour
	{
		private Process _ffprobe;
		private string _ffprobePath;
		public static AudioInfo Instance { get; private set; }

		private void Awake()
		{
			// Later instances leave the first one in place.
			if (Instance == null)
			{
				Instance = this;
			}
		}

		public void GetAudioInfo(string audioPath, AudioInformation audioInformation)
		{
			var args = "-v error -show_streams \"" + EscapeQuotes(audioPath) + "\"";

			try
			{
				_ffprobePath = FfmpegMain.FfProbePath;
				Debug.Log("Audio Info Parameters - " + _ffprobePath + " " + args);

				_ffprobe = new Process
				{
					StartInfo =
					{
						FileName = _ffprobePath,
						Arguments = args,
						RedirectStandardOutput = true,
						UseShellExecute = false,
						CreateNoWindow = true,
						Verb = "runas"
					}
				};

				_ffprobe.Start();
				// Stdout is read to the end before WaitForExit, so the child never blocks on a
				// full pipe.
				string output = _ffprobe.StandardOutput.ReadToEnd();

				_ffprobe.WaitForExit();

				audioInformation.ParseData(output);
			}
			catch (Exception ex)
			{
				Debug.LogError(ex);
			}
		}

		/// <summary>
		/// Backslash-escapes quotes so the path stays one quoted argument.
		/// </summary>
		private static string EscapeQuotes(string value)
		{
			return value == null ? null : value.Replace("\"", "\\\"");
		}
	}
}
