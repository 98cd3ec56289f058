/*
 * Maps exact types to the formatter that stores them and falls back to one shared XmlFormatter for
 * any type without an entry. Context registers a PngFormatter for Texture2D this way, and the file
 * container calls Get for a formatter on every read and write.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

//------------------------------------------------------------------------------
namespace FastVSL.Core.Data.Formatters
//------------------------------------------------------------------------------
{
    #region Class implementing IFormatterManager interface

    /// <summary>
    /// Class implementing IFormatterManager interface.
    /// It picks the formatter registered for a type, XML by default.
    /// </summary>
    public class FormatterManager : IFormatterManager
    //------------------------------------------------------------------------------
    {
        #region Private Fields
        //------------------------------------------------------------------------------
        private readonly IDictionary<Type, IFormatter> _formatters = new Dictionary<Type, IFormatter>();
        /// <summary>
        /// One instance is shared by all unregistered types; XmlFormatter has no fields besides a
        /// constant.
        /// </summary>
        private readonly IFormatter _defaultFormatter = new XmlFormatter();
        #endregion

        #region External Methods
        //------------------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="FormatterManager"/> class.
        /// </summary>
        //------------------------------------------------------------------------------
        public FormatterManager()
        {
        }
        #endregion

        #region IFormatterManager Interface Implementation
        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public void Register<TValue>(IFormatter formatter)
        {
            #region Precondition Assertions
            #endregion

            // Dictionary.Add throws ArgumentException when the type already has a formatter, so
            // replacing one needs Unregister first.
            _formatters.Add(typeof(TValue), formatter);
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public void Unregister<TValue>()
        {
            // Removing a type that has no entry does nothing; afterwards the type falls back to
            // the default formatter.
            _formatters.Remove(typeof(TValue));
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public IFormatter Get(Type type)
        {
            #region Precondition Assertions
            #endregion

            // The lookup uses the exact type, so a subclass of a registered type still gets the
            // XML default.
            return !_formatters.ContainsKey(type) ? _defaultFormatter : _formatters[type];
        }
        #endregion
    } //End of class
    #endregion
} //End of namespace
