/*
 * Stores Texture2D objects as raw PNG bytes. Serialize encodes the texture and writes the bytes
 * with no length prefix; Deserialize reads the stream to its end and decodes the bytes through
 * LoadImage. The Unity calls run directly when the caller is on the thread recorded in
 * _mainThreadId and are otherwise passed to TaskUtil.InvokeInMainThread. A decode that fails or
 * yields an 8x8 texture ends in InvalidTexture.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using FastVSL.Utils;
using JetBrains.Annotations; // Used for color coding with ReSharper

//------------------------------------------------------------------------------
namespace FastVSL.Core.Data.Formatters
//------------------------------------------------------------------------------
{
    #region Sealed class implementing IFormatter interface

    /// <summary>
    /// Class implementing IFormatter interface.
    /// Converts a texture to/from PNG format.
    /// </summary>
    public class PngFormatter : IFormatter
    //------------------------------------------------------------------------------
    {
        #region Exceptions
        //------------------------------------------------------------------------------
        /// <summary>
        /// Exception InvalidTexture.
        /// </summary>
        //------------------------------------------------------------------------------
        public class InvalidTexture : ArgumentException
        //------------------------------------------------------------------------------
        {
            #region External Methods
            /// <summary>
            /// Only code in this assembly can create it; Deserialize throws it when the bytes do
            /// not give an accepted texture.
            /// </summary>
            internal InvalidTexture(string message, string paramName) : base(message, paramName)
            {
            }
            #endregion
        }

        //------------------------------------------------------------------------------
        /// <summary>
        /// Exception InvalidReturnValueType.
        /// </summary>
        //------------------------------------------------------------------------------
        public class InvalidReturnValueType : Exception
        //------------------------------------------------------------------------------
        {
            #region External Methods
            /// <summary>
            /// Deserialize throws this when the requested TValue cannot hold a Texture2D, for
            /// example string.
            /// </summary>
            internal InvalidReturnValueType(string message) : base(message)
            {
            }
            #endregion
        }
        #endregion
        #region private constants

        /// <summary>
        /// Returned only for Texture2D. For any other type GetPreferredExtension gives null, and
        /// the file container then stores keys without an extension.
        /// </summary>
        private const string _PREFFERED_EXTENSION = "png";
        private const string _ERROR_MESSAGE_FORMAT = "PngFormatter can serialize/deserialize only 'UnityEngine.Texture2D' objects, but got '{0}'";

        /// <summary>
        /// LoadImage treats a decoded texture of this width and height as failure. For example,
        /// 8x8 is rejected, but 8x100 and 100x8 images are kept.
        /// </summary>
        private const int _DUMMY_TEXTURE_SIZE = 8;
        /// <summary>
        /// Bytes read per pass; the loop repeats as often as needed, so larger images are still
        /// read whole.
        /// </summary>
        private const int _CHUNK_SIZE = 4096;
        #endregion Constants

        #region Private Fields
        //------------------------------------------------------------------------------
        private static readonly int _mainThreadId = Thread.CurrentThread.ManagedThreadId;
        #endregion

        #region External Methods
        //------------------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="PngFormatter"/> class.
        /// </summary>
        //------------------------------------------------------------------------------
        public PngFormatter()
        {
        }
        #endregion

        #region IFormatter Interface Implementation
        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public string GetPreferredExtension(Type type)
        {
            // A subclass of Texture2D also gets null, because the comparison is exact.
            return typeof(Texture2D) != type ? null : _PREFFERED_EXTENSION;
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public void Serialize<TValue>(Stream stream, TValue value, Type type)
        {
            #region Precondition Assertions
            var texture = value as Texture2D;
            if (texture == null)
            {
                // A null value ends here too, and the message names TValue, not the runtime type
                // of value.
                throw new ArgumentException(string.Format(_ERROR_MESSAGE_FORMAT, typeof(TValue).Name), "value");
            }
            #endregion

            Func<byte[]> encode = () => texture.EncodeToPNG();

            var binaryWriter = new BinaryWriter(stream);
            // Encoding has to run on the recorded thread, so other threads hand the lambda over
            // and use the bytes it returns.
            var data = Thread.CurrentThread.ManagedThreadId == _mainThreadId ? encode() : TaskUtil.InvokeInMainThread(encode);
            // BinaryWriter.Write(byte[]) writes just the bytes, so the file is a plain PNG that
            // Deserialize reads to the end.
            binaryWriter.Write(data);
            // The writer is flushed but not disposed, so the stream stays open for the caller to
            // close.
            binaryWriter.Flush();
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public TValue Deserialize<TValue>(Stream stream, Type type)
        {
            #region Precondition Assertions
            #endregion

            // This passes for Texture2D and its base types, such as Texture or object, so the
            // texture can be returned as any of them.
            if (!typeof(TValue).IsAssignableFrom(typeof(Texture2D)))
            {
                throw new InvalidReturnValueType(string.Format(_ERROR_MESSAGE_FORMAT, typeof(TValue).Name));
            }

            byte[] buffer;
            // Disposing the BinaryReader also closes the underlying stream.
            using (var reader = new BinaryReader(stream))
            {
                using (var ms = new MemoryStream())
                {
                    var chunk = new byte[_CHUNK_SIZE];
                    int bytesRead;
                    // Read returns 0 only at end of stream, so the loop collects everything that
                    // remains.
                    while ((bytesRead = reader.Read(chunk, 0, chunk.Length)) != 0)
                    {
                        ms.Write(chunk, 0, bytesRead);
                    }
                    buffer = ms.ToArray();
                }
            }

            Texture2D texture = LoadImage(buffer);
            if (texture == null)
            {
                throw new InvalidTexture("Stream doesn't contain a PNG texture.", "stream");
            }
            // The cast goes through object because a generic TValue cannot be converted from
            // Texture2D directly.
            return (TValue) (object) texture;
        }
        #endregion

        #region Public Methods
        //------------------------------------------------------------------------------
        /// <summary>
        /// Wraps a call for Unity API.
        /// Because Unity API is not thread safe, it should be called 
        /// in the main trhead even if it is accessable from other threads.
        /// The difference from a raw API call is that this call can be 
        /// safely called from any thread.
        /// </summary>
        //------------------------------------------------------------------------------
        public static Texture2D LoadImage([NotNull] Byte[] data)
        {
            Texture2D texture = null;
            Action action = () =>
                {
                    // When LoadImage succeeds, the starting 2x2 size is replaced by the decoded
                    // image's size.
                    texture = new Texture2D(2, 2); // any size, to be replaced by image size
                    if (texture.LoadImage(data) &&
                        !((texture.width == _DUMMY_TEXTURE_SIZE) && (texture.height == _DUMMY_TEXTURE_SIZE)))
                    {
                        return; // success
                    }
                    // A rejected texture is destroyed at once, so a failed load leaves no
                    // Texture2D behind and the method returns null.
                    UnityEngine.Object.DestroyImmediate(texture);
                    texture = null;
                };

            if (Thread.CurrentThread.ManagedThreadId != _mainThreadId)
            {
                // The result is read from the captured texture variable after this call returns.
                TaskUtil.InvokeInMainThread(action);
            }
            else
            {
                action();
            }
            return texture;
        }
        #endregion
    } //End of class
    #endregion
} //End of namespace
