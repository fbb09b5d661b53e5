namespace Solrovia.Messaging.Enums
{
    /// <summary>
    /// The packed format of a message.
    /// </summary>
    public enum MessageFormat
    {
        /// <summary>ASN.1 DER.</summary>
        ASN1
    }

    /// <summary>
    /// The kind of message.
    /// </summary>
    public enum MessageType
    {
        /// <summary>A command.</summary>
        Command
    }

    /// <summary>
    /// Why a command was refused.
    /// </summary>
    public enum ReasonType
    {
        /// <summary>Not refused.</summary>
        None,
        /// <summary>Failed.</summary>
        Fail,
        /// <summary>The target was busy.</summary>
        Busy,
        /// <summary>The command conflicted with another.</summary>
        Conflict
    }

    /// <summary>
    /// A software download's state.
    /// </summary>
    public enum SoftwareDownloadState
    {
        /// <summary>The download is starting.</summary>
        Starting = 1
    }

    /// <summary>
    /// The events a controller reports, named as the wire EventName says them.
    /// </summary>
    public enum ControllerEventType
    {
        ConfigurationChange,
        ConfigurationChangeInProgress,
        SoftwareDownload,
        PowerFail,
        BatteryFail,
        AccessDeniedInvalidPin,
        BatteryTestFail,
        LegacyCardDeleted,
        Isolate,
        SignalFail,
        CommunicationTestFail,
        CommunicationTestSuccess,
        EngineerLogOn,
        ConfigurationFail,
        MasterKeyUpdate,
        DatabaseFull,
        DatabaseNearFull
    }
}
