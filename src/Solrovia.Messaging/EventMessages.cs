using System;
using Solrovia.Core.Contracts.Messages;
using Solrovia.Events.EventsCommon;
using Solrovia.Messaging.Enums;

namespace Solrovia.Messaging
{
    /// <summary>A controller's event; its name is a <see cref="ControllerEventType"/>.</summary>
    public class ControllerEventMessage : EventMessage
    {
        /// <inheritdoc />
        public ControllerEventMessage(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }

        /// <inheritdoc />
        public override Enum EventTypeEnum => Enum.Parse<ControllerEventType>(this.EventName);
    }

    /// <summary>A card event at a controller.</summary>
    public class ControllerCardEvent : ControllerEventMessage
    {
        /// <inheritdoc />
        public ControllerCardEvent(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }

        /// <summary>
        /// Gets or sets the controller event this card event is.
        /// </summary>
        public ControllerEventType EventType { get; set; }
    }

    /// <summary>An event of a device on a controller; its name is a <see cref="ControllerEventType"/>.</summary>
    public class DeviceEventMessage : EventMessage
    {
        /// <inheritdoc />
        public DeviceEventMessage(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }

        /// <inheritdoc />
        public override Enum EventTypeEnum => Enum.Parse<ControllerEventType>(this.EventName);
    }

    /// <summary>A device's software download progress.</summary>
    public class DeviceSoftwareDownloadEvent : DeviceEventMessage
    {
        /// <inheritdoc />
        public DeviceSoftwareDownloadEvent(IEventMessage eventMessage)
            : base(eventMessage)
        {
            this.StateValue = (SoftwareDownloadState)((eventMessage as SoftwareDownloadEvent)?.StateValue ?? 0);
        }

        /// <summary>
        /// Gets or sets the download's state.
        /// </summary>
        public SoftwareDownloadState StateValue { get; set; }
    }

    /// <summary>An area's event.</summary>
    public class AreaEventMessage : EventMessage
    {
        /// <inheritdoc />
        public AreaEventMessage(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>A camera's event.</summary>
    public class CameraEventMessage : EventMessage
    {
        /// <inheritdoc />
        public CameraEventMessage(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>A counter's event.</summary>
    public class CounterEventMessage : EventMessage
    {
        /// <inheritdoc />
        public CounterEventMessage(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>A controller's configuration changed.</summary>
    public class ControllerConfigurationChangeEvent : ControllerEventMessage
    {
        /// <inheritdoc />
        public ControllerConfigurationChangeEvent(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>A controller's configuration change is in progress.</summary>
    public class ControllerConfigurationChangeInProgressEvent : ControllerEventMessage
    {
        /// <inheritdoc />
        public ControllerConfigurationChangeInProgressEvent(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>A device's mains power failed.</summary>
    public class DevicePowerFailEvent : DeviceEventMessage
    {
        /// <inheritdoc />
        public DevicePowerFailEvent(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>A device's battery failed.</summary>
    public class DeviceBatteryFailEvent : DeviceEventMessage
    {
        /// <inheritdoc />
        public DeviceBatteryFailEvent(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>A user acted at a device.</summary>
    public class DeviceUserEvent : DeviceEventMessage
    {
        /// <inheritdoc />
        public DeviceUserEvent(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>A device's battery test failed.</summary>
    public class DeviceBatteryTestFailEvent : DeviceEventMessage
    {
        /// <inheritdoc />
        public DeviceBatteryTestFailEvent(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>A device was isolated.</summary>
    public class DeviceEventIsolateMessage : DeviceEventMessage
    {
        /// <inheritdoc />
        public DeviceEventIsolateMessage(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>A device's signal failed.</summary>
    public class DeviceSignalFailEvent : DeviceEventMessage
    {
        /// <inheritdoc />
        public DeviceSignalFailEvent(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>A device's communication test failed.</summary>
    public class DeviceCommunicationTestFailEvent : DeviceEventMessage
    {
        /// <inheritdoc />
        public DeviceCommunicationTestFailEvent(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>A device's communication test succeeded.</summary>
    public class DeviceCommunicationTestSuccessEvent : DeviceEventMessage
    {
        /// <inheritdoc />
        public DeviceCommunicationTestSuccessEvent(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>A device's configuration failed.</summary>
    public class DeviceConfigurationFailEvent : DeviceEventMessage
    {
        /// <inheritdoc />
        public DeviceConfigurationFailEvent(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>A door's event.</summary>
    public class DoorEventMessage : EventMessage
    {
        /// <inheritdoc />
        public DoorEventMessage(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>A card event at a door.</summary>
    public class DoorCardEvent : DoorEventMessage
    {
        /// <inheritdoc />
        public DoorCardEvent(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>An elevator's event.</summary>
    public class ElevatorEventMessage : EventMessage
    {
        /// <inheritdoc />
        public ElevatorEventMessage(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>An elevator controller's event.</summary>
    public class ElevatorControllerEventMessage : EventMessage
    {
        /// <inheritdoc />
        public ElevatorControllerEventMessage(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>A floor's event.</summary>
    public class FloorEventMessage : EventMessage
    {
        /// <inheritdoc />
        public FloorEventMessage(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>An input's event.</summary>
    public class InputEventMessage : EventMessage
    {
        /// <inheritdoc />
        public InputEventMessage(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>A keypad's event.</summary>
    public class KeypadEventMessage : EventMessage
    {
        /// <inheritdoc />
        public KeypadEventMessage(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>An output's event.</summary>
    public class OutputEventMessage : EventMessage
    {
        /// <inheritdoc />
        public OutputEventMessage(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>A port's event.</summary>
    public class PortEventMessage : EventMessage
    {
        /// <inheritdoc />
        public PortEventMessage(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>A power supply's event.</summary>
    public class PowerSupplyEventMessage : EventMessage
    {
        /// <inheritdoc />
        public PowerSupplyEventMessage(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>A reader's event.</summary>
    public class ReaderEventMessage : EventMessage
    {
        /// <inheritdoc />
        public ReaderEventMessage(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>A card event at a reader.</summary>
    public class ReaderCardEvent : ReaderEventMessage
    {
        /// <inheritdoc />
        public ReaderCardEvent(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>A vault's event.</summary>
    public class VaultEventMessage : EventMessage
    {
        /// <inheritdoc />
        public VaultEventMessage(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>A site's event.</summary>
    public class SiteEventMessage : EventMessage
    {
        /// <inheritdoc />
        public SiteEventMessage(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }

    /// <summary>A change of a site node's state.</summary>
    public class SiteStatusEvent : SiteEventMessage
    {
        /// <inheritdoc />
        public SiteStatusEvent(IEventMessage eventMessage)
            : base(eventMessage)
        {
        }
    }
}
