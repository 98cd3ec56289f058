using System.Collections;
using UnityEngine.Events;

namespace FastVSL.ExportVideo
{
	public interface IVideoExporter
	{
		/// <summary>
		/// Runs as a coroutine; ends after calling onSuccess with the video's path or onFail with a
		/// message.
		/// </summary>
		IEnumerator ExportVideo(IVideoSettingsModel settings, UnityAction<string> onSuccess, UnityAction<string> onFail);

		/// <summary>
		/// Stops a running export and deletes the unfinished file; neither callback is called.
		/// </summary>
		void RequestStopExport();
	}
}
