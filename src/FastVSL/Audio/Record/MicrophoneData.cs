using FastVSL.Core.Data;
using JetBrains.Annotations;
using Object = UnityEngine.Object;

namespace FastVSL.Audio.Record
{
	/// <summary>
	/// An optional class , providing microphone input data (max level ), for controlling animation and other effects
	/// </summary>
	public class MicrophoneData
	{
		/// <summary>
		/// Peak absolute sample of the latest window, or 0 when too few samples have been captured
		/// yet.
		/// </summary>
		public float LevelMax;
	}
}
