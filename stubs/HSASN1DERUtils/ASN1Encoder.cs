// Replacement for the HSASN1DERUtils library, which is not available: the DER TLV encoding that
// QuaveNia's PIVAPIWrapper.Connect uses to build a connection description.
using System;

namespace HSASN1DERUtils
{
    /// <summary>
    /// Represents the return codes of the ASN.1 DER encoder.
    /// </summary>
    public enum ASN1ReturnCode : uint
    {
        ASN1_OK = 0x00,

        /// <summary>
        /// A required array is null.
        /// </summary>
        ASN1_NULL_ARGUMENT = 0x01,

        /// <summary>
        /// A length or offset is negative or reaches past its array.
        /// </summary>
        ASN1_INVALID_LENGTH = 0x02
    }

    /// <summary>
    /// Exception carrying an <see cref="ASN1ReturnCode"/>.
    /// </summary>
    public class ASN1DERException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ASN1DERException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="value">The return code, added to the message.</param>
        public ASN1DERException(string message, ASN1ReturnCode value)
            : base(message + " ASN.1 Error: " + value.ToString())
        {
        }
    }

    /// <summary>
    /// ASN.1 DER encoder of tag-length-value entries.
    /// </summary>
    public static class ASN1Encoder
    {
        /// <summary>
        /// Encodes one TLV entry with a single-byte tag.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="length">Number of bytes of value to encode.</param>
        /// <param name="value">The value; may be null only when length is 0.</param>
        /// <param name="buffer">Set to the encoded entry.</param>
        /// <param name="bufferLength">Set to the size of the encoded entry.</param>
        /// <returns>ASN1ReturnCode.ASN1_OK when successful else the failure code</returns>
        public static ASN1ReturnCode CreateTLVEntry(byte tag, int length, byte[] value, ref byte[] buffer, ref int bufferLength)
        {
            if (value == null && length != 0)
            {
                return ASN1ReturnCode.ASN1_NULL_ARGUMENT;
            }

            if (length < 0 || (value != null && value.Length < length))
            {
                return ASN1ReturnCode.ASN1_INVALID_LENGTH;
            }

            // Short form below 0x80, else 0x80 + the count of length bytes, then the length
            // big-endian.
            int lengthBytes = 0;
            if (length >= 0x80)
            {
                for (int rest = length; rest != 0; rest >>= 8)
                {
                    lengthBytes++;
                }
            }

            byte[] entry = new byte[2 + lengthBytes + length];
            entry[0] = tag;
            entry[1] = (byte)(lengthBytes == 0 ? length : 0x80 + lengthBytes);
            for (int i = 0; i < lengthBytes; i++)
            {
                entry[1 + lengthBytes - i] = (byte)(length >> (8 * i));
            }

            if (length != 0)
            {
                Array.Copy(value, 0, entry, 2 + lengthBytes, length);
            }

            buffer = entry;
            bufferLength = entry.Length;

            return ASN1ReturnCode.ASN1_OK;
        }

        /// <summary>
        /// Appends encoded bytes after the first bufferLength bytes of buffer.
        /// </summary>
        /// <param name="source">The bytes to append from.</param>
        /// <param name="offset">Offset of the first byte in source.</param>
        /// <param name="length">Number of bytes to append.</param>
        /// <param name="buffer">Resized to exactly bufferLength + length; may be null when bufferLength is 0.</param>
        /// <param name="bufferLength">Used length of buffer; length is added to it.</param>
        /// <returns>ASN1ReturnCode.ASN1_OK when successful else the failure code</returns>
        public static ASN1ReturnCode AppendTLV(byte[] source, int offset, int length, ref byte[] buffer, ref int bufferLength)
        {
            if (source == null)
            {
                return ASN1ReturnCode.ASN1_NULL_ARGUMENT;
            }

            if (offset < 0 || length < 0 || length > source.Length - offset)
            {
                return ASN1ReturnCode.ASN1_INVALID_LENGTH;
            }

            Array.Resize(ref buffer, bufferLength + length);
            Array.Copy(source, offset, buffer, bufferLength, length);
            bufferLength += length;

            return ASN1ReturnCode.ASN1_OK;
        }
    }
}
