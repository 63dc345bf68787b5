/*
 * Runs DoWork on a thread pool thread once a synchronization context has been captured by the
 * first Execute; without one it runs inline on the caller. Progress reports and the TaskCompleted
 * or TaskFailed callbacks go back through that context with Send, so they run on the captured
 * thread while the worker waits. Cancel only sets the token, and a run whose token is set ends in
 * TaskFailed even without an exception.
 */
using System;
using System.Threading;

namespace NORVOVEX.CSP.Setup.Tasks {
    public abstract class Task : ITask {
        public event Action<Progress> ProgressChanged = _ => {};
        /// <summary>
        /// Static, so the context captured by the first Execute of any task is shared by every task
        /// and by ExecuteOnMain.
        /// </summary>
        private static SynchronizationContext _synchronizationContext;

        protected Task() {
            CancellationTokenSource = new CancellationTokenSource();
        }

        protected CancellationTokenSource CancellationTokenSource { get; }

        public void Execute() {
            if (_synchronizationContext == null)
                _synchronizationContext = SynchronizationContext.Current;
            
            // Executes the work item asynchronously within a thread pool but with the same synchronization 
            // context as its parent has set.
            
            Action workItem = () => {
                try {
                    DoWork();
                    WorkCompleted(null);
                }
                catch (Exception e) {
                    WorkCompleted(e);
                }
            };
            
            // With no captured context, work and callbacks all run synchronously, so TaskCompleted
            // or TaskFailed fires before Execute returns.
            if (_synchronizationContext != null)
                ThreadPool.QueueUserWorkItem(state => workItem.Invoke());
            else
                workItem.Invoke();
        }

        protected abstract void DoWork();

        public void Execute(Action<Progress> progressChanged) {
            // The handler stays subscribed; calling this twice adds it twice.
            ProgressChanged += progressChanged;
            Execute();
        }

        public void Cancel() {
            CancellationTokenSource.Cancel();
        }

        protected void ReportProgress(string info, bool canCancel, bool? fallbackDownload = null) {
            var progress = new Progress {
                Info = info,
                CanCancel = canCancel,
                FallbackDownload = fallbackDownload
            };
            ExecuteOnMain(() => ProgressChanged(progress));
        }

        protected void ReportProgress(string info, int percent, bool canCancel, bool fallbackDownload) {
            var progress = new Progress {
                Info = info, Percent = percent, CanCancel = canCancel, FallbackDownload = fallbackDownload
            };
            ExecuteOnMain(() => ProgressChanged(progress));
        }

        protected abstract void TaskCompleted();
        protected abstract void TaskFailed();

        private void WorkCompleted(Exception exception) {
            // Run on the main thread
            ExecuteOnMain(() => {
                // Cancellation requested before this check, even after DoWork succeeded, counts as
                // failure.
                if (exception == null && !CancellationTokenSource.IsCancellationRequested)
                    TaskCompleted();
                else {
                    if (exception != null)
                        Utils.Log(exception);
                    TaskFailed();
                }
            });
        }
        
        public static void ExecuteOnMain(Action action) {
            // Send blocks the caller until the action has run; an exception from the action is
            // captured and rethrown below as an ApplicationException, so it surfaces on the
            // calling thread.
            Exception ex = null;
            Action sendEvent = () => {
                try {
                    action.Invoke();
                }
                catch (Exception e) {
                    ex = e;
                } 
            };
            
            if (_synchronizationContext != null) {
                // Executes action within the synchronization context tied to the create step
                _synchronizationContext.Send(state => { sendEvent.Invoke(); }, null);
            }
            else {
                sendEvent.Invoke();
            }
            if (ex != null)
                throw new ApplicationException(ex.Message, ex);
        }
    }
}
