/*
 * Relays device power event codes from FireDevicePowerEvent to subscribers, copying the delegate
 * first so an unsubscribe between the check and the call cannot null it.
 */
using Sage.PL.App.Interfaces;

public class DevicePowerPubSub : IDevicePowerPubSub
{
    public virtual event DevicePowerEventDelegate DevicePowerEvent;

    protected virtual void OnDevicePowerEvent(int eventCode)
    {
        DevicePowerEventDelegate handler = DevicePowerEvent;

        if (handler != null)
        {
            handler(eventCode);
        }
    }

    public void FireDevicePowerEvent(int Event)
    {
        OnDevicePowerEvent(Event);
    }
}
