namespace Sage.PL.PWF.ApplicationLayer.TasksManagement
{
    /// <summary>
    /// Implemented by actions that work on a drive file, so the registration can expose its file
    /// record.
    /// </summary>
    public interface ISdFileTaskAction
    {
        /// <summary>
        /// Referance to FileRecord, used when taks is ordered over PWF for each TypeTask 
        /// </summary>
        Sage.PL.SDrive.Defs.SdFileRecord FileRecord { get; }
    }
}
