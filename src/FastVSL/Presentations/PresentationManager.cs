/*
 * Keeps the set of stored presentations. Each presentation gets a fresh GUID, a folder under
 * Configuration.PresentationPath named by that id, and a cached file-system container in a
 * "Container" subfolder. The list of known ids lives in a PresentationLibrary stored in
 * Configuration.MainStorage. Import, create and duplicate all fill the folder or container first,
 * then add the id to the library, write the library back, and only then pass the new id to the
 * callback. Deletion does the reverse: it unregisters and saves the library before it touches the
 * disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using FastVSL.Core.Data;
using FastVSL.Core.Data.Containers;
using FastVSL.Models.Presentations;
using FastVSL.Utils;
using JetBrains.Annotations;
using tar_cs;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.Presentations
{
    public static class PresentationManager
    {
        /// <summary>
        /// Prepended to the source name when duplicating, so a copy of "Intro" is named "Clone of
        /// Intro".
        /// </summary>
        private const string _CLONE_PREFIX = "Clone of ";
        /// <summary>
        /// Name of the subfolder inside a presentation's root folder that backs its
        /// FileSystemContainer.
        /// </summary>
        private const string _CONTAINER = "Container";

        /// <summary>
        /// Unpacks a tar archive into a new presentation folder and registers it. On any error only
        /// failCallback runs, with a fixed message, and the library is left unchanged.
        /// </summary>
        public static void ImportPresentation([NotNull] string packFilePath, [NotNull] Action<string> successCallback,
                                              [NotNull] Action<string> failCallback)
        {
            PresentationLibrary library = GetPresentationLibrary();

            // The same id names both the target folder and the library entry.
            string presentationId = Guid.NewGuid().ToString();

            FileInfo archive = new FileInfo(packFilePath);
            // Opening the file is inside the try, so a missing or unreadable file also ends in
            // failCallback.
            try
            {
                using (FileStream archiveStream = archive.OpenRead())
                {
                    string rootPath = GetPresentationRootPath(presentationId);

                    // This first pass only checks every entry name, before anything is written, so
                    // an archive holding an entry such as "../x" is rejected before extraction
                    // starts.
                    TarReader scanner = new TarReader(archiveStream);
                    while (scanner.MoveNext(true))
                    {
                        if (IsEntryInsideFolder(rootPath, scanner.FileInfo.FileName) == false)
                        {
                            throw new InvalidDataException("Archive entry lies outside the presentation folder: " +
                                                           scanner.FileInfo.FileName);
                        }
                    }

                    // The scan consumed the stream, so it is rewound for the second reader, which
                    // does the extraction.
                    archiveStream.Seek(0, SeekOrigin.Begin);

                    TarReader reader = new TarReader(archiveStream);
                    reader.ReadToEnd(rootPath);
                }
            }
            catch (Exception exception)
            {
                // The full exception goes to the log, while the callback gets only a generic
                // message.
                Debug.LogException(exception);

                failCallback("Failed to import presentation.");

                return;
            }

            // Only reached after a successful extraction, so a failed import never adds a library
            // entry.
            library.AddUniqueIdentifier(presentationId);

            Configuration.MainStorage.Put(library);
            successCallback(presentationId);
        }

        /// <summary>
        /// True when entryName, resolved against rootPath, lands inside rootPath or is rootPath
        /// itself. Example: with root "/p/abc", "img/a.png" resolves to "/p/abc/img/a.png" and
        /// passes, while "../x" resolves to "/p/x" and fails.
        /// </summary>
        private static bool IsEntryInsideFolder(string rootPath, string entryName)
        {
            // Forcing one trailing separator stops a sibling such as "/p/abc2" from passing a
            // prefix test against "/p/abc".
            string root = Path.GetFullPath(rootPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) +
                          Path.DirectorySeparatorChar;
            string target = Path.GetFullPath(rootPath + Path.DirectorySeparatorChar + entryName);

            // The second clause accepts entries that resolve to the root itself, such as ".":
            // "/p/abc" plus a separator equals the root string. The ordinal comparison is
            // case-sensitive.
            return target.StartsWith(root, StringComparison.Ordinal) ||
                   string.Equals(target + Path.DirectorySeparatorChar, root, StringComparison.Ordinal);
        }

        /// <summary>
        /// Registers a new presentation whose container holds only a brief with the given name and
        /// the current local time.
        /// </summary>
        public static void CreateEmptyPresentation([NotNull] string presentationName, [NotNull] Action<string> completionCallback)
        {
            PresentationLibrary library = GetPresentationLibrary();
            string presentationId = Guid.NewGuid().ToString();

            PresentationBrief brief = new PresentationBrief()
            {
                Name = presentationName,
                CreationDateTime = DateTime.Now
            };
            // Fetching through GetPresentationContainer also caches the container for the new id.
            GetPresentationContainer(presentationId).Put(brief);

            library.AddUniqueIdentifier(presentationId);

            Configuration.MainStorage.Put(library);
            completionCallback(presentationId);
        }

        /// <summary>
        /// Copies a presentation's whole folder under a new id and stores a renamed brief for the
        /// copy.
        /// </summary>
        public static void DuplicatePresentation([NotNull] string withIdentifier, [NotNull] Action<string> completionCallback)
        {
            PresentationBrief sourceBrief = GetPresentationContainer(withIdentifier).Get<PresentationBrief>();
            PresentationLibrary library = GetPresentationLibrary();

            PresentationBrief duplicatedBrief = (PresentationBrief) sourceBrief.Clone();
            string id = Guid.NewGuid().ToString();
            // The id is regenerated until it is absent from the library, so the copy cannot share
            // a registered presentation's id.
            while (library.IdentifierList.Contains(id))
            {
                id = Guid.NewGuid().ToString();
                Debug.LogWarning("accidentally we got the same guid");
            }

            // The folder is copied before the new brief is stored, so the renamed brief is written
            // into the copied folder afterward.
            DirectoryUtil.Copy(GetPresentationRootPath(withIdentifier), GetPresentationRootPath(id), true);

            duplicatedBrief.Name = _CLONE_PREFIX + sourceBrief.Name;

            GetPresentationContainer(id).Put(duplicatedBrief);
            library.AddUniqueIdentifier(id);

            Configuration.MainStorage.Put(library);

            completionCallback(id);
        }

        /// <summary>
        /// Unregisters and saves first, then drops the cached container and deletes the folder.
        /// Disk errors are only logged, so the callback still runs and the id stays removed even if
        /// files remain.
        /// </summary>
        public static void DeletePresentation([NotNull] string uid, [NotNull] Action completionCallback)
        {
            PresentationLibrary library = GetPresentationLibrary();
            library.RemoveUniqueIdentifier(uid);

            Configuration.MainStorage.Put(library);

            try
            {
                // This takes the same lock as GetPresentationContainer, so a concurrent lookup
                // cannot re-add this id's container while it is being removed.
                lock (_containers)
                {
                    if (_containers.ContainsKey(uid))
                    {
                        _containers[uid].ClearAll();
                        _containers.Remove(uid);
                    }

                    // Throws when the folder is missing; the catch turns that into a log entry.
                    Directory.Delete(GetPresentationRootPath(uid), true);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            completionCallback();
        }

        /// <summary>
        /// One container per presentation id, so repeated lookups for an id return the same
        /// instance.
        /// </summary>
        private static readonly IDictionary<string, IContainer> _containers = new Dictionary<string, IContainer>();

        [NotNull]
        public static string GetPresentationRootPath([NotNull] string uid)
        {
            // Example: PresentationPath "/data/pres" and uid "abc" give "/data/pres/abc".
            return Path.Combine(Configuration.PresentationPath, uid);
        }

        [NotNull]
        public static IContainer GetPresentationContainer([NotNull] string uid)
        {
            lock (_containers)
            {
                if (_containers.ContainsKey(uid))
                {
                    return _containers[uid];
                }

                FileSystemContainer container = new FileSystemContainer(Path.Combine(GetPresentationRootPath(uid), _CONTAINER));
                _containers.Add(uid, container);

                return container;
            }
        }

        /// <summary>
        /// Empties the cache without taking the lock and without clearing the containers
        /// themselves, so later lookups build fresh instances.
        /// </summary>
        public static void Clear()
        {
            _containers.Clear();
        }

        /// <summary>
        /// Falls back to a new empty library when none is stored or reading throws. The fallback is
        /// not saved here, so callers that change the library must Put it back.
        /// </summary>
        private static PresentationLibrary GetPresentationLibrary()
        {
            IContainer container = Configuration.MainStorage;
            try
            {
                return container.Contains<PresentationLibrary>() == false ? new PresentationLibrary() : container.Get<PresentationLibrary>();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                return new PresentationLibrary();
            }
        }

        /// <summary>
        /// Packs the presentation's folder into a tar file at path; nothing is checked or
        /// registered.
        /// </summary>
        public static void ExportPresentation([NotNull] string path, [NotNull] string uid)
        {
            TarUtil.ArchiveDirectory(GetPresentationRootPath(uid), path);
        }

        /// <summary>
        /// Matches by brief Name, not by id, using case-sensitive equality. It loads briefs, and
        /// caches containers, until the first match. An empty library gives false.
        /// </summary>
        public static bool IsPresentationExists([NotNull] string name)
        {
            var identifierList = GetPresentationLibrary().IdentifierList;

            return identifierList.Select(uid => GetPresentationContainer(uid).Get<PresentationBrief>()).Any(brief => name.Equals(brief.Name));
        }
    }

    [Serializable]
    public class SplittedTextData
    {
        public List<string> ListOfPhrases = new List<string>();
    }

    [Serializable]
    public class TextFontAndColor
    {
        public string FontName = string.Empty;
        public Color TextColor = Color.black;
    }

    [Serializable]
    public class TextToSplittingData
    {
        public List<string> ListOfPhrases = new List<string>();
    }
}
