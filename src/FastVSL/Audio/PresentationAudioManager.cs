using System.IO;
using FastVSL.Core.Data;
using FastVSL.Models.Audio;
using FastVSL.Presentations;
using JetBrains.Annotations;

namespace FastVSL.Audio
{
	/// <summary>
	/// Sound files manager is used in the presentation, and not for a specific world, for each presentation created personal archive
	/// </summary>
	public class PresentationAudioManager : BaseAudioManager
	{
		private readonly string _audioLibraryPath;

		public PresentationAudioManager([NotNull]string presentationId, [NotNull]IContainer container) : base(container)
		{
			// Files live in an "AudioLibrary" folder under the presentation root.
			_audioLibraryPath = Path.Combine(PresentationManager.GetPresentationRootPath(presentationId),
				"AudioLibrary");
		}

		/// <summary>
		/// check if the track contains a presentation
		/// </summary>
		/// <param name="audioDesc"></param>
		public bool Contains([NotNull]AudioFileDescription audioDesc)
		{
			// Membership is decided by the file on disk, not by the container.
			var path = GetPath(audioDesc);
			return File.Exists(path);
		}

		/// <summary>
		/// Add a file
		/// </summary>
		/// <param name="description">track asset </param>
		public override void Add(AudioFileDescription description)
		{
			var path = GetPath(description);
			// A file missing here is copied from the global library if it exists there; an
			// existing local file is never overwritten.
			if (!File.Exists(path))
			{
				var globalPath = GlobalAudioManager.Instance.GetPath(description);
				if (File.Exists(globalPath))
				{

					var directoryName = Path.GetDirectoryName(path);
					if (!Directory.Exists(directoryName))
					{
						Directory.CreateDirectory(directoryName);
					}
					File.Copy(globalPath, path, false);
				}
			}
			base.Add(description);
		}
        
		/// <summary>
		/// Unlike the base version, listeners are not notified.
		/// </summary>
		public override void Remove(AudioFileDescription item)
		{
			Container.Remove<AudioFileDescription>(item.UniqueIdentifier);

			var path = GetPath(item);
			if (File.Exists(path))
			{
				File.Delete(path);
			}
		}

		protected override string RootPath
		{
			get
			{
				return _audioLibraryPath;
			}
		}

		/// <summary>
		/// A new description is always created, ignoring any existing one, and put under the same
		/// uid.
		/// </summary>
		protected override AudioFileDescription AddFile(AudioFileDescription result, string uid, string name)
		{
			result = new AudioFileDescription 
				{
					UniqueIdentifier = uid,
					Name = name 
				};
			Add(result);
			return result;
		}
	}
}
