using System;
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
    /// It prohibits all operations which make changes.
    /// </summary>
    public class ImmutableFileSystemContainer : FileSystemContainer
    //------------------------------------------------------------------------------
    {
        #region External Methods
        //------------------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="ImmutableFileSystemContainer"/> class.
        /// </summary>
        /// <param name="path">The path of container directory</param>
        /// <param name="context">The context, the container will use. If passed null, CurrentContext is used.</param>
        //------------------------------------------------------------------------------
        public ImmutableFileSystemContainer([NotNull] string path, Context context = null) : base(path, context)
        {
        }

        //------------------------------------------------------------------------------
        #endregion
        #region IContainer Interface Implementation
        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public override void Put<TKey, TValue>(TValue value, TKey key, Type type)
        {
            // Always throws. Content has to exist in the directory beforehand. Contains, Get and
            // Query come unchanged from the base class.
            throw new NotSupportedException("Operation 'Put' isn't for immutable containers.");
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public override void Remove<TKey, TValue>(TKey key = default(TKey))
        {
            // Always throws before touching the cache or the file, so no ObjectWasRemoved
            // notification is sent.
            throw new NotSupportedException("Operation 'Remove' isn't for immutable containers.");
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public override void ClearAll()
        {
            // Always throws before the cache or the directory is touched.
            throw new NotSupportedException("Operation 'ClearAll' isn't for immutable containers.");
        }
        #endregion
    } //End of class
    #endregion
} //End of namespace
