using System.Runtime.Serialization;
using Solrovia.Core.Contracts.Messages;

namespace Solrovia.Commands.CommandsCommon
{
    /// <summary>
    /// A command that updates a node.
    /// </summary>
    [DataContract]
    public class UpdateCommand : MessageBase, ICommandMessage
    {
    }

    /// <summary>
    /// Sets a controller's master key.
    /// </summary>
    [DataContract]
    public class SetMasterKeyCommand : UpdateCommand
    {
        /// <summary>
        /// Gets or sets the master key.
        /// </summary>
        [DataMember(Order = 6)]
        public byte[] MasterKey { get; set; }
    }

    /// <summary>
    /// A controller's answer to a tag command.
    /// </summary>
    [DataContract]
    public class ControllerTagResponse : ResponseMessageBase
    {
    }
}
