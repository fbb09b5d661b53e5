using System.Collections.Generic;
using System.Formats.Asn1;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Solrovia.Core.Contracts;
using Solrovia.Events.EventsCommon;
using Solrovia.Serialization.Formatters.Asn1;
using Xunit;

namespace Solrovia.Emcs.Translation.Asn1.Tests
{
    public class Asn1DerFormatterTests
    {
        /// <summary>
        /// Deserialize only works with a type lookup and includeTypeId true; otherwise it throws
        /// SerializationException. The lookup covers every non-abstract [DataContract] type in
        /// ActiveEvent's assembly.
        /// </summary>
        internal static readonly Asn1DerFormatter Deserializer = new Asn1DerFormatter(
            new HashTypeLookup(new List<Assembly> { typeof(ActiveEvent).Assembly }),
            true,
            default(StreamingContext));

        [Fact]
        public void LongFormLengthReadsBackWhole()
        {
            string name = new string('x', 300);
            byte[] element = Asn1TranslatorTests.Encode(new ActiveEvent { EventName = name });
            // 0x82 means a long-form length with two octets, so the sequence content is between
            // 256 and 65535 bytes.
            Assert.Equal(0x82, element[1]);
            var stream = new MemoryStream(element);
            Assert.Equal(name, ((ActiveEvent)Deserializer.Deserialize(stream)).EventName);
            // The stream position equal to the element's length shows Deserialize stops just after
            // the element.
            Assert.Equal(element.Length, stream.Position);
        }

        [Fact]
        public void DefaultValueIsNotWritten()
        {
            // Encode writes with SerializeDefaultValues false, so members left at null or at their
            // type's default are not written.
            byte[] element = Asn1TranslatorTests.Encode(new SoftwareDownloadEvent { Category = NodeCategory.EmcsController, EventName = "SoftwareDownload" });
            AsnReader fields = new AsnReader(element, AsnEncodingRules.DER).ReadSequence();
            var tags = new List<int>();
            while (fields.HasData)
            {
                tags.Add(fields.PeekTag().TagValue);
                fields.ReadEncodedValue();
            }

            // Tag 0 is the type id; every other member order is missing because it was null or
            // held its default.
            Assert.Equal(new[] { 0, 1, 4, 5, 6 }, tags);
        }

        [Fact]
        public void ReadDateTimeGivesNullForOtherContent()
        {
            byte[] content = Encoding.ASCII.GetBytes("not a time");
            // ReadDateTime puts a UtcTime header before the content; the parse fails and the
            // AsnContentException becomes null.
            Assert.Null(Asn1Der.ReadDateTime(content, content.Length, UniversalType.UtcTime));
        }
    }
}
