/*
 * Stores any value as XML with an XmlSerializer built for the type argument, or for TValue when
 * that argument is null. Writing goes through a UTF-8 StreamWriter, and reading goes through an
 * XmlReader that rejects DTDs. Every type gets the xml extension, so the file container names all
 * such files key.xml and Query searches for *.xml.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

//------------------------------------------------------------------------------
namespace FastVSL.Core.Data.Formatters
//------------------------------------------------------------------------------
{
    #region Sealed class implementing IFormatter interface

    /// <summary>
    /// Class implementing IFormatter interface.
    /// Converts data to/from XML format.
    /// </summary>
    public class XmlFormatter : IFormatter
    //------------------------------------------------------------------------------
    {
        #region private constants

        private const string _PREFFERED_EXTENSION = "xml";
        #endregion Constants

        #region External Methods
        //------------------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="XmlFormatter"/> class.
        /// </summary>
        //------------------------------------------------------------------------------
        public XmlFormatter()
        {
        }
        #endregion

        #region IFormatter Interface Implementation
        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public string GetPreferredExtension(Type type)
        {
            // The type is ignored, so every type maps to "xml".
            return _PREFFERED_EXTENSION;
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public void Serialize<TValue>(Stream stream, TValue value, Type type)
        {
            var writer = new StreamWriter(stream, Encoding.UTF8);
            // The type argument decides the XML layout, so a value has to be read back with the
            // same type passed to Deserialize.
            var serializer = new XmlSerializer(type ?? typeof(TValue));
            serializer.Serialize(writer, value);
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public TValue Deserialize<TValue>(Stream stream, Type type)
        {
            #region Precondition Assertions
            #endregion

            // Disposing the reader also closes the stream that was passed in.
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                var serializer = new XmlSerializer(type ?? typeof(TValue));
                // DtdProcessing.Prohibit makes a document with a DTD throw XmlException, and a
                // null resolver stops external resources from being loaded.
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (var xmlReader = XmlReader.Create(reader, settings))
                {
                    // The cast throws InvalidCastException when the object read is not assignable
                    // to TValue.
                    return (TValue) serializer.Deserialize(xmlReader);
                }
            }
        }
        #endregion
    } //End of class
    #endregion
} //End of namespace
