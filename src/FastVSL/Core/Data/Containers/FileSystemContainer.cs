/*
 * Stores each value as a file in a subfolder of the root named after its type, with the key plus
 * the formatter's extension as the file name, for example root/System.String/42.xml. The formatter
 * for a type is fetched from the context's formatter manager on every call. Values that are read
 * or written are kept in the inherited DataCache under a (type, key) pair, so Get and Contains
 * answer from memory before they touch the disk. Put and Remove report through the inherited
 * SubscriberManager. Query lists a type's folder and turns the file names back into keys with
 * ParseKey, which reverses the naming in GetFullFileName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FastVSL.Core.Data.Formatters;
using JetBrains.Annotations; // Used for color coding with ReSharper

//------------------------------------------------------------------------------
namespace FastVSL.Core.Data.Containers
//------------------------------------------------------------------------------
{
    #region Sealed class implementing IContainer interface

    /// <summary>
    /// Class implementing IContainer interface.
    /// It caches data storages in the file system.
    /// </summary>
    public class FileSystemContainer : BaseContainer
    {
        #region Private Fields
        /// <summary>
        /// Root directory of the container; every file lives in a per-type subfolder of it, and
        /// ClearAll deletes it with all its contents.
        /// </summary>
        [NotNull]
        private readonly string _path;
        /// <summary>
        /// Only its formatter manager is used, and it is read on each call, so a formatter
        /// registered on this context later applies to files written or read after that.
        /// </summary>
        [NotNull]
        private readonly Context _context;
        #endregion

        #region External Methods
        //------------------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="FileSystemContainer"/> class.
        /// </summary>
        /// <param name="path">The path of container directory</param>
        /// <param name="context">The context, the container will use. If passed null, CurrentContext is used.</param>
        //------------------------------------------------------------------------------
        public FileSystemContainer([NotNull] string path, Context context = null)
        {
            #region Precondition Assertions
            #endregion

            _path = path;
            // A null context is replaced by what Context.CurrentContext returns at this moment,
            // which falls back to Context.DefaultContext; later changes to CurrentContext do not
            // reach this container.
            _context = context ?? Context.CurrentContext;
        }
        #endregion

        #region Private Methods
        //------------------------------------------------------------------------------
        [NotNull]
        private string GetFullFileName<TKey>(IFormatter formatter, [CanBeNull] TKey key, [NotNull] Type type)
        {
            #region Precondition Assertions
            #endregion

            // Null keys and keys equal to their type's default share the name "null": an int key 0
            // is stored as "null.xml", and ParseKey turns "null" back into default(TKey), which is
            // 0.
            string keyString = (key == null) || key.Equals(default(TKey)) ? "null" : key.ToString();
            string prefferedExtension = formatter.GetPreferredExtension(type);
            if (prefferedExtension != null)
            {
                // The extension is appended, so key "42" becomes "42.xml" and keys "a.b" and "a.c"
                // keep files of their own, "a.b.xml" and "a.c.xml".
                keyString = keyString + "." + prefferedExtension;
            }
            // For example, root "data", type Texture2D and key 7 with the PNG formatter give
            // data/UnityEngine.Texture2D/7.png.
            return Path.Combine(Path.Combine(_path, GetFolderNameForType(type)), keyString);
        }

        //------------------------------------------------------------------------------
        private static KeyValuePair<Type, TKey> GetDataKey<TKey>([CanBeNull] TKey key, [NotNull] Type type)
        {
            #region Precondition Assertions
            #endregion

            // Because the type is part of the cache key, the same key stored under two types takes
            // two separate cache entries.
            return new KeyValuePair<Type, TKey>(type, key);
        }

        //------------------------------------------------------------------------------
        [NotNull]
        private static string GetFolderNameForType([NotNull] Type type)
        {
            #region Precondition Assertions
            #endregion

            // Type.ToString gives the namespace-qualified name, such as "System.String", so types
            // with the same short name in different namespaces get separate folders.
            return type.ToString();
        }

        //------------------------------------------------------------------------------
        private static TKey ParseKey<TKey>(string value)
        {
            #region Precondition Assertions
            #endregion

            if ("null".Equals(value))
            {
                return default(TKey);
            }
            Type t = typeof(TKey);
            // For key types other than the four handled below, the string itself is cast, which
            // works only when TKey can hold a string, such as object; otherwise the cast throws
            // InvalidCastException.
            object key = value; // string, fall back to default of conversion
            if (t == typeof(string))
            {
                key = value;
            }
            else if (t == typeof(Guid))
            {
                key = new Guid(value);
            }
            else if (t == typeof(int))
            {
                // int.Parse and long.Parse throw FormatException for a file name that is not a
                // number, such as "notes" under an int-keyed type.
                key = int.Parse(value);
            }
            else if (t == typeof(long))
            {
                key = long.Parse(value);
            }
            return (TKey) key;
        }
        #endregion

        #region IContainer Interface Implementation
        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public override bool Contains<TKey>(TKey key, bool localCacheOnly, Type type)
        {
            #region Precondition Assertions
            #endregion

            KeyValuePair<Type, TKey> dataKey = GetDataKey(key, type);
            // A cache hit answers true without touching the disk; with localCacheOnly set, a miss
            // answers false even if the file exists.
            bool resultInCache = DataCache.Contains(dataKey);
            if (resultInCache || localCacheOnly)
            {
                return resultInCache;
            }

            IFormatter formatter = _context.CurrentFormatterManager.Get(type);
            string filename = GetFullFileName(formatter, key, type);
            // The file is only checked for existence; it is neither read nor cached.
            return File.Exists(filename);
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public override void ClearAll()
        {
            // The inherited caches are cleared first and the files second; a missing root
            // directory is not an error.
            base.ClearAll();
            if (Directory.Exists(_path))
            {
                Directory.Delete(_path, true);
            }
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public override void Put<TKey, TValue>(TValue value, TKey key, Type type)
        {
            #region Precondition Assertions
            #endregion

            IFormatter formatter = _context.CurrentFormatterManager.Get(type);

            string filename = GetFullFileName(formatter, key, type);
            string directory = Path.GetDirectoryName(filename);
            // The per-type folder is created by the first Put for that type.
            if ((directory != null) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // This is checked before the file is created, so the notification below can tell a new
            // key (added) from an overwrite (modified).
            bool fileExists = File.Exists(filename);
            KeyValuePair<Type, TKey> dataKey = GetDataKey(key, type);
            // The value goes into the cache before the write. TemporaryCache holds it only while
            // the formatter runs, and the finally block removes it even if serialization throws.
            DataCache[dataKey] = TemporaryCache[dataKey] = value;

            try
            {
                // FileMode.Create truncates an existing file, so an overwrite replaces the old
                // content completely. The sharing flags let other handles read, write or delete
                // the file in the meantime.
                using (var stream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                {
                    formatter.Serialize(stream, value, type);
                    stream.Flush();
                    stream.Close();
                }
            }
            finally
            {
                TemporaryCache.Remove(dataKey);
            }

            // Listeners are told only after the file has been written; if serialization throws, no
            // notification goes out.
            if (fileExists)
            {
                SubscriberManager.ObjectWasModified(this, key, value, type);
            }
            else
            {
                SubscriberManager.ObjectWasAdded(this, key, value, type);
            }
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public override TValue Get<TKey, TValue>(TKey key, Type type)
        {
            #region Precondition Assertions
            #endregion

            KeyValuePair<Type, TKey> dataKey = GetDataKey(key, type);
            // The is-test fails both for a missing entry (null) and for a cached object of another
            // type, so either case goes on to read the file.
            object cacheValue = DataCache[dataKey];
            if (cacheValue is TValue)
            {
                return (TValue) cacheValue;
            }

            IFormatter formatter = _context.CurrentFormatterManager.Get(type);

            string filename = GetFullFileName(formatter, key, type);
            // FileMode.Open throws FileNotFoundException when nothing was stored under this key.
            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                // The stored type decides how the file is read, also when TValue is a base type.
                cacheValue = formatter.Deserialize<TValue>(stream, type);
                stream.Close();
            }
            // The value read from disk is cached, so the next Get for the same key and type skips
            // the file.
            DataCache[dataKey] = cacheValue;

            return (TValue) cacheValue;
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public override void Remove<TKey, TValue>(TKey key = default(TKey))
        {
            // Here the stored type comes from TValue, while the other methods receive it as an
            // argument.
            Type type = typeof(TValue);
            DataCache.Remove(GetDataKey(key, type));
            IFormatter formatter = _context.CurrentFormatterManager.Get(type);

            var filename = GetFullFileName(formatter, key, type);

            if (File.Exists(filename))
            {
                File.Delete(filename);
            }
            // The removal is reported even when no file existed for the key.
            SubscriberManager.ObjectWasRemoved(this, key, type);
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public override IEnumerable<TKey> Query<TKey, TQuery>(Type type, TQuery query = default(TQuery))
        {
            string directory = Path.Combine(_path, GetFolderNameForType(type));
            if (!Directory.Exists(directory))
            {
                // A type that was never stored has no folder, so the result is empty instead of an
                // exception.
                return new List<TKey>();
            }

            IFormatter formatter = _context.CurrentFormatterManager.Get(type);
            string prefferedExtension = formatter.GetPreferredExtension(type);

            string pattern = "*";
            if (prefferedExtension != null)
            {
                pattern += "." + prefferedExtension;
            }
            string[] entries = Directory.GetFiles(directory, pattern);
            // Select is lazy: keys are parsed while the caller enumerates, so a parse exception
            // shows up then and not here. For example, "42.xml" becomes "42", then 42 for int
            // keys.
            return entries.Select(entry => ParseKey<TKey>(Path.GetFileNameWithoutExtension(entry)));
        }
        #endregion
    } //End of class
    #endregion
} //End of namespace
