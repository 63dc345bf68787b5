/*
 * Final page after a task. Run shows a message and at most one command button, and it stores the
 * button's action in _command for the click handler. Close always exits.
 */
using NORVOVEX.CSP.Setup.Properties;
using System;

namespace NORVOVEX.CSP.Setup.Views
{
    public partial class TaskCompletedView : View
    {
        public enum Command
        {
            None,
            Start,
            ShowLog
        }

        private Command _command;

        public TaskCompletedView()
        {
            InitializeComponent();
        }

        public void Run(string message, Command command)
        {
            _command = command;
            messageLabel.Text = message;
            if (command == Command.Start)
                commandButton.Text = Resources.TaskCompletedView_Command_Start;
            else if (command == Command.ShowLog)
                commandButton.Text = Resources.TaskCompletedView_Command_ShowLog;
            // With Command.None the button is hidden and not made the accept button.
            commandButton.Visible = command != Command.None;
            if (command != Command.None)
                SetAcceptButton(commandButton);
            SetCancelButton(closeButton);
        }

        private void CommandButtonClick(object sender, EventArgs e)
        {
            if (_command == Command.Start)
            {
                // Start launches the installed exe with "run" and exits setup. ShowLog opens the
                // log and leaves this page open.
                Utils.Process.Start(Utils.Files.GetExe(), "run");
                Utils.Exit();
            }
            else if (_command == Command.ShowLog)
            {
                // The path is quoted so that spaces in it stay within one argument.
                System.Diagnostics.Process.Start("notepad.exe", "\"" + Utils.Files.LogFile + "\"");
            }
        }

        private void CloseButtonClick(object sender, EventArgs e)
        {
            Utils.Exit();
        }
    }
}
