/*
 * A small form with a label, a progress bar and a Cancel button. Cancel trips a
 * CancellationTokenSource whose Token the background work polls. UpdateProgress can be called from
 * the worker thread because it forwards itself to the form's thread.
 */
using System.Threading;
using System.Windows.Forms;

namespace CambamPlugin.UI
{
    /// <summary>
    /// Shows a run's progress; its Cancel button cancels Token.
    /// </summary>
    public class ProgressDialog : Form
    {
        private ProgressBar bar = new ProgressBar { Dock = DockStyle.Top };
        private Label label = new Label { Dock = DockStyle.Top };
        private Button cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom };
        private CancellationTokenSource source = new CancellationTokenSource();

        public CancellationToken Token => source.Token;

        public ProgressDialog()
        {
            Text = "Streamlines";
            Controls.Add(label);
            Controls.Add(bar);
            Controls.Add(cancel);
            cancel.Click += delegate { source.Cancel(); };
        }

        /// <summary>
        /// Shows the percent and the text; from any thread.
        /// </summary>
        public void UpdateProgress(int percent, string text)
        {
            if (InvokeRequired)
            {
                // Invoke waits until the form's thread has run the call, and there InvokeRequired
                // is false, so the values are then set directly.
                Invoke((MethodInvoker)delegate { UpdateProgress(percent, text); });
                return;
            }
            // The bar keeps its default 0 to 100 range, and a value outside it throws. The
            // calculator passes 50*i/n (0 to 49) and 50+10*iteration/1000 (50 to 59).
            bar.Value = percent;
            label.Text = text;
        }
    }
}
