/*
 * Dialog for saving a known number of files. Each StepUp names the file just saved and advances
 * the bar one step. Cancel calls RecoverFileManager.stopevent without closing the dialog, and
 * closing the dialog raises the static EnableCloseButton event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PrinoVex.Recovery.NTFSPartition
{
    /// <summary>
    /// Progress of a save, with Cancel.
    /// </summary>
    public class ProgressDlg : Form
    {
        public delegate void OnEnableCloseButton();

        public static event OnEnableCloseButton EnableCloseButton;

        private Label nameLabel;
        private ProgressBar progressBar;
        private Button cancelButton;

        public ProgressDlg(int p_count)
        {
            this.nameLabel = new Label();
            this.nameLabel.AutoEllipsis = true;
            this.nameLabel.Location = new Point(12, 12);
            this.nameLabel.Size = new Size(360, 16);
            this.nameLabel.Text = "Saving...";
            this.progressBar = new ProgressBar();
            this.progressBar.Location = new Point(12, 36);
            this.progressBar.Size = new Size(360, 18);
            // At least 1, so a count of 0 still gives a usable bar, which its single step fills.
            this.progressBar.Maximum = Math.Max(p_count, 1);
            this.cancelButton = new Button();
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Location = new Point(297, 64);
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            this.Text = DllImportClass.DIALOGCAPTION;
            this.ClientSize = new Size(384, 98);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            // There is no control box in the title bar, and nothing in this class closes the
            // dialog, Cancel included.
            this.ControlBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Controls.AddRange(new Control[] { this.nameLabel, this.progressBar, this.cancelButton });
        }

        public void StepUp(string p_fileName)
        {
            this.nameLabel.Text = "Saved " + p_fileName;
            // Calls past the count only change the label, because setting Value above Maximum
            // would throw.
            if (this.progressBar.Value < this.progressBar.Maximum)
            {
                this.progressBar.Value++;
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            RecoverFileManager.stopevent();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Base runs first, so FormClosed handlers run before EnableCloseButton subscribers.
            base.OnFormClosed(e);
            if (EnableCloseButton != null)
            {
                EnableCloseButton();
            }
        }
    }
}
