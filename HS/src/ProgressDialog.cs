using System;
using System.Threading;
using System.Windows.Forms;

namespace HS.Dialogs
{
    public delegate void Work();

    /// <summary>
    /// A modal window with a message and a marquee bar that runs the work off the UI thread and
    /// closes when it ends; an exception from the work is thrown again to the caller.
    /// </summary>
    public class ProgressDialog : Form
    {
        private Work _work;
        private Exception _error;

        private ProgressDialog(String message, Work work)
        {
            _work = work;
            Text = message;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(320, 70);
            Controls.Add(new Label { Text = message, Left = 10, Top = 10, Width = 300 });
            Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, Left = 10, Top = 35, Width = 300 });
            Shown += delegate { new Thread(_Run).Start(); };
        }

        private void _Run()
        {
            try { _work(); }
            catch (Exception e) { _error = e; }
            BeginInvoke(new MethodInvoker(Close));
        }

        public static void ShowProgressDialog(String message, Work work)
        {
            ProgressDialog dialog = new ProgressDialog(message, work);
            dialog.ShowDialog();
            dialog.Dispose();
            if (dialog._error != null)
                throw dialog._error;
        }
    }
}
