using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Ionic.Zip;
using Svelto.Tasks.Enumerators;
using FastVSL.Core.Data.Formatters;
using UnityEngine;
using FastVSL.Utils;
using JetBrains.Annotations; // Used for color coding with ReSharper
using Svelto.Tasks; // Used for color coding with ReSharper

//------------------------------------------------------------------------------
namespace FastVSL.Core.Data.Containers
//------------------------------------------------------------------------------
{
    #region Sealed class implementing IContainer interface

    /// <summary>
    /// Class implementing IContainer interface.
    /// </summary>
    public class ZipContainer : IContainer, IDisposable
    //------------------------------------------------------------------------------
    {
        #region private constants

        private const int _ARCHIVATION_DELAY = 1000; // In milliseconds. If after queuing a revision for archiving
                                                     // another revision occures within that delay the request
                                                     // is skipped. The last revision is guaranteed to be archived.

        #endregion Constants

        #region Private Fields
        //------------------------------------------------------------------------------
        private readonly IContainer _innerContainer;
        /// <summary>
        /// This is the working copy that every read and write goes to. The zip file is only a
        /// delayed snapshot of it.
        /// </summary>
        private readonly String _tempDirectory;
        /// <summary>
        /// Only the AbsolutePath of a file Uri is used, unescaped before any disk access. For
        /// example, %20 becomes a space.
        /// </summary>
        private readonly Uri _zipFile;

        /// <summary>
        /// Mutex ownership is per thread. Each WaitOne here is released in the same method, and so
        /// on the same thread.
        /// </summary>
        private readonly Mutex _revisionMutex = new Mutex();

        private int _revisionNumber = 0; // limiting indicator to do archiving allowed for most actual state.

        /// <summary>
        /// Keeps zipping and unzipping of the archive from overlapping.
        /// </summary>
        private readonly Mutex _zipFileMutex = new Mutex();
        #endregion

        #region External Methods
        //------------------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="ZipContainer"/> class.
        /// </summary>
        /// <param name="zipFile">The path of file with container</param>
        /// <param name="context">The context, the container will use. If passed null, CurrentContext is used.</param>
        //------------------------------------------------------------------------------
        public ZipContainer(Uri zipFile, Context context = null)
        {
            _zipFile = zipFile;
            // A random name under the system temp folder gives each instance its own working copy.
            string tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempDirectory);
            _tempDirectory = tempDirectory;
            // A non-file Uri or a missing archive starts the container empty. An existing archive
            // is extracted before the inner container exists, so its files are visible from the
            // first call.
            if ((zipFile.IsFile) && File.Exists(WWW.UnEscapeURL(zipFile.AbsolutePath)))
            {
                DoUnZip(WWW.UnEscapeURL(zipFile.AbsolutePath), _tempDirectory);
            }
            // Reads go through this container only and never open the zip.
            _innerContainer = new FileSystemContainer(tempDirectory, context);
        }
        #endregion

        #region IContainer Interface Implementation
        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public IContainerDelegate Delegate
        {
            get { return _innerContainer.Delegate; }
            set { _innerContainer.Delegate = value; }
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public ISubscriberManager SubscriberManager => _innerContainer.SubscriberManager;

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public bool Contains<TKey>(TKey key, bool localCacheOnly, Type type)
        {
            return _innerContainer.Contains(key, localCacheOnly, type);
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public void ClearCache()
        {
            _innerContainer.ClearCache();
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public void ClearAll()
        {
            _innerContainer.ClearAll();
            // The inner container deletes its whole directory; the working copy stays, empty, so
            // that the archive can be made from it.
            Directory.CreateDirectory(_tempDirectory);

            //Asynchronly clean archive here
            ScheduleArchivation();
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public void Put<TKey, TValue>(TValue value, TKey key, Type type)
        {
            // The write to the temp directory is synchronous. The archive follows at least
            // _ARCHIVATION_DELAY later.
            _innerContainer.Put(value, key, type);

            //Asynchronly update archive here
            ScheduleArchivation();
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public TValue Get<TKey, TValue>(TKey key, Type type)
        {
            return _innerContainer.Get<TKey, TValue>(key, type);
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public void Remove<TKey, TValue>(TKey key = default(TKey))
        {
            _innerContainer.Remove<TKey, TValue>(key);

            //Asynchronly update archive here
            ScheduleArchivation();
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public IEnumerable<TKey> Query<TKey, TQuery>(Type type, TQuery query = default(TQuery))
        {
            return _innerContainer.Query<TKey, TQuery>(type, query);
        }
        #endregion

        #region IDisposable Interface Implementation
        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public void Dispose()
        {
            try
            {
                if (Directory.Exists(_tempDirectory))
                {
                    // A newer revision makes pending archive requests skip, and the changes are
                    // archived here before the working directory goes. Errors are logged rather
                    // than thrown, because this also runs from the finalizer.
                    _revisionMutex.WaitOne();
                    bool changed = _revisionNumber != 0;
                    ++_revisionNumber;
                    _revisionMutex.ReleaseMutex();
                    if (changed)
                    {
                        DoZip(_tempDirectory, WWW.UnEscapeURL(_zipFile.AbsolutePath));
                    }
                    Directory.Delete(_tempDirectory, true);
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
        }

        //------------------------------------------------------------------------------
        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="ZipContainer"/> is reclaimed by garbage collection.
        /// </summary>
        //------------------------------------------------------------------------------
        ~ZipContainer()
        {
            // Without an explicit Dispose, the temp directory stays until this object is
            // garbage-collected.
            Dispose();
        }
        #endregion

        #region Private Methods
        //------------------------------------------------------------------------------
        private void ScheduleArchivation()
        {
            #region Precondition Assertions

            #endregion

            _revisionMutex.WaitOne();
            // The increment happens under the mutex so that concurrent requests get distinct
            // revisions.
            int requestedRevision = ++_revisionNumber;
            _revisionMutex.ReleaseMutex();

            // Every change queues its own task. For example, three Puts within one second queue
            // revisions 1, 2 and 3. After the delay, 1 and 2 see a newer number and exit, and only
            // 3 writes the zip.
            TaskUtil.CreateEnumerator(() => Archive(requestedRevision)).ThreadSafeRunOnSchedule(StandardSchedulers.multiThreadScheduler);
        }
        //------------------------------------------------------------------------------
        private void Archive(int requestedRevision)
        {
            Thread.Sleep(_ARCHIVATION_DELAY); // Give a chance to make another change if any

            _revisionMutex.WaitOne();
            // Only the task holding the latest revision goes on to zip.
            if (requestedRevision != _revisionNumber)
            {
                _revisionMutex.ReleaseMutex();
                return; // there's a change after request
            }
            // The mutex is released before zipping. A change made during DoZip therefore schedules
            // another archive instead of waiting here.
            _revisionMutex.ReleaseMutex();
            DoZip(_tempDirectory, WWW.UnEscapeURL(_zipFile.AbsolutePath));
        }

        //------------------------------------------------------------------------------
        private void DoZip(string directory, String toZipFile)
        {
            #region Precondition Assertions

            #endregion

            _zipFileMutex.WaitOne();
            try
            {
                // The archive is rebuilt from scratch and saved over the old file, so entries
                // deleted from the directory also disappear from the zip.
                using (var zip = new ZipFile())
                {
                    zip.AddDirectory(directory);
                    zip.Save(toZipFile);
                }
            }
            finally
            {
                _zipFileMutex.ReleaseMutex();
            }
        }

        //------------------------------------------------------------------------------
        private void DoUnZip(string zipFile, String toDirectory)
        {
            #region Precondition Assertions

            #endregion

            _zipFileMutex.WaitOne();
            try
            {
                using (var zip = ZipFile.Read(zipFile))
                {
                    // The target is the freshly created temp directory, so extraction never meets
                    // existing files.
                    zip.ExtractAll(toDirectory);
                }
            }
            finally
            {
                _zipFileMutex.ReleaseMutex();
            }
        }
        #endregion
    } //End of class
    #endregion
} //End of namespace
