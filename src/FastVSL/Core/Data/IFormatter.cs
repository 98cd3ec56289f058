using System;
using System.IO;
using JetBrains.Annotations; // Used for color coding with ReSharper

//------------------------------------------------------------------------------
namespace FastVSL.Core.Data
//------------------------------------------------------------------------------
{
    #region Interface of a formatter

    /// <summary>
    /// Converts values to and from a stream.
    /// </summary>
    public interface IFormatter
    //------------------------------------------------------------------------------
    {
        /// <summary>
        /// The file extension (without the dot) for values of the type, or null for none.
        /// </summary>
        [CanBeNull]
        string GetPreferredExtension([NotNull] Type type);

        /// <summary>
        /// Writes the value. The stream is left open and flushed. A null type means TValue.
        /// </summary>
        void Serialize<TValue>([NotNull] Stream stream, TValue value, [CanBeNull] Type type = null);

        /// <summary>
        /// Reads a value and closes the stream. A null type means TValue.
        /// </summary>
        TValue Deserialize<TValue>([NotNull] Stream stream, [CanBeNull] Type type);
    } //End of interface
    #endregion
} //End of namespace
