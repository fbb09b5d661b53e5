/*
 * Tests of Asn1Translator, which turns DER elements into typed messages and back. Contracts are
 * encoded with the formatter and passed to ToMessage, given either bytes or a stream. Anything the
 * translator cannot map is expected back as an UntranslatedEventMessage carrying the element's
 * bytes. A translator built with a nonzero offset is expected to shift the third address part on
 * decode and undo the shift in GetBytes, so the re-encoded bytes match the originals.
 */
using System;
using System.Formats.Asn1;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Solrovia.Commands.CommandsCommon;
using Solrovia.Core.Contracts;
using Solrovia.Core.Contracts.Messages;
using Solrovia.Emcs.Translation.Asn1;
using Solrovia.Events.EventsCommon;
using Solrovia.Messaging;
using Solrovia.Messaging.Enums;
using Solrovia.Serialization.Formatters.Asn1;
using Xunit;

namespace Solrovia.Emcs.Translation.Asn1.Tests
{
    public class Asn1TranslatorTests
    {
        /// <summary>
        /// Default source address; the offset tests expect its third part, 3, to become 103.
        /// </summary>
        private const string Source = "7.0.3.0.0";

        /// <summary>
        /// A fixed UTC time with whole seconds makes UtcTime encodings repeatable, so byte arrays
        /// can be compared for equality.
        /// </summary>
        private static readonly DateTime Time = new DateTime(2026, 12, 24, 8, 30, 0, DateTimeKind.Utc);

        /// <summary>
        /// Serialize-only formatter (no lookup) that writes the type id at [0] and leaves out
        /// default members.
        /// </summary>
        private static readonly Asn1DerFormatter Serializer = new Asn1DerFormatter(true, default(StreamingContext)) { SerializeDefaultValues = false };

        internal static byte[] Encode(MessageBase contract)
        {
            // Changes the contract passed in: the source is set only when null, and the timestamp
            // is always replaced.
            contract.SourceAddress ??= Source;
            contract.Timestamp = Time;
            return Asn1Tools.ToByteArray(Serializer, contract);
        }

        private static Message Translate(MessageBase contract)
        {
            return Assert.Single(new Asn1Translator(0).ToMessage(Encode(contract)));
        }

        [Fact]
        public void RawFallbackKeepsTheElementAndScansSourceAndTime()
        {
            var translator = new Asn1Translator(0);
            // An OCTET STRING holding three bytes, not a SEQUENCE; the expected result is the same
            // bytes raw, tagged with the translator's Encoding as Format.
            byte[] junk = { 0x04, 0x03, 0x61, 0x62, 0x63 };
            var raw = Assert.IsType<UntranslatedEventMessage>(Assert.Single(translator.ToMessage(junk)));
            Assert.Equal(junk, raw.Payload);
            Assert.Equal(translator.Encoding, raw.Format);

            var writer = new AsnWriter(AsnEncodingRules.DER);
            writer.PushSequence();
            // 12345 is a type id the lookup does not hold, but the asserts expect the source at
            // [4] and the time at [5] to be read anyway.
            writer.WriteInteger(12345, new Asn1Tag(TagClass.ContextSpecific, 0));
            writer.WriteCharacterString(UniversalTagNumber.UTF8String, "9.0.4.0.0", new Asn1Tag(TagClass.ContextSpecific, 4));
            writer.WriteUtcTime(Time, new Asn1Tag(TagClass.ContextSpecific, 5));
            writer.PopSequence();
            raw = Assert.IsType<UntranslatedEventMessage>(Assert.Single(translator.ToMessage(writer.Encode())));
            Assert.Equal("9.0.4.0.0", raw.SourceAddress);
            Assert.Equal(Time, raw.Timestamp);

            byte[] element = Encode(new ActiveEvent { Category = NodeCategory.EmcsDoor, EventName = "Open" });
            // Dropping the last three bytes makes the element run past the data; the expected
            // payload is the clipped bytes.
            byte[] clipped = element.Take(element.Length - 3).ToArray();
            Assert.Equal(clipped, Assert.Single(translator.ToMessage(clipped)).Payload);

            // A SEQUENCE tag followed by a long-form length octet that promises one more octet
            // that never comes.
            var cut = new MemoryStream(new byte[] { 0x30, 0x81 });
            Assert.Equal(cut.ToArray(), Assert.Single(translator.ToMessage(cut)).Payload);
            // The first call used up both bytes, so a second call on the same stream gives
            // nothing.
            Assert.Empty(translator.ToMessage(cut));

            // Empty input gives no message, not a raw one.
            Assert.Empty(translator.ToMessage(new byte[0]));
        }

        [Fact]
        public void EachCallReadsOneElementOfAStream()
        {
            byte[] first = Encode(new ActiveEvent { Category = NodeCategory.EmcsDoor, EventName = "Open" });
            byte[] second = Encode(new ActiveEvent { Category = NodeCategory.EmcsSite, EventName = "Armed" });
            var stream = new MemoryStream(first.Concat(second).ToArray());
            var translator = new Asn1Translator(0);

            // Each call reads one element and leaves the stream at the next; the third call finds
            // it empty.
            Assert.IsType<DoorEventMessage>(Assert.Single(translator.ToMessage(stream)));
            Assert.IsType<SiteEventMessage>(Assert.Single(translator.ToMessage(stream)));
            Assert.Empty(translator.ToMessage(stream));
        }

        [Fact]
        public void OffsetIsAddedOnDecodeAndRemovedOnEncode()
        {
            var translator = new Asn1Translator(100);
            byte[] element = Encode(new LegacyCardEvent { Category = NodeCategory.EmcsDoor, Address = "7.0.3.5.12", EventName = "CardAccepted" });
            // With offset 100, both the source address and the event address get 100 added to
            // their third part.
            var door = Assert.IsType<DoorCardEvent>(Assert.Single(translator.ToMessage(element)));

            Assert.Equal("7.0.103.0.0", door.SourceAddress);
            Assert.Equal("7.0.103.5.12", door.EventAddress.ToString());
            // GetBytes removes the offset again, so the bytes match the original encoding exactly.
            Assert.Equal(element, translator.GetBytes(door));

            // 0x05 0x00 is a DER NULL, which can only come back raw.
            Message raw = Assert.Single(translator.ToMessage(new byte[] { 0x05, 0x00 }));
            // For a raw message GetBytes is expected to return the payload array itself, not a
            // copy.
            Assert.Same(raw.Payload, translator.GetBytes(raw));
        }

        [Fact]
        public void EventsMapToTheirClassesByCategoryAndName()
        {
            Assert.IsType<DoorEventMessage>(Translate(new ActiveEvent { Category = NodeCategory.EmcsDoor, EventName = "Open" }));
            // The event address is checked as 7.0.3.1.0 even though the contract sets no Address.
            var change = Assert.IsType<ControllerConfigurationChangeEvent>(Translate(new ActiveEvent { Category = NodeCategory.EmcsController, EventName = "ConfigurationChange" }));
            Assert.Equal(OpenSolroviaObjectType.ControllerSS, change.ObjectType);
            Assert.Equal("7.0.3.1.0", change.EventAddress.ToString());
            var download = Assert.IsType<DeviceSoftwareDownloadEvent>(Translate(new SoftwareDownloadEvent { Category = NodeCategory.EmcsController, EventName = "SoftwareDownload" }));
            Assert.Equal(SoftwareDownloadState.Starting, download.StateValue);
            Assert.IsType<SiteStatusEvent>(Translate(new NodeStateEvent { Category = NodeCategory.EmcsSite, EventName = "Online" }));

            Assert.IsType<UntranslatedEventMessage>(Translate(new ActiveEvent { Category = NodeCategory.EmcsController, EventName = "Unheard" }));
            // With no category set, a known name is still not translated.
            Assert.IsType<UntranslatedEventMessage>(Translate(new ActiveEvent { EventName = "Open" }));

            // A name whose decoded type disagrees comes back as the element's bytes.
            byte[] element = Encode(new ActiveEvent { Category = NodeCategory.EmcsController, EventName = "PowerFail" });
            // The whole element is expected as the payload.
            var raw = Assert.IsType<UntranslatedEventMessage>(Assert.Single(new Asn1Translator(0).ToMessage(element)));
            Assert.Equal(element, raw.Payload);
        }

        [Fact]
        public void ControllerMasterKeyCommandIsTranslatedAndReencoded()
        {
            var translator = new Asn1Translator(100);
            byte[] key = { 1, 2, 3 };
            byte[] element = Encode(new SetMasterKeyCommand { Category = NodeCategory.EmcsController, Address = "7.0.3.1.0", MasterKey = key });
            var command = Assert.IsType<ControllerMasterKeyCommand>(Assert.Single(translator.ToMessage(element)));
            Assert.Equal("7.0.103.0.0", command.SourceAddress);
            Assert.Equal("7.0.103.1.0", command.Address);
            // The translated command keeps the decoded contract, so the key can still be read from
            // it.
            Assert.Equal(key, ((SetMasterKeyCommand)command.GetUnderlyingMessage()).MasterKey);

            // Decoding GetBytes' output checks that both addresses lose the offset and the other
            // fields survive.
            var decoded = (SetMasterKeyCommand)Asn1DerFormatterTests.Deserializer.Deserialize(new MemoryStream(translator.GetBytes(command)));
            Assert.Equal(NodeCategory.EmcsController, decoded.Category);
            Assert.Equal(Source, decoded.SourceAddress);
            Assert.Equal("7.0.3.1.0", decoded.Address);
            Assert.Equal(key, decoded.MasterKey);

            element = Encode(new UpdateCommand { Category = NodeCategory.EmcsController });
            // An UpdateCommand has no mapping and comes back as its own bytes.
            Assert.Equal(element, Assert.IsType<UntranslatedEventMessage>(Assert.Single(translator.ToMessage(element))).Payload);
        }

        [Fact]
        public void ResponsesKeepBusyAndCollapseOtherFailures()
        {
            // IsSuccess is true, yet a Busy failure reason is expected to give a Busy NakReason.
            var tag = Assert.IsType<ControllerScratchDataResponse>(Translate(new ControllerTagResponse { Category = NodeCategory.EmcsController, IsSuccess = true, FailureReason = CommandFailureReason.Busy }));
            Assert.Equal(ReasonType.Busy, tag.NakReason);
            Assert.Equal(MessageType.Command, tag.ResponseToType);

            // With no failure reason set, the door response is expected to become a plain
            // ResponseMessage with Fail.
            var failed = Assert.IsType<ResponseMessage>(Translate(new ControllerTagResponse { Category = NodeCategory.EmcsDoor }));
            Assert.Equal(ReasonType.Fail, failed.NakReason);
        }
    }
}
