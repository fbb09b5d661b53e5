using System.Collections.Generic;
using System.IO;
using Solrovia.Messaging.Enums;

namespace Solrovia.Emcs.ProtocolService.Contracts
{
    /// <summary>
    /// Translates between a protocol's packed bytes and messages of type T.
    /// </summary>
    /// <typeparam name="T">The message type.</typeparam>
    public interface IPackedMessageTranslator<T>
    {
        /// <summary>
        /// Gets the message format this translator handles.
        /// </summary>
        MessageFormat Encoding { get; }

        /// <summary>
        /// Creates messages from a byte array.
        /// </summary>
        ICollection<T> ToMessage(byte[] data);

        /// <summary>
        /// Creates messages from the stream's current position.
        /// </summary>
        ICollection<T> ToMessage(Stream data);

        /// <summary>
        /// Serializes a message into the protocol's format.
        /// </summary>
        byte[] GetBytes(T message);
    }
}
