/*
 * Converts identifiers between 16-byte GUIDs, 36-character UUID strings, 22-character URL-safe
 * Base64 strings, and 32-byte hashes written as URL-safe Base64 or hex. The string methods choose
 * their conversion from the length alone, so a string of a recognised length goes straight to the
 * matching decoder.
 */
using System;
using Microsoft.AspNetCore.WebUtilities;

namespace CALDATO.Xamarin.Common.Utils
{
    public static class IdUtils
    {
        /// <summary>
        /// Checks run in order: 32 bytes with Base64 format give URL-safe Base64, 16 bytes give a
        /// hyphenated GUID string, and anything else, including 32 bytes with another format, gives
        /// "0x" followed by hex.
        /// </summary>
        public static string ToEventStoreFormattedBinary(this byte[] b, BinaryFormat binaryFormat=BinaryFormat.Base64)
        {
            if (b.Length == 32 && binaryFormat == BinaryFormat.Base64)
                return WebEncoders.Base64UrlEncode(b);
            if (b.Length == 16)
                return new Guid(b).ToString();
            return "0x" + b.ToHexString();
        }
        
        public static string ToBase64Id(this byte[] b)
        {
            // 16 bytes encode to 22 characters once Base64Url drops the "==" padding.
            if (b.Length != 16)
                throw new InvalidOperationException($"Attempted Base64 Id conversion on bytes size () != 16");
            return WebEncoders.Base64UrlEncode(b);
        }
        
        /// <summary>
        /// A 36-character UUID is parsed to its 16 bytes and re-encoded as 22 characters; a
        /// 22-character input is returned unchanged and null stays null.
        /// </summary>
        public static string ToBase64Id(this string id) => id?.Length switch
        {
            null => null,
            22 => id,
            36 => WebEncoders.Base64UrlEncode(new Guid(id).ToByteArray()),
            _ => throw new ArgumentException(
                $"Expected a string of Length 22 (WebBase64) or 36 (UUID).  Received {id} which is length {id.Length}")
        };
        
        /// <summary>
        /// The inverse of the string ToBase64Id: a 22-character id is decoded to 16 bytes and
        /// formatted as a 36-character UUID.
        /// </summary>
        public static string ToUuidId(this string id) => id?.Length switch
        {
            null => null,
            22 => new Guid(WebEncoders.Base64UrlDecode(id)).ToString(),
            36 => id,
            _ => throw new ArgumentException(
                $"Expected a string of Length 22 (WebBase64) or 36 (UUID).  Received {id} which is length {id.Length}")
        };
        
        public static string ToBase64Hash(this byte[] b)
        {
            if (b.Length != 32)
                throw new InvalidOperationException($"Attempted Base64 Hash conversion on bytes size () != 32");
            return WebEncoders.Base64UrlEncode(b);
        }

        /// <summary>
        /// The length picks the decoder: 22 is a Base64 id, 36 a UUID, 64 hex for 32 bytes, and 42
        /// to 44 Base64, which covers a 32-byte hash whose unpadded form is 43 characters.
        /// </summary>
        public static byte[] ToByteArrayFromIdOrHash(this string id) => id switch
        {
            null or "" => null,
            { Length: 22 } => WebEncoders.Base64UrlDecode(id),
            { Length: 36 } => new Guid(id).ToByteArray(),
            { Length: 64 } => ByteArrayUtils.ToByteArrayFromHexString(id),
            { Length: 42 } or { Length: 43 } or { Length: 44 } => WebEncoders.Base64UrlDecode(id),
            _ => throw new InvalidOperationException($"Unable to convert the string {id} to a byte array.  It does not appear to be a UUID, base16 hash, or base64 hash.")
        };

        /// <summary>
        /// Decodes the URL-safe Base64 with no length check.
        /// </summary>
        public static byte[] ToByteArrayFromHashB64(this string hash) => WebEncoders.Base64UrlDecode(hash);

    }

}
