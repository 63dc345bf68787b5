/*
 * Runs one task and mirrors its progress reports onto the label, the bar, the cancel button and
 * the fallback-download icon. Cancel forwards to the task kept in _task.
 */
using NORVOVEX.CSP.Setup.Properties;
using NORVOVEX.CSP.Setup.Tasks;
using System;
using System.Windows.Forms;

namespace NORVOVEX.CSP.Setup.Views
{
    public partial class ProgressView : View
    {
        private ITask _task;

        public ProgressView()
        {
            InitializeComponent();
        }

        public void Run(ITask task)
        {
            // The task is stored before Execute so the cancel button has something to cancel while
            // it runs.
            _task = task;
            SetCancelButton(cancelButton);
            // Subscribing before Execute makes sure the first report is not missed.
            task.ProgressChanged += ProgressChanged;
            task.Execute();
        }

        private void ProgressChanged(Progress progress)
        {
            infoLabel.Text = progress.Info;
            // A null percent means the amount is unknown, so the bar switches to marquee.
            // Otherwise the percent goes straight into Value, so 40 sets Value to 40.
            if (progress.Percent == null)
            {
                progressBar.Style = ProgressBarStyle.Marquee;
            }
            else
            {
                progressBar.Style = ProgressBarStyle.Continuous;
                progressBar.Value = progress.Percent.Value;
            }
            cancelButton.Enabled = progress.CanCancel;
            // Null hides the icon, true shows the warning image and false shows the disabled one.
            if (progress.FallbackDownload != null)
                fallbackDownloadPicturebox.Image = progress.FallbackDownload.Value ? Resources.Warning : Resources.WarningDisabled;
            fallbackDownloadPicturebox.Visible = progress.FallbackDownload != null;
        }

        private void CancelButtonClick(object sender, EventArgs e)
        {
            _task.Cancel();
        }
    }
}
