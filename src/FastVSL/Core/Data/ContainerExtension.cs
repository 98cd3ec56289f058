using System.Collections.Generic;
using FastVSL.Core.Data;
using JetBrains.Annotations; // Used for color coding with ReSharper

//------------------------------------------------------------------------------
// In the root namespace, so that every FastVSL.* file sees the short forms without a using.
namespace FastVSL
//------------------------------------------------------------------------------
{
    #region Static class with the short forms of IContainer

    /// <summary>
    /// Short forms of the IContainer members. The type of an entry is typeof(TValue); the forms
    /// without a key use the null ("single instance") key.
    /// </summary>
    public static class ContainerExtension
    //------------------------------------------------------------------------------
    {
        #region Single type argument (string keys)
        //------------------------------------------------------------------------------
        /// <summary>
        /// Stores the single instance of TValue.
        /// </summary>
        //------------------------------------------------------------------------------
        public static void Put<TValue>([NotNull] this IContainer container, TValue value)
        {
            container.Put<string, TValue>(value, null, typeof(TValue));
        }

        //------------------------------------------------------------------------------
        /// <summary>
        /// Reads the entry of TValue under the key, or the single instance when the key is null.
        /// </summary>
        //------------------------------------------------------------------------------
        public static TValue Get<TValue>([NotNull] this IContainer container, [CanBeNull] string key = null)
        {
            return container.Get<string, TValue>(key, typeof(TValue));
        }

        //------------------------------------------------------------------------------
        /// <summary>
        /// Whether the single instance of TValue exists.
        /// </summary>
        //------------------------------------------------------------------------------
        public static bool Contains<TValue>([NotNull] this IContainer container, bool localCacheOnly = false)
        {
            return container.Contains<string>(null, localCacheOnly, typeof(TValue));
        }

        //------------------------------------------------------------------------------
        /// <summary>
        /// Whether the entry of TValue under the key exists.
        /// </summary>
        //------------------------------------------------------------------------------
        public static bool Contains<TValue>([NotNull] this IContainer container, [CanBeNull] string key, bool localCacheOnly = false)
        {
            return container.Contains(key, localCacheOnly, typeof(TValue));
        }

        //------------------------------------------------------------------------------
        /// <summary>
        /// Deletes the entry of TValue under the key, or the single instance when the key is null.
        /// </summary>
        //------------------------------------------------------------------------------
        public static void Remove<TValue>([NotNull] this IContainer container, [CanBeNull] string key = null)
        {
            container.Remove<string, TValue>(key);
        }

        //------------------------------------------------------------------------------
        /// <summary>
        /// The keys stored for TValue.
        /// </summary>
        //------------------------------------------------------------------------------
        [NotNull]
        public static IEnumerable<string> Query<TValue>([NotNull] this IContainer container)
        {
            return container.Query<string, object>(typeof(TValue));
        }
        #endregion

        #region Two type arguments (any key type)
        //------------------------------------------------------------------------------
        /// <summary>
        /// Stores the value as TValue under the key.
        /// </summary>
        //------------------------------------------------------------------------------
        public static void Put<TKey, TValue>([NotNull] this IContainer container, TValue value, [CanBeNull] TKey key)
        {
            container.Put(value, key, typeof(TValue));
        }

        //------------------------------------------------------------------------------
        /// <summary>
        /// Reads the entry of TValue under the key.
        /// </summary>
        //------------------------------------------------------------------------------
        public static TValue Get<TKey, TValue>([NotNull] this IContainer container, [CanBeNull] TKey key)
        {
            return container.Get<TKey, TValue>(key, typeof(TValue));
        }

        //------------------------------------------------------------------------------
        /// <summary>
        /// Whether the entry of TValue under the key exists.
        /// </summary>
        //------------------------------------------------------------------------------
        public static bool Contains<TKey, TValue>([NotNull] this IContainer container, [CanBeNull] TKey key, bool localCacheOnly)
        {
            return container.Contains(key, localCacheOnly, typeof(TValue));
        }

        //------------------------------------------------------------------------------
        /// <summary>
        /// The keys stored for TValue.
        /// </summary>
        //------------------------------------------------------------------------------
        [NotNull]
        public static IEnumerable<TKey> Query<TKey, TValue>([NotNull] this IContainer container)
        {
            return container.Query<TKey, object>(typeof(TValue));
        }
        #endregion
    } //End of class
    #endregion
} //End of namespace
