using System;
using System.Formats.Asn1;
using System.IO;
using System.Text;

namespace Solrovia.Serialization.Formatters.Asn1
{
    /// <summary>
    /// The ASN.1 universal tag numbers this library reads by hand.
    /// </summary>
    public enum UniversalType
    {
        /// <summary>A UTF-8 string.</summary>
        Utf8String = 12,
        /// <summary>A UTC time.</summary>
        UtcTime = 23
    }

    /// <summary>
    /// An element's identifier octet.
    /// </summary>
    public sealed class Asn1TypeField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Asn1TypeField"/> class.
        /// </summary>
        public Asn1TypeField(int identifier)
        {
            this.Asn1Type = identifier & 0x1F;
        }

        /// <summary>
        /// Gets the tag number, the identifier's low five bits.
        /// </summary>
        public int Asn1Type { get; }
    }

    /// <summary>
    /// Reads the parts of a DER element straight from a stream.
    /// </summary>
    public static class Asn1DerStreamReadWriter
    {
        /// <summary>
        /// Reads an element's identifier octet.
        /// </summary>
        /// <exception cref="EndOfStreamException">The stream has ended.</exception>
        public static Asn1TypeField ReadAsn1TypeByteFromStream(Stream stream)
        {
            return new Asn1TypeField(ReadByte(stream));
        }

        /// <summary>
        /// Reads a length in short or long form. A long form of more than 31 bits gives a
        /// meaningless, possibly negative, value.
        /// </summary>
        /// <exception cref="EndOfStreamException">The stream has ended.</exception>
        public static int ReadAsn1LengthBytesFromStream(Stream stream)
        {
            int first = ReadByte(stream);
            if (first < 0x80)
            {
                return first;
            }

            int length = 0;
            for (int i = 0; i < (first & 0x7F); i++)
            {
                length = (length << 8) | ReadByte(stream);
            }

            return length;
        }

        /// <summary>
        /// Reads a string's content of the given length.
        /// </summary>
        /// <exception cref="EndOfStreamException">The stream has ended.</exception>
        public static string ReadAsn1StringFromStream(Stream stream, int length, UniversalType type)
        {
            byte[] content = new byte[length];
            stream.ReadExactly(content);
            return (type == UniversalType.Utf8String ? Encoding.UTF8 : Encoding.ASCII).GetString(content);
        }

        private static int ReadByte(Stream stream)
        {
            int value = stream.ReadByte();
            if (value < 0)
            {
                throw new EndOfStreamException();
            }

            return value;
        }
    }

    /// <summary>
    /// Reads DER values from their bare content.
    /// </summary>
    public static class Asn1Der
    {
        /// <summary>
        /// Reads a time from the first <paramref name="length"/> bytes of content of the given
        /// type, or gives null when they are not such a time.
        /// </summary>
        public static DateTime? ReadDateTime(byte[] content, int length, UniversalType type)
        {
            if (length < 0 || length > 127 || length > content.Length)
            {
                return null;
            }

            byte[] element = new byte[length + 2];
            element[0] = (byte)type;
            element[1] = (byte)length;
            Array.Copy(content, 0, element, 2, length);
            try
            {
                return new AsnReader(element, AsnEncodingRules.DER).ReadUtcTime().UtcDateTime;
            }
            catch (AsnContentException)
            {
                return null;
            }
        }
    }
}
