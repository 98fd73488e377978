/*
 * Names three task manager states; an unset value defaults to Running, the first member.
 */
namespace Sage.PL.PWF.ApplicationLayer.TasksManagement
{
    public enum TaskManagerState
    {
        Running,
        Stopping,
        Ready
    }
}
