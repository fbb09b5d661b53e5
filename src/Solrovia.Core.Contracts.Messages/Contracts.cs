using System;
using System.Runtime.Serialization;

namespace Solrovia.Core.Contracts.Messages
{
    /// <summary>
    /// What every wire contract carries.
    /// </summary>
    public interface IMessageBase
    {
        /// <summary>
        /// Gets or sets the category of node the message is about.
        /// </summary>
        NodeCategory Category { get; set; }

        /// <summary>
        /// Gets the target logical address.
        /// </summary>
        string Address { get; }

        /// <summary>
        /// Gets the source logical address.
        /// </summary>
        string SourceAddress { get; }

        /// <summary>
        /// Gets the time the message was made.
        /// </summary>
        DateTime Timestamp { get; }

        /// <summary>
        /// Adds the controller offset to the node ids of the addresses.
        /// </summary>
        void AddControllerOffset(int offset);

        /// <summary>
        /// Removes the controller offset from the node ids of the addresses.
        /// </summary>
        void RemoveControllerOffset(int offset);
    }

    /// <summary>
    /// A wire contract for an event.
    /// </summary>
    public interface IEventMessage : IMessageBase
    {
        /// <summary>
        /// Gets the event's name.
        /// </summary>
        string EventName { get; }
    }

    /// <summary>
    /// A wire contract for a command.
    /// </summary>
    public interface ICommandMessage : IMessageBase
    {
    }

    /// <summary>
    /// A wire contract for a response.
    /// </summary>
    public interface IResponseMessage : IMessageBase
    {
        /// <summary>
        /// Gets a value indicating whether the command succeeded.
        /// </summary>
        bool IsSuccess { get; }
    }

    /// <summary>
    /// The data members every wire contract has, in DER field order.
    /// </summary>
    [DataContract]
    public abstract class MessageBase : IMessageBase
    {
        /// <inheritdoc />
        [DataMember(Order = 1)]
        public NodeCategory Category { get; set; }

        /// <inheritdoc />
        [DataMember(Order = 2)]
        public string Address { get; set; }

        /// <inheritdoc />
        [DataMember(Order = 4)]
        public string SourceAddress { get; set; }

        /// <inheritdoc />
        [DataMember(Order = 5)]
        public DateTime Timestamp { get; set; }

        /// <inheritdoc />
        public void AddControllerOffset(int offset)
        {
            this.Address = LogicalAddress.AddToNodeId(this.Address, offset);
            this.SourceAddress = LogicalAddress.AddToNodeId(this.SourceAddress, offset);
        }

        /// <inheritdoc />
        public void RemoveControllerOffset(int offset)
        {
            this.AddControllerOffset(-offset);
        }
    }

    /// <summary>
    /// A response contract that says why a command failed.
    /// </summary>
    [DataContract]
    public abstract class ResponseMessageBase : MessageBase, IResponseMessage
    {
        /// <inheritdoc />
        [DataMember(Order = 6)]
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Gets or sets why the command failed.
        /// </summary>
        [DataMember(Order = 7)]
        public CommandFailureReason FailureReason { get; set; }
    }
}
