using System;

namespace Sage.PL.PWF.Defs
{
    /// <summary>
    /// Interface that mus be implemented by any class that want to use standarized instruments for tasking.
    /// </summary>
    public interface ITaskAdequacy
    {
        /// <summary>
        /// Stansadized method that can be used in Action.Commit method, 
        /// if false and all evryting went wel transaction will be finished with rollback instead Commit.
        /// </summary>
        bool Check();
    }

}
