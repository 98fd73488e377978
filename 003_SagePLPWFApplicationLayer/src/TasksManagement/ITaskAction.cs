using Sage.PL.PWF.Defs;

namespace Sage.PL.PWF.ApplicationLayer.TasksManagement
{
    /// <summary>
    /// Interface that mus be implemented by any class that want to use standarized instruments for tasking.
    /// Init, Work and Commit will be called in this methods sequence.
    /// If transaction is aviable than in Work and Commit methods may be in one transaction
    /// </summary>
    public interface ITaskAction
    {
        /// <summary>
        /// Inicializer of object before aktion
        /// </summary>
        void Init(PwfTaskRecord taskRecord);
        /// <summary>
        /// Executor of this object is PWF is for working task action
        /// </summary>
        void Work(System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Comitter of task action
        /// </summary>
        void Commit();
    }
}
