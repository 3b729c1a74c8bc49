/*
 * Shows a window while an external process runs. A 200 ms timer polls the process and, once it has
 * exited, stops itself. It then sets DialogResult to OK for exit code 0 or Abort otherwise, which
 * closes the form when it was opened with ShowDialog.
 */
using System.Diagnostics;
using System.Windows.Forms;

namespace Plugins.Common
{
    public class FormWaitForPlugin : Form
    {
        private readonly Timer timer = new Timer { Interval = 200 };

        public FormWaitForPlugin(Process process)
        {
            Text = "Athena";
            Controls.Add(new Label { Text = "Waiting for the external application to close...", Dock = DockStyle.Fill });
            timer.Tick += (sender, e) =>
            {
                if (process.HasExited)
                {
                    timer.Stop();
                    DialogResult = process.ExitCode == 0 ? DialogResult.OK : DialogResult.Abort;
                }
            };
            timer.Start();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer belongs to this form, so it is disposed along with the form.
                timer.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
