using System;
using Solrovia.Commands.CommandsCommon;
using Solrovia.Core.Contracts;
using Solrovia.Core.Contracts.Messages;
using Solrovia.Messaging.Enums;

namespace Solrovia.Messaging
{
    /// <summary>
    /// An internal message, built from a wire contract or holding raw data.
    /// </summary>
    public abstract class Message
    {
        private readonly IMessageBase underlyingMessage;

        /// <summary>
        /// Initializes a new instance of the <see cref="Message"/> class from a wire contract.
        /// </summary>
        protected Message(IMessageBase underlyingMessage)
            : this(underlyingMessage.SourceAddress, underlyingMessage.Address, underlyingMessage.Timestamp)
        {
            this.underlyingMessage = underlyingMessage;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Message"/> class with no wire contract.
        /// </summary>
        protected Message(LogicalAddress source, LogicalAddress target, DateTime timestamp)
            : this(source?.ToString(), target?.ToString(), timestamp)
        {
        }

        private Message(string sourceAddress, string address, DateTime timestamp)
        {
            this.SourceAddress = sourceAddress;
            this.Address = address;
            this.Timestamp = timestamp;
            if (address != null)
            {
                LogicalAddress target = LogicalAddress.Parse(address);
                this.ObjectType = target.ObjectType;
                this.ObjectId = target.ObjectId;
            }
        }

        /// <summary>
        /// Gets the source logical address.
        /// </summary>
        public string SourceAddress { get; private set; }

        /// <summary>
        /// Gets the target logical address.
        /// </summary>
        public string Address { get; private set; }

        /// <summary>
        /// Gets the parsed source address.
        /// </summary>
        public LogicalAddress LogicalSourceAddress => LogicalAddress.Parse(this.SourceAddress);

        /// <summary>
        /// Gets the time the message was made.
        /// </summary>
        public DateTime Timestamp { get; }

        /// <summary>
        /// Gets or sets the packed format the message came in.
        /// </summary>
        public MessageFormat Format { get; set; }

        /// <summary>
        /// Gets or sets the raw packed bytes, where the message holds them.
        /// </summary>
        public byte[] Payload { get; protected set; }

        /// <summary>
        /// Gets or sets the type of the object the message is about.
        /// </summary>
        public OpenSolroviaObjectType ObjectType { get; set; }

        /// <summary>
        /// Gets the id of the object the message is about.
        /// </summary>
        public int ObjectId { get; }

        /// <summary>
        /// Gets the wire contract the message was built from, or null.
        /// </summary>
        public IMessageBase GetUnderlyingMessage()
        {
            return this.underlyingMessage;
        }

        /// <summary>
        /// Adds the controller offset to the node id of every address the message holds.
        /// </summary>
        public virtual void AddControllerOffset(int offset)
        {
            this.SourceAddress = LogicalAddress.AddToNodeId(this.SourceAddress, offset);
            this.Address = LogicalAddress.AddToNodeId(this.Address, offset);
            this.underlyingMessage?.AddControllerOffset(offset);
        }
    }

    /// <summary>
    /// An event.
    /// </summary>
    public abstract class EventMessage : Message
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventMessage"/> class from an event contract.
        /// </summary>
        protected EventMessage(IEventMessage eventMessage)
            : base(eventMessage)
        {
            this.EventName = eventMessage.EventName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventMessage"/> class with no contract.
        /// </summary>
        protected EventMessage(LogicalAddress source, LogicalAddress target, DateTime timestamp, string eventName)
            : base(source, target, timestamp)
        {
            this.EventName = eventName;
        }

        /// <summary>
        /// Gets the event's name.
        /// </summary>
        public string EventName { get; }

        /// <summary>
        /// Gets or sets the address of the object the event is about.
        /// </summary>
        public LogicalAddress EventAddress { get; set; }

        /// <summary>
        /// Gets the event name as a value of this class's event-type enum, or null where the class
        /// has none.
        /// </summary>
        /// <exception cref="ArgumentException">The name is not one of the enum's values.</exception>
        public virtual Enum EventTypeEnum => null;

        /// <inheritdoc />
        public override void AddControllerOffset(int offset)
        {
            base.AddControllerOffset(offset);
            this.EventAddress = this.EventAddress?.AddToNodeId(offset);
        }
    }

    /// <summary>
    /// An event that could not be typed, possibly holding the raw packed bytes.
    /// </summary>
    public class UntranslatedEventMessage : EventMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UntranslatedEventMessage"/> class from an
        /// event contract.
        /// </summary>
        public UntranslatedEventMessage(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UntranslatedEventMessage"/> class from raw
        /// packed bytes.
        /// </summary>
        public UntranslatedEventMessage(LogicalAddress source, LogicalAddress target, DateTime timestamp, string eventName, MessageFormat format, byte[] payload)
            : base(source, target, timestamp, eventName)
        {
            this.Format = format;
            this.Payload = payload;
        }

        /// <summary>
        /// Always throws: an untranslated event has no event type.
        /// </summary>
        public override Enum EventTypeEnum => throw new ArgumentException("An untranslated event has no event type.");
    }

    /// <summary>
    /// A command.
    /// </summary>
    public abstract class CommandMessage : Message
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandMessage"/> class from a command contract.
        /// </summary>
        protected CommandMessage(ICommandMessage commandMessage)
            : base(commandMessage)
        {
        }
    }

    /// <summary>
    /// Sets a controller's master key.
    /// </summary>
    public class ControllerMasterKeyCommand : CommandMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ControllerMasterKeyCommand"/> class. The
        /// timeout and the count are the sender's to keep; the wire contract has no field for them.
        /// </summary>
        public ControllerMasterKeyCommand(LogicalAddress source, LogicalAddress target, TimeSpan timeout, int count, byte[] masterKey)
            : base(new SetMasterKeyCommand
            {
                SourceAddress = source.ToString(),
                Address = target.ToString(),
                Timestamp = DateTime.UtcNow,
                MasterKey = masterKey
            })
        {
        }
    }

    /// <summary>
    /// A response to a command.
    /// </summary>
    public class ResponseMessage : Message
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResponseMessage"/> class from a response contract.
        /// </summary>
        public ResponseMessage(IResponseMessage responseMessage)
            : base(responseMessage)
        {
        }

        /// <summary>
        /// Gets or sets the kind of message this answers.
        /// </summary>
        public MessageType ResponseToType { get; set; }

        /// <summary>
        /// Gets or sets why the command was refused.
        /// </summary>
        public ReasonType NakReason { get; set; }
    }

    /// <summary>
    /// A controller's answer to a tag command.
    /// </summary>
    public class ControllerScratchDataResponse : ResponseMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ControllerScratchDataResponse"/> class.
        /// </summary>
        public ControllerScratchDataResponse(ControllerTagResponse response)
            : base(response)
        {
        }
    }
}
