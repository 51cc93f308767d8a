/*
 * Prism pub/sub event types: two carry a bool payload, one an int.
 */
using Prism.Events;

namespace WizardBA.Models
{
    public class EULAAcceptedEvent : PubSubEvent<bool>
    {
    }

    public class LaunchSensorViewEvent : PubSubEvent<bool>
    {
    }

    public class InstallModeChangedEvent : PubSubEvent<int>
    {
    }
}
