/*
 * Derives content ids: the MD5 hex of bytes, streams or a texture's raw data, and a hex string of
 * a colour's channels.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using JetBrains.Annotations;
using UnityEngine;

namespace FastVSL.Utils
{
    public static class HashExtension
    {
        private const string _COLOR_TO_HEX_FORMAT = "0x{0:X2}{1:X2}{2:X2}{3:X2}";

        /// <summary>
        /// One MD5 instance is shared by every call. It is not thread safe, so calls take turns
        /// on it.
        /// </summary>
        private static readonly HashAlgorithm _hashAlgorithm = MD5.Create();

        [NotNull]
        public static string ComputeObjectId([NotNull] this byte[] bytes)
        {
            byte[] hash;
            // Gives 32 lowercase hex characters with no prefix, so the same content hashed through
            // the stream overload yields a different id.
            lock (_hashAlgorithm) hash = _hashAlgorithm.ComputeHash(bytes);
            return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
        }

        [NotNull]
        public static string ComputeObjectId([NotNull] this Stream stream)
        {
            byte[] hash;
            lock (_hashAlgorithm) hash = _hashAlgorithm.ComputeHash(stream);
            // The md5- prefix makes stream ids differ from byte-array ids for identical content.
            return "md5-" + BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
        }

        [NotNull]
        public static string ComputeObjectId([NotNull] this Texture2D texture)
        {
            return texture.GetRawTextureData().ComputeObjectId();
        }

        [NotNull]
        public static string ComputeObjectId(this Color32 color)
        {
            // Two hex digits per channel in r, g, b, a order, e.g. (255, 0, 128, 255) gives
            // 0xFF0080FF.
            return string.Format(_COLOR_TO_HEX_FORMAT, color.r, color.g, color.b, color.a);
        }
    }
}
