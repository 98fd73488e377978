using Sage.PL.App.Interfaces;

public class DevicePowerPubSub : IDevicePowerPubSub
{
    public virtual event DevicePowerEventDelegate DevicePowerEvent;

    /// <summary>
    /// Copies the delegate first so a subscriber leaving between the null check and the call cannot
    /// cause a null reference.
    /// </summary>
    protected virtual void raise_DevicePowerEvent(int value0)
    {
        DevicePowerEventDelegate staticDevicePowerEvent = null;

        staticDevicePowerEvent = DevicePowerEvent;

        if (staticDevicePowerEvent != null)
        {
            staticDevicePowerEvent(value0);
        }
    }

    /// <summary>
    /// Passes the event code on unchanged; with no subscribers nothing happens.
    /// </summary>
    public void FireDevicePowerEvent(int Event)
    {
        raise_DevicePowerEvent(Event);
    }
}
