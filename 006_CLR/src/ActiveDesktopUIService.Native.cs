partial class ActiveDesktopUIService
{
    /// <summary>
    /// Creates the native window object when there is none yet.
    /// </summary>
    private unsafe void CreateControl()
    {
        if (_activeDesktopControl == null)
        {
            _activeDesktopControl = CWPFActiveDesktop.Create();
        }
    }
}
