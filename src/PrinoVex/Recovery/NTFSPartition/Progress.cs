/*
 * Shows the running counts of a partition scan and lets the user stop it. start zeroes the
 * counters and shows the control; updatePgBar then counts each folder or file reported, TotRead
 * and TotalRead add to the bytes read, and every call rewrites the single count line through
 * showCounts. The Stop button asks whichever file manager was put in objNTFS or objFAT to stop.
 * closefrm ends the run on the UI thread by hiding the control, raising the static
 * EnableCloseButton event and calling enabledlg on the given partition.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PrinoVex.Recovery.NTFSPartition.Core;

namespace PrinoVex.Recovery.NTFSPartition
{
    /// <summary>
    /// Scan progress shown under the partition view: folders and files found, the current name
    /// and the bytes read, with a Stop button.
    /// </summary>
    public class Progress : UserControl
    {
        /// <summary>
        /// These delegate types match the signatures of updatePgBar, TotRead, TotalRead and the
        /// static event's handlers, so those methods can be passed wherever these delegates are
        /// asked for.
        /// </summary>
        public delegate void UpdatePgBar(bool p_isFile, string p_name, bool p_deleted, bool p_showDeleted);
        public delegate void TotalBytesReadNTFS(NTFSFileManager p_objNTFS);
        public delegate void TotalBytesReadFAT(FATFileManager p_objFAT);
        public delegate void OnEnableCloseButton();

        /// <summary>
        /// Static, so every Progress instance raises the same subscribers; ProgressDlg's event of
        /// the same name is a separate one.
        /// </summary>
        public static event OnEnableCloseButton EnableCloseButton;

        public NTFSFileManager objNTFS;
        public FATFileManager objFAT;

        /// <summary>
        /// Counters for the current run: start zeroes them, and each update rewrites the count line
        /// from them.
        /// </summary>
        internal ulong m_folderCount;
        internal ulong m_fileCount;
        internal ulong m_deletedCount;
        internal ulong m_bytesRead;
        private Label countLabel;
        private Label nameLabel;
        private ProgressBar progressBar;
        private Button stopButton;

        public Progress()
        {
            this.countLabel = new Label();
            this.countLabel.AutoSize = true;
            this.countLabel.Location = new Point(8, 6);
            this.nameLabel = new Label();
            this.nameLabel.AutoEllipsis = true;
            this.nameLabel.Location = new Point(8, 26);
            this.nameLabel.Size = new Size(500, 16);
            this.progressBar = new ProgressBar();
            this.progressBar.Style = ProgressBarStyle.Marquee;
            this.progressBar.Location = new Point(8, 46);
            this.progressBar.Size = new Size(400, 16);
            this.stopButton = new Button();
            this.stopButton.Text = "Stop";
            this.stopButton.Location = new Point(420, 42);
            this.stopButton.Click += new EventHandler(this.stopButton_Click);
            this.Height = 72;
            this.Controls.AddRange(new Control[] { this.countLabel, this.nameLabel, this.progressBar, this.stopButton });
        }

        internal void start()
        {
            this.m_folderCount = this.m_fileCount = this.m_deletedCount = this.m_bytesRead = 0;
            this.nameLabel.Text = "";
            this.showCounts();
            this.Visible = true;
        }

        private void showCounts()
        {
            // Bytes show as whole kilobytes by integer division, so 1536 bytes read shows as 1 KB
            // and anything under 1024 shows as 0 KB.
            this.countLabel.Text = "Folders: " + this.m_folderCount + "   Files: " + this.m_fileCount + "   Deleted: " + this.m_deletedCount + "   Read: " + (this.m_bytesRead / 1024) + " KB";
        }

        /// <summary>
        /// Writes the labels directly, so it must be called on the control's thread; closefrm is
        /// the only method here that marshals itself.
        /// </summary>
        public void updatePgBar(bool p_isFile, string p_name, bool p_deleted, bool p_showDeleted)
        {
            if (p_isFile)
            {
                this.m_fileCount++;
            }
            else
            {
                this.m_folderCount++;
            }
            // A deleted entry is still counted as a file or folder, and it adds to the deleted
            // count only when deleted entries are being shown.
            if (p_deleted && p_showDeleted)
            {
                this.m_deletedCount++;
            }
            this.nameLabel.Text = p_name;
            this.showCounts();
        }

        /// <summary>
        /// The NTFS scanner reports once per 1 KB file record it reads.
        /// </summary>
        public void TotRead(NTFSFileManager p_objNTFS)
        {
            this.m_bytesRead += 1024;
            this.showCounts();
        }

        /// <summary>
        /// The FAT scanner reports the bytes of each cluster it reads.
        /// </summary>
        public void TotalRead(FATFileManager p_objFAT)
        {
            // Adds the field's value on every call, so the field must hold the size of the latest
            // read; a running total there would be added again on each call.
            this.m_bytesRead += p_objFAT.m_TotalBytesRead;
            this.showCounts();
        }

        private void stopButton_Click(object sender, EventArgs e)
        {
            // NTFS wins if both managers are set, and with neither set the button does nothing.
            if (this.objNTFS != null)
            {
                this.objNTFS.Stop(true);
            }
            else if (this.objFAT != null)
            {
                this.objFAT.Stop(true);
            }
        }

        /// <summary>
        /// Ends the scan UI of p_objPart.
        /// </summary>
        public void closefrm(PartitionData p_objPart)
        {
            // From a worker thread, Invoke re-enters this method on the UI thread and waits for
            // it, so the steps below always run on the UI thread.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<PartitionData>(this.closefrm), p_objPart);
                return;
            }
            // The order is: hide the control, raise EnableCloseButton, and call enabledlg on the
            // partition last.
            this.Visible = false;
            if (EnableCloseButton != null)
            {
                EnableCloseButton();
            }
            p_objPart.enabledlg();
        }
    }
}
