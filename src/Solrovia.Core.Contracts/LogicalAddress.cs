using System;
using System.Globalization;

namespace Solrovia.Core.Contracts
{
    /// <summary>
    /// An address of the form "SystemId.NodeType.NodeId.ObjectType.ObjectId", all in decimal.
    /// </summary>
    public sealed class LogicalAddress
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LogicalAddress"/> class for a whole node.
        /// </summary>
        public LogicalAddress(int systemId, NodeType nodeType)
            : this(systemId, nodeType, 0, default(OpenSolroviaObjectType), 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogicalAddress"/> class for an object.
        /// </summary>
        public LogicalAddress(int systemId, NodeType nodeType, int nodeId, OpenSolroviaObjectType objectType, ushort objectId)
        {
            this.SystemId = systemId;
            this.NodeType = nodeType;
            this.NodeId = nodeId;
            this.ObjectType = objectType;
            this.ObjectId = objectId;
        }

        /// <summary>
        /// Gets the system id.
        /// </summary>
        public int SystemId { get; }

        /// <summary>
        /// Gets the node type.
        /// </summary>
        public NodeType NodeType { get; }

        /// <summary>
        /// Gets the node id.
        /// </summary>
        public int NodeId { get; }

        /// <summary>
        /// Gets the object type within the node.
        /// </summary>
        public OpenSolroviaObjectType ObjectType { get; }

        /// <summary>
        /// Gets the object id within the node.
        /// </summary>
        public ushort ObjectId { get; }

        /// <summary>
        /// Reads an address written by <see cref="ToString"/>.
        /// </summary>
        /// <exception cref="FormatException">The text is not such an address.</exception>
        public static LogicalAddress Parse(string text)
        {
            string[] parts = text?.Split('.');
            if (parts?.Length == 5
                && int.TryParse(parts[0], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int systemId)
                && int.TryParse(parts[1], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int nodeType)
                && int.TryParse(parts[2], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int nodeId)
                && int.TryParse(parts[3], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int objectType)
                && ushort.TryParse(parts[4], NumberStyles.None, CultureInfo.InvariantCulture, out ushort objectId))
            {
                return new LogicalAddress(systemId, (NodeType)nodeType, nodeId, (OpenSolroviaObjectType)objectType, objectId);
            }

            throw new FormatException("Not a logical address: " + text);
        }

        /// <summary>
        /// Gives the address text with the offset added to its node id; null stays null.
        /// </summary>
        public static string AddToNodeId(string address, int offset)
        {
            return address == null ? null : Parse(address).AddToNodeId(offset).ToString();
        }

        /// <summary>
        /// Gives a copy of this address with the offset added to its node id.
        /// </summary>
        public LogicalAddress AddToNodeId(int offset)
        {
            return new LogicalAddress(this.SystemId, this.NodeType, this.NodeId + offset, this.ObjectType, this.ObjectId);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return string.Join(
                ".",
                this.SystemId.ToString(CultureInfo.InvariantCulture),
                ((int)this.NodeType).ToString(CultureInfo.InvariantCulture),
                this.NodeId.ToString(CultureInfo.InvariantCulture),
                ((int)this.ObjectType).ToString(CultureInfo.InvariantCulture),
                this.ObjectId.ToString(CultureInfo.InvariantCulture));
        }
    }
}
