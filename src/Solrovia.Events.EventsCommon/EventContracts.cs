using System.Runtime.Serialization;
using Solrovia.Core.Contracts.Messages;

namespace Solrovia.Events.EventsCommon
{
    /// <summary>
    /// An event reported by a node.
    /// </summary>
    [DataContract]
    public class ActiveEvent : MessageBase, IEventMessage
    {
        /// <inheritdoc />
        [DataMember(Order = 6)]
        public string EventName { get; set; }
    }

    /// <summary>
    /// A software download's progress.
    /// </summary>
    [DataContract]
    public class SoftwareDownloadEvent : ActiveEvent
    {
        /// <summary>
        /// Gets or sets the download's state as sent on the wire.
        /// </summary>
        [DataMember(Order = 7)]
        public int StateValue { get; set; }
    }

    /// <summary>
    /// A mains power failure.
    /// </summary>
    [DataContract]
    public class PowerFailEvent : ActiveEvent
    {
    }

    /// <summary>
    /// A battery failure.
    /// </summary>
    [DataContract]
    public class BatteryFailEvent : ActiveEvent
    {
    }

    /// <summary>
    /// A change of a node's state.
    /// </summary>
    [DataContract]
    public class NodeStateEvent : ActiveEvent
    {
    }

    /// <summary>
    /// Marks an event about a legacy card.
    /// </summary>
    public interface ILegacyCardEvent
    {
    }

    /// <summary>
    /// An event about a legacy card at a door or reader.
    /// </summary>
    [DataContract]
    public class LegacyCardEvent : ActiveEvent, ILegacyCardEvent
    {
    }
}
