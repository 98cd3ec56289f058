using FastVSL.Core.Data;
using FastVSL.Models.Audio;
using JetBrains.Annotations;

namespace FastVSL.Audio
{
	/// <summary>
	/// Archives sound files consortium is a single instance, and it is recommended to use a singleton pattern.
	/// </summary>
	public class GlobalAudioManager : BaseAudioManager
	{
		/// <summary>
		/// The shared library keeps its records in main storage and its files in
		/// Configuration.AudioLibraryPath.
		/// </summary>
		private GlobalAudioManager() : base(Configuration.MainStorage)
		{

		}
		private static GlobalAudioManager _instance;
		[NotNull]
		public static IAudioManager Instance { get { return _instance ?? (_instance = new GlobalAudioManager()); } }

		protected override string RootPath
		{
			get
			{
				return Configuration.AudioLibraryPath;
			}
		}

		/// <summary>
		/// An already known uid reuses its description, so a repeat import keeps the first name.
		/// </summary>
		protected override AudioFileDescription AddFile(AudioFileDescription result, string uid, string name)
		{
			if (result == null)
			{
				result = new AudioFileDescription
					{
						UniqueIdentifier = uid,
						Name = name
					};
				Add(result);
			}
			return result;
		}
	}
}
