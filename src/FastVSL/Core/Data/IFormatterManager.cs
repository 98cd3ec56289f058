using System;
using JetBrains.Annotations; // Used for color coding with ReSharper

//------------------------------------------------------------------------------
namespace FastVSL.Core.Data
//------------------------------------------------------------------------------
{
    #region Interface of a formatter manager

    /// <summary>
    /// Picks the formatter for a type.
    /// </summary>
    public interface IFormatterManager
    //------------------------------------------------------------------------------
    {
        /// <summary>
        /// Uses the formatter for values of exactly TValue.
        /// </summary>
        void Register<TValue>([NotNull] IFormatter formatter);

        void Unregister<TValue>();

        /// <summary>
        /// The formatter registered for the type, or the default one.
        /// </summary>
        [NotNull]
        IFormatter Get([NotNull] Type type);
    } //End of interface
    #endregion
} //End of namespace
