/*
 * Turns one ASN.1 DER element from a controller stream into internal messages, and encodes
 * internal messages back into DER. ToMessage first tries the formatter's typed decode and sends
 * the result to createEventFromAsn1Event, createCommandFromAsn1Command or
 * createResponseFromAsn1Event by the interface it implements. If the decode fails, or yields
 * something that isn't translated, it rewinds and wraps the raw element bytes in an
 * UntranslatedEventMessage. It first scans the element's fields to recover a source address and
 * timestamp where it can. The controller offset is added to decoded messages and removed again in
 * GetBytes just before encoding, so stored and wire addressing stay consistent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Solrovia.Commands.CommandsCommon;
using Solrovia.Core.Contracts;
using Solrovia.Core.Contracts.Messages;
using Solrovia.Diagnostics;
using Solrovia.Emcs.ProtocolService.Contracts;
using Solrovia.Events.EventsCommon;
using Solrovia.Messaging;
using Solrovia.Messaging.Enums;
using Solrovia.Serialization.Formatters.Asn1;
using Solrovia.Server.Configuration;

namespace Solrovia.Emcs.Translation.Asn1
{
    /// <summary>
    /// Translator for handling ASN.1 to solrovia2 messages.
    /// </summary>
    public sealed class Asn1Translator : IPackedMessageTranslator<Message>
    {
        private static readonly SolroviaLogger log = SolroviaLogger.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The same value goes to AddControllerOffset on every decoded message and to
        /// RemoveControllerOffset on every encoded one, so the two directions must keep using this
        /// single value.
        /// </summary>
        private readonly int controllerOffset;

        /// <summary>
        /// Decoding needs a type lookup to resolve incoming elements to concrete classes, so it has
        /// its own formatter instance separate from the serializer below.
        /// </summary>
        private readonly Asn1DerFormatter deserializer;

        private readonly Asn1DerFormatter serializer = new Asn1DerFormatter(true, default(StreamingContext)) { SerializeDefaultValues = false };

        /// <summary>
        /// Initializes a new instance of the <see cref="Asn1Translator"/> class.
        /// </summary>
        /// <param name="controllerOffset">Offset within any controller IDs.</param>
        public Asn1Translator(int controllerOffset)
        {
            this.controllerOffset = controllerOffset;
            // The lookup covers the assemblies that define ActiveEvent and UpdateCommand, so the
            // deserializer can map decoded data to event and command types defined there.
            var typeLookup = new HashTypeLookup(new List<Assembly>
            {
                typeof (ActiveEvent).Assembly,
                typeof (UpdateCommand).Assembly
            });
            this.deserializer = new Asn1DerFormatter(typeLookup, true, default(StreamingContext));
        }

        /// <summary>
        /// Creates a new message (or messages) from a byte array.
        /// </summary>
        /// <param name="data">Byte array containing the message.</param>
        /// <returns>New messages instance(s).</returns>
        public ICollection<Message> ToMessage(byte[] data)
        {
            // Wraps the array in a stream starting at position 0, so the whole buffer is offered
            // to the stream overload.
            return ToMessage(new MemoryStream(data));
        }

        /// <summary>
        /// Creates a new message (or messages) from a byte array.
        /// </summary>
        /// <param name="data">Byte array containing the message.</param>
        /// <returns>New messages instance(s).</returns>
        public ICollection<Message> ToMessage(Stream data)
        {
            List<Message> messages = new List<Message>();
            // An exhausted or empty stream returns an empty list. Otherwise at most one top-level
            // element is handled per call; the caller must call again for any further elements.
            if (data.Position < data.Length)
            {
                // Remembered so the raw fallback below can rewind to the start of this element
                // after a failed or unused decode.
                long posStart = data.Position;
                object deserialized;
                try
                {
                    deserialized = this.deserializer.Deserialize(data);
                }
                catch (Exception exception)
                {
                    // A decode failure is logged and not rethrown: clearing deserialized sends the
                    // bytes down the untranslated path instead.
                    log.Error("Deserialize exception : ", exception);
                    deserialized = null;
                }
                
                // The checks run in order: event, then command, then response. A type implementing
                // more than one interface is handled by the first that matches.
                var eventMessage = deserialized as IEventMessage;
                if (eventMessage != null)
                {
                    Message msg = createEventFromAsn1Event(eventMessage);
                    if (msg != null)
                    {
                        messages.Add(msg);
                    }
                    else
                    {
                        // An event whose name and decoded type disagree comes back as raw bytes,
                        // like a rejected command.
                        deserialized = null;
                    }
                }
                else
                {
                    var commandMessage = deserialized as ICommandMessage;
                    if (commandMessage != null)
                    {
                        Message msg = createCommandFromAsn1Command(commandMessage);
                        if (msg != null)
                        {
                            messages.Add(msg);
                        }
                        else
                        {
                            log.WarnFormat("Discarding command from controller: {0}", deserialized.GetType().Name);
                            // Clearing this means a command that createCommandFromAsn1Command
                            // rejects is not dropped outright: it still comes back as a raw
                            // untranslated event built from its bytes.
                            deserialized = null;
                        }
                    }
                    else
                    {
                        var responseMessage = deserialized as IResponseMessage;
                        if (responseMessage != null)
                        {
                            Message msg = createResponseFromAsn1Event(responseMessage);
                            messages.Add(msg);
                        }
                        else
                        {
                            // Any other decoded type is also sent to the raw path.
                            deserialized = null;
                        }
                    }
                }

                // It was something else so lets still accept it
                if (deserialized == null)
                {
                    // These defaults stand if the field scan below finds no address or time, or
                    // fails before reaching them: the current system's ControllerSS address and
                    // the receive time.
                    LogicalAddress sourceAddress = new LogicalAddress(
                        ComponentIdentification.Current.SystemId,
                        NodeType.ControllerSS);
                    DateTime timestamp = DateTime.UtcNow;
                    long length = 0;

                    // The failed or unused decode may have moved the stream, so reading restarts
                    // at the element's first byte.
                    data.Position = posStart;
                    try
                    {
                        Asn1DerStreamReadWriter.ReadAsn1TypeByteFromStream(data);
                        int sequenceContentLength = Asn1DerStreamReadWriter.ReadAsn1LengthBytesFromStream(data);
                        long contentStart = data.Position;
                        // The position just after the tag and length, where the content starts.
                        // Example: posStart 0, with the tag and length taking 2 bytes and a
                        // content length of 30, gives contentStart 2 and a total element length
                        // of 30 + 2 - 0 = 32.
                        length = sequenceContentLength + contentStart - posStart;
                        // Walks each child field inside the outer element's content, stopping at
                        // its declared end.
                        while (data.Position < contentStart + sequenceContentLength)
                        {
                            Asn1TypeField field = Asn1DerStreamReadWriter.ReadAsn1TypeByteFromStream(data);
                            int len = Asn1DerStreamReadWriter.ReadAsn1LengthBytesFromStream(data);
                            // Rejects a negative length, or one that runs past the end of the
                            // stream, before any buffer is sized from it. The throw lands in the
                            // catch below, which keeps any address or time already found.
                            if (len < 0 || len > data.Length - data.Position)
                            {
                                throw new InvalidDataException("ASN.1 field length exceeds the available data");
                            }

                            switch (field.Asn1Type)
                            {
                                case 4:
                                    // A field of type 4 is read as a UTF-8 string and parsed as
                                    // the logical source address. A parse failure also ends the
                                    // scan through the catch.
                                    string source = Asn1DerStreamReadWriter.ReadAsn1StringFromStream(
                                        data,
                                        len,
                                        UniversalType.Utf8String);
                                    sourceAddress = LogicalAddress.Parse(source);
                                    break;

                                case 5:
                                    // A field of type 5 is read as UTC time. If it can't be
                                    // decoded the timestamp becomes DateTime.MinValue, not the
                                    // receive time.
                                    byte[] timeBuf = new byte[len];
                                    data.Read(timeBuf, 0, timeBuf.Length);
                                    timestamp = Asn1Der.ReadDateTime(timeBuf, timeBuf.Length, UniversalType.UtcTime).GetValueOrDefault(DateTime.MinValue);
                                    break;

                                default:
                                    // Fields of any other type are skipped by moving past their
                                    // content.
                                    data.Position += len;
                                    break;
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // The scan is best-effort. Values set before the failure are kept, and the
                        // raw message is still produced.
                        log.Error("Error finding source address of unrecognised event", exception);
                    }

                    // Keeps the copy within the bytes actually present. Example: a stream of 20
                    // bytes from posStart with a header claiming 32 bytes gives a length of 20. A
                    // length left at 0 by an early failure takes the rest, so the stream moves on.
                    long available = data.Length - posStart;
                    if (length <= 0 || length > available)
                    {
                        length = available;
                    }

                    byte[] messageBuf = new byte[length];
                    data.Position = posStart;
                    // The stream is rewound once more so the stored payload is the element exactly
                    // as received, header included.
                    data.Read(messageBuf, 0, (int)length);

                    // Create an untranslated event message holding the raw contents
                    Message unknownMessage = new UntranslatedEventMessage(
                        sourceAddress,
                        sourceAddress,
                        timestamp,
                        null,
                        this.Encoding,
                        messageBuf);
                    messages.Add(unknownMessage);
                }
            }

            // Applied after translation to every message in the list, including raw untranslated
            // ones.
            foreach (Message message in messages)
            {
                message.AddControllerOffset(this.controllerOffset);
            }

            return messages;
        }

        /// <summary>
        /// Serializes a message into the protocol's format.
        /// </summary>
        /// <param name="message">Message instance to serialize.</param>
        /// <returns>Byte array containing the serialized message.</returns>
        public byte[] GetBytes(Message message)
        {
            // A message that already carries ASN.1 bytes is returned unchanged. It is not
            // re-encoded and no offset is removed.
            if (message.Format == MessageFormat.ASN1 && message.Payload != null)
            {
                return message.Payload;
            }
            
            byte[] serialized = null;
            using (MemoryStream ms = new MemoryStream())
            {
                // When there is no underlying message, nothing is encoded and the method returns
                // null.
                IMessageBase underlyingMessage = message.GetUnderlyingMessage();
                if (underlyingMessage != null)
                {
                    CommandMessage asCommand = message as CommandMessage;
                    if (asCommand != null)
                    {
                        // We need to set the network category so that the controller recognises it.
                        switch (asCommand.ObjectType)
                        {
                            // Only these object types get the controller category. Any other
                            // command keeps whatever Category its underlying message already has.
                            case (OpenSolroviaObjectType)4:
                            case (OpenSolroviaObjectType)10:
                            case OpenSolroviaObjectType.ControllerSS:
                            case (OpenSolroviaObjectType)27:
                            case (OpenSolroviaObjectType)35:
                            case (OpenSolroviaObjectType)36:
                                underlyingMessage.Category = NodeCategory.EmcsController; // Must not be Invalid
                                break;
                        }
                    }

                    // Reverses the offset that ToMessage added, so the controller receives
                    // addresses in its own numbering before the message is encoded.
                    underlyingMessage.RemoveControllerOffset(this.controllerOffset);
                    serialized = Asn1Tools.ToByteArray(this.serializer, underlyingMessage);
                }
            }

            return serialized;
        }

        /// <summary>
        /// Gets a value indicating what message format this translator handles.
        /// </summary>
        public MessageFormat Encoding => MessageFormat.ASN1;

        /// <summary>
        /// Only a SetMasterKeyCommand in the controller category is translated, into a
        /// ControllerMasterKeyCommand. It takes its source and target from the parsed address
        /// strings, a two-minute TimeSpan, the value 1 and the master key. Every other command
        /// returns null, which ToMessage logs and then treats as unrecognised raw data.
        /// </summary>
        private static Message createCommandFromAsn1Command(ICommandMessage commandMessage)
        {
            CommandMessage result = null;
            switch (commandMessage.Category)
            {
                case NodeCategory.EmcsController:
                    if (commandMessage is SetMasterKeyCommand)
                    {
                        SetMasterKeyCommand message = (SetMasterKeyCommand)commandMessage;
                        result = new ControllerMasterKeyCommand(
                            LogicalAddress.Parse(message.SourceAddress),
                            LogicalAddress.Parse(message.Address),
                            new TimeSpan(0, 2, 0),
                            1,
                            message.MasterKey);
                    }
                    else
                    {
                        result = null;
                    }

                    break;
                default:
                    result = null;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Picks an event class from the node category, and for controllers also from the event
        /// name. It then checks that the chosen class can resolve its event type, and falls back to
        /// UntranslatedEventMessage if it can't.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "enumValueCheck", Justification = "Need to check if ArgumentException is thrown.")]
        private static Message createEventFromAsn1Event(IEventMessage eventMessage)
        {
            EventMessage messageToQueue;

            switch (eventMessage.Category)
            {
                case NodeCategory.EmcsArea:
                    messageToQueue = new AreaEventMessage(eventMessage);
                    break;

                case NodeCategory.EmcsCamera:
                    messageToQueue = new CameraEventMessage(eventMessage);
                    break;

                case NodeCategory.EmcsCounter:
                    messageToQueue = new CounterEventMessage(eventMessage);
                    break;
                
                case NodeCategory.EmcsController:
                    // For controller events the name string chooses the class. Names not listed
                    // here become a generic DeviceEventMessage.
                    switch (eventMessage.EventName)
                    {
                        case "ConfigurationChange" :
                            messageToQueue =
                                new ControllerConfigurationChangeEvent(eventMessage)
                                {
                                    ObjectType = OpenSolroviaObjectType.ControllerSS
                                };
                            break;
                        case "ConfigurationChangeInProgress":
                            messageToQueue =
                                new ControllerConfigurationChangeInProgressEvent(eventMessage)
                                {
                                    ObjectType = OpenSolroviaObjectType.ControllerSS
                                };
                            break;
                        case "SoftwareDownload":
                            // For these names the concrete decoded type must also match. If it
                            // doesn't, null is returned before the event type check, format or
                            // address are applied.
                            if (!(eventMessage is SoftwareDownloadEvent))
                            {
                                return null;
                            }
                            
                            messageToQueue = new DeviceSoftwareDownloadEvent(eventMessage);
                            // A raw state value of 0 is mapped explicitly to
                            // SoftwareDownloadState.Starting on the translated event.
                            if (((SoftwareDownloadEvent)eventMessage).StateValue == 0)
                            {
                                ((DeviceSoftwareDownloadEvent)messageToQueue).StateValue = SoftwareDownloadState.Starting;
                            }

                            break;
                        case "PowerFail":
                            if (!(eventMessage is PowerFailEvent))
                            {
                                return null;
                            }
                            
                            messageToQueue = new DevicePowerFailEvent(eventMessage);
                            break;
                        case "BatteryFail":
                            if (!(eventMessage is BatteryFailEvent))
                            {
                                return null;
                            }

                            messageToQueue = new DeviceBatteryFailEvent(eventMessage);
                            break;
                        case "AccessDeniedInvalidPin":
                            messageToQueue = new DeviceUserEvent(eventMessage);
                            break;
                        case "BatteryTestFail":
                            messageToQueue = new DeviceBatteryTestFailEvent(eventMessage);
                            break;
                        case "LegacyCardDeleted":
                            messageToQueue =
                                new ControllerCardEvent(eventMessage)
                                {
                                    ObjectType = OpenSolroviaObjectType.ControllerSS,
                                    EventType = ControllerEventType.LegacyCardDeleted
                                };
                            break;
                        case "Isolate":
                            messageToQueue = new DeviceEventIsolateMessage(eventMessage);
                            break;
                        case "SignalFail":
                            messageToQueue = new DeviceSignalFailEvent(eventMessage);
                            break;
                        case "CommunicationTestFail":
                            messageToQueue = new DeviceCommunicationTestFailEvent(eventMessage);
                            break;
                        case "CommunicationTestSuccess":
                            messageToQueue = new DeviceCommunicationTestSuccessEvent(eventMessage);
                            break;
                        case "EngineerLogOn":
                            messageToQueue = new DeviceUserEvent(eventMessage);
                            break;
                        case "ConfigurationFail":
                            messageToQueue = new DeviceConfigurationFailEvent(eventMessage);
                            break;
                        case "MasterKeyUpdate":
                        case "DatabaseFull":
                        case "DatabaseNearFull":
                            messageToQueue =
                                new ControllerEventMessage(eventMessage)
                                {
                                    ObjectType = OpenSolroviaObjectType.ControllerSS
                                };
                            break;
                        default:
                            messageToQueue = new DeviceEventMessage(eventMessage);
                            break;
                    }

                    break;

                case NodeCategory.EmcsDoor:
                    // Doors and readers use a card-specific class only when the decoded event
                    // implements ILegacyCardEvent.
                    if (eventMessage is ILegacyCardEvent)
                    {
                        messageToQueue = new DoorCardEvent(eventMessage);
                    }
                    else
                    {
                        messageToQueue = new DoorEventMessage(eventMessage);
                    }

                    break;

                case NodeCategory.EmcsElevator:
                    messageToQueue = new ElevatorEventMessage(eventMessage);
                    break;

                case NodeCategory.EmcsElevatorController:
                    messageToQueue = new ElevatorControllerEventMessage(eventMessage);
                    break;

                case NodeCategory.EmcsFloor:
                    messageToQueue = new FloorEventMessage(eventMessage);
                    break;

                case NodeCategory.EmcsInput:
                    messageToQueue = new InputEventMessage(eventMessage);
                    break;

                case NodeCategory.EmcsKeypad:
                    messageToQueue = new KeypadEventMessage(eventMessage);
                    break;

                case NodeCategory.EmcsOutput:
                    messageToQueue = new OutputEventMessage(eventMessage);
                    break;

                case NodeCategory.EmcsPort:
                    messageToQueue = new PortEventMessage(eventMessage);
                    break;

                case NodeCategory.EmcsPowerSupply:
                    messageToQueue = new PowerSupplyEventMessage(eventMessage);
                    break;

                case NodeCategory.EmcsReader:
                    if (eventMessage is ILegacyCardEvent)
                    {
                        messageToQueue = new ReaderCardEvent(eventMessage);
                    }
                    else
                    {
                        messageToQueue = new ReaderEventMessage(eventMessage);
                    }

                    break;

                case NodeCategory.EmcsVault:
                    messageToQueue = new VaultEventMessage(eventMessage);
                    break;
                case NodeCategory.EmcsSite:
                    // For a site, a NodeStateEvent becomes a status event and any other event
                    // becomes a general site event.
                    if (eventMessage is NodeStateEvent)
                    {
                        messageToQueue = new SiteStatusEvent(eventMessage);
                    }
                    else
                    {
                        messageToQueue = new SiteEventMessage(eventMessage);
                    }
                    break;
                default:
                    // A category not listed above keeps the event as untranslated rather than
                    // rejecting it.
                    messageToQueue = new UntranslatedEventMessage(eventMessage);
                    break;
            }

            // need to validate the enum to check if it is an untranslated event message
            // an untranslated event throws we need to validate the value
            try
            {
                // The value is read only for its side effect. If reading it throws
                // ArgumentException, the replacement is built from the original eventMessage, so
                // the chosen subclass and any ObjectType or EventType set above are discarded.
                var enumValueCheck = messageToQueue.EventTypeEnum;
            }
            catch (ArgumentException)
            {
                messageToQueue = new UntranslatedEventMessage(eventMessage);
            }

            // Marks every returned event, untranslated ones included, as ASN.1 format.
            messageToQueue.Format = MessageFormat.ASN1;
            
            if (messageToQueue.SourceAddress != null)
            {
                // The event address keeps the source's system, node type and node ID, and adds the
                // event's own object type and ID. The object ID is narrowed to ushort.
                messageToQueue.EventAddress = new LogicalAddress(
                    messageToQueue.LogicalSourceAddress.SystemId,
                    messageToQueue.LogicalSourceAddress.NodeType,
                    messageToQueue.LogicalSourceAddress.NodeId,
                    messageToQueue.ObjectType,
                    (ushort)messageToQueue.ObjectId);
            }
            
            return messageToQueue;
        }

        /// <summary>
        /// Translates controller responses. Every result is marked as a reply to a command, and its
        /// NakReason depends on how much failure detail the decoded type carries.
        /// </summary>
        private static Message createResponseFromAsn1Event(IResponseMessage responseMessage)
        {
            switch (responseMessage.Category)
            {
                case NodeCategory.EmcsController:
                    // A ControllerTagResponse becomes a scratch-data response. Other controller
                    // responses fall through to the generic handling below.
                    if (responseMessage is ControllerTagResponse)
                    {
                        ControllerTagResponse message = (ControllerTagResponse)responseMessage;
                        return
                            new ControllerScratchDataResponse(message)
                            {
                                ResponseToType = MessageType.Command,
                                NakReason = TranslateResponseFailureReason(message)
                            };
                    }

                    break;
                default:
                    break;
            }

            ResponseMessageBase responseBase = responseMessage as ResponseMessageBase;
            if (responseBase != null)
            {
                // Responses derived from ResponseMessageBase carry a FailureReason, so Busy and
                // Conflict can be kept rather than collapsed to Fail.
                return new ResponseMessage(responseMessage)
                {
                    ResponseToType = MessageType.Command,
                    NakReason = TranslateResponseFailureReason(responseBase)
                };
            }

            // Without a failure reason only success or failure is known, so a failed response gets
            // ReasonType.Fail.
            return new ResponseMessage(responseMessage)
            {
                ResponseToType = MessageType.Command,
                NakReason = responseMessage.IsSuccess ? ReasonType.None : ReasonType.Fail
            };
        }

        /// <summary>
        /// Busy and Conflict map directly, and are returned even when IsSuccess is true. Every
        /// other failure reason collapses to Fail, or to None on success.
        /// </summary>
        private static ReasonType TranslateResponseFailureReason(ResponseMessageBase responseMessage)
        {
            switch (responseMessage.FailureReason)
            {
                case CommandFailureReason.Busy:
                    return ReasonType.Busy;
                case CommandFailureReason.Conflict:
                    return ReasonType.Conflict;
            }

            // Example: FailureReason Busy returns ReasonType.Busy whatever IsSuccess says. Any
            // other reason with IsSuccess false returns ReasonType.Fail.
            return responseMessage.IsSuccess ? ReasonType.None : ReasonType.Fail;
        }
    }
}
