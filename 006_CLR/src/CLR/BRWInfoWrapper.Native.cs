namespace CLR;

unsafe public partial class BRWInfoWrapper
{
    /// <summary>
    /// Frees the native engine object of a wrapper that was not disposed.
    /// </summary>
    ~BRWInfoWrapper()
    {
        Dispose(false);
    }

    /// <summary>
    /// Creates the native engine object.
    /// </summary>
    private void Initialize()
    {
        pCBrwInfoCOM = CBrwInfoCOM.Create();
    }

    /// <summary>
    /// Frees the native engine object; once freed, a second call does nothing.
    /// </summary>
    private void DeinitBrwInfo()
    {
        if (pCBrwInfoCOM != null)
        {
            CBrwInfoCOM.Free(pCBrwInfoCOM);
            pCBrwInfoCOM = null;
        }
    }
}
