using System;
using Sage.PL.PWF.Defs;
using Sage.PL.SDrive.Defs;

namespace Sage.PL.PWF.ApplicationLayer
{
    /// <summary>
    /// Main application object: the repositories and the parameters of the session.
    /// </summary>
    public class Pwf
    {
        public Pwf(IPwfTaskRepository taskRepository, ISdFileRepository fileRepository, SessionParameters sessionParameters)
        {
            this.TaskRepository = taskRepository;
            this.FileRepository = fileRepository;
            this.SessionParameters = sessionParameters;
        }

        public IPwfTaskRepository TaskRepository { get; private set; }
        public ISdFileRepository FileRepository { get; private set; }
        public SessionParameters SessionParameters { get; private set; }

        /// <summary>
        /// Raised when the application starts to close
        /// </summary>
        public event EventHandler Deinitializing;

        public void Deinitialize()
        {
            this.Deinitializing?.Invoke(this, EventArgs.Empty);
        }
    }
}
