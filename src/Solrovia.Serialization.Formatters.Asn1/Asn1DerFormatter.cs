using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Solrovia.Serialization.Formatters.Asn1
{
    /// <summary>
    /// Writes and reads one <c>[DataContract]</c> object as a DER SEQUENCE whose fields carry
    /// implicit context tags numbered by their <c>[DataMember(Order = n)]</c>; [0] holds the type id.
    /// </summary>
    public sealed class Asn1DerFormatter
    {
        private static readonly Asn1Tag TypeIdTag = new Asn1Tag(TagClass.ContextSpecific, 0);

        private readonly HashTypeLookup typeLookup;

        private readonly bool includeTypeId;

        /// <summary>
        /// Initializes a new instance of the <see cref="Asn1DerFormatter"/> class that can only
        /// serialize, having no type lookup.
        /// </summary>
        public Asn1DerFormatter(bool includeTypeId, StreamingContext context)
            : this(null, includeTypeId, context)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Asn1DerFormatter"/> class. The context is
        /// accepted for callers' sake; DER encoding has no use for it.
        /// </summary>
        public Asn1DerFormatter(HashTypeLookup typeLookup, bool includeTypeId, StreamingContext context)
        {
            this.typeLookup = typeLookup;
            this.includeTypeId = includeTypeId;
        }

        /// <summary>
        /// Gets or sets a value indicating whether members holding their type's default are written.
        /// </summary>
        public bool SerializeDefaultValues { get; set; } = true;

        /// <summary>
        /// Writes the object as one DER element.
        /// </summary>
        public void Serialize(Stream stream, object graph)
        {
            AsnWriter writer = new AsnWriter(AsnEncodingRules.DER);
            writer.PushSequence();
            if (this.includeTypeId)
            {
                writer.WriteInteger(HashTypeLookup.GetTypeId(graph.GetType()), TypeIdTag);
            }

            foreach (KeyValuePair<int, PropertyInfo> member in GetMembers(graph.GetType()))
            {
                object value = member.Value.GetValue(graph);
                // Null has no DER form here, so it is never written.
                if (value == null || (!this.SerializeDefaultValues && value is ValueType && value.Equals(Activator.CreateInstance(value.GetType()))))
                {
                    continue;
                }

                Asn1Tag tag = new Asn1Tag(TagClass.ContextSpecific, member.Key);
                switch (value)
                {
                    case string text:
                        writer.WriteCharacterString(UniversalTagNumber.UTF8String, text, tag);
                        break;
                    case bool flag:
                        writer.WriteBoolean(flag, tag);
                        break;
                    case DateTime time:
                        writer.WriteUtcTime(new DateTimeOffset(time.ToUniversalTime()), tag);
                        break;
                    case byte[] bytes:
                        writer.WriteOctetString(bytes, tag);
                        break;
                    default:
                        writer.WriteInteger(Convert.ToInt32(value, CultureInfo.InvariantCulture), tag);
                        break;
                }
            }

            writer.PopSequence();
            stream.Write(writer.Encode());
        }

        /// <summary>
        /// Reads one element from the stream's position and leaves the stream just after it.
        /// </summary>
        /// <exception cref="SerializationException">The element is truncated or its type unknown.</exception>
        /// <exception cref="AsnContentException">The element is not valid DER.</exception>
        public object Deserialize(Stream stream)
        {
            long start = stream.Position;
            Asn1DerStreamReadWriter.ReadAsn1TypeByteFromStream(stream);
            int length = Asn1DerStreamReadWriter.ReadAsn1LengthBytesFromStream(stream);
            if (length < 0 || length > stream.Length - stream.Position)
            {
                throw new SerializationException("The ASN.1 element runs past the end of the data.");
            }

            byte[] element = new byte[stream.Position + length - start];
            stream.Position = start;
            stream.ReadExactly(element);

            AsnReader sequence = new AsnReader(element, AsnEncodingRules.DER).ReadSequence();
            Type type = null;
            if (!this.includeTypeId
                || this.typeLookup == null
                || !sequence.TryReadInt32(out int typeId, TypeIdTag)
                || !this.typeLookup.TryGetType(typeId, out type))
            {
                throw new SerializationException("The ASN.1 element's type id is unknown.");
            }

            object graph = Activator.CreateInstance(type);
            Dictionary<int, PropertyInfo> members = GetMembers(type).ToDictionary(member => member.Key, member => member.Value);
            while (sequence.HasData)
            {
                Asn1Tag tag = sequence.PeekTag();
                if (tag.TagClass == TagClass.ContextSpecific && members.TryGetValue(tag.TagValue, out PropertyInfo property))
                {
                    property.SetValue(graph, ReadValue(sequence, tag, property.PropertyType));
                }
                else
                {
                    // Fields this type doesn't know are skipped.
                    sequence.ReadEncodedValue();
                }
            }

            return graph;
        }

        private static IEnumerable<KeyValuePair<int, PropertyInfo>> GetMembers(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(property => new KeyValuePair<int, PropertyInfo>(property.GetCustomAttribute<DataMemberAttribute>()?.Order ?? -1, property))
                .Where(member => member.Key > 0)
                .OrderBy(member => member.Key);
        }

        private static object ReadValue(AsnReader reader, Asn1Tag tag, Type type)
        {
            // An enum's type code is that of its underlying integer.
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.String:
                    return reader.ReadCharacterString(UniversalTagNumber.UTF8String, tag);
                case TypeCode.Boolean:
                    return reader.ReadBoolean(tag);
                case TypeCode.DateTime:
                    return reader.ReadUtcTime(tag).UtcDateTime;
                case TypeCode.Int32:
                    return reader.TryReadInt32(out int number, tag)
                        ? (type.IsEnum ? Enum.ToObject(type, number) : number)
                        : throw new SerializationException("An ASN.1 integer field is out of range.");
                default:
                    return reader.ReadOctetString(tag);
            }
        }
    }

    /// <summary>
    /// Maps the type ids written at [0] to the <c>[DataContract]</c> types of some assemblies.
    /// </summary>
    public sealed class HashTypeLookup
    {
        private readonly Dictionary<int, Type> types = new Dictionary<int, Type>();

        /// <summary>
        /// Initializes a new instance of the <see cref="HashTypeLookup"/> class; an assembly may be
        /// listed more than once.
        /// </summary>
        public HashTypeLookup(List<Assembly> assemblies)
        {
            foreach (Type type in assemblies.SelectMany(assembly => assembly.GetTypes()))
            {
                if (!type.IsAbstract && type.IsDefined(typeof(DataContractAttribute), false))
                {
                    this.types[GetTypeId(type)] = type;
                }
            }
        }

        /// <summary>
        /// Gives the type's id: the FNV-1a 32-bit hash of its full name, the same in every process.
        /// </summary>
        public static int GetTypeId(Type type)
        {
            uint hash = 2166136261;
            foreach (char character in type.FullName)
            {
                hash = unchecked((hash ^ character) * 16777619);
            }

            return unchecked((int)hash);
        }

        /// <summary>
        /// Finds the type with the given id.
        /// </summary>
        public bool TryGetType(int typeId, out Type type)
        {
            return this.types.TryGetValue(typeId, out type);
        }
    }

    /// <summary>
    /// Helpers over <see cref="Asn1DerFormatter"/>.
    /// </summary>
    public static class Asn1Tools
    {
        /// <summary>
        /// Serializes the object to a new byte array.
        /// </summary>
        public static byte[] ToByteArray(Asn1DerFormatter formatter, object graph)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, graph);
                return stream.ToArray();
            }
        }
    }
}
