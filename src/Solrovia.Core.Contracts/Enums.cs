namespace Solrovia.Core.Contracts
{
    /// <summary>
    /// The kind of node a logical address points at.
    /// </summary>
    public enum NodeType
    {
        /// <summary>A controller.</summary>
        ControllerSS
    }

    /// <summary>
    /// The kind of object within a node.
    /// </summary>
    public enum OpenSolroviaObjectType
    {
        /// <summary>The controller itself; not 0, so it differs from an unset object type.</summary>
        ControllerSS = 1
    }

    /// <summary>
    /// The category of node a message is about; Invalid when there is none.
    /// </summary>
    public enum NodeCategory
    {
        Invalid = 0,
        EmcsArea,
        EmcsCamera,
        EmcsCounter,
        EmcsController,
        EmcsDoor,
        EmcsElevator,
        EmcsElevatorController,
        EmcsFloor,
        EmcsInput,
        EmcsKeypad,
        EmcsOutput,
        EmcsPort,
        EmcsPowerSupply,
        EmcsReader,
        EmcsVault,
        EmcsSite
    }

    /// <summary>
    /// Why a command failed.
    /// </summary>
    public enum CommandFailureReason
    {
        /// <summary>No failure reason.</summary>
        None,
        /// <summary>The target was busy.</summary>
        Busy,
        /// <summary>The command conflicted with another.</summary>
        Conflict
    }
}
