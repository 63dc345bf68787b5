/*
 * Contract for cancellable setup work that reports progress through an event.
 */
using System;

namespace NORVOVEX.CSP.Setup.Tasks {
    public interface ITask {
        void Execute();
        void Cancel();
        event Action<Progress> ProgressChanged;
    }
}
