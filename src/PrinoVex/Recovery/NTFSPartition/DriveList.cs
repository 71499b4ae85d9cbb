/*
 * Lists the disk partitions in a read-only grid and turns a button click into a recovery request.
 * Every time the control is placed in a parent, it rebuilds a column schema, hands it to
 * WMIManager and binds whatever WMIRead returns. Each of the three buttons carries a mode string
 * in its Tag and shares one click handler. That handler builds a Drive from the current row,
 * raises DisableCloseButton, then raises the one recovery event whose mode matches the button.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using PrinoVex.Gadgets;

namespace PrinoVex.Recovery.NTFSPartition
{
    /// <summary>
    /// Scan Disk screen: lists the NTFS and FAT32 partitions each time it is shown and hands the
    /// selected one on with the recovery mode the user chose.
    /// </summary>
    public class DriveList : UserControl
    {
        public delegate void OnRecoverWithoutDeleted(Drive p_selectedDrive);
        public delegate void OnRecoverWithDeleted(Drive p_selectedDrive);
        public delegate void OnRecoverFormat(Drive p_selectedDrive);
        public delegate void OnDisableCloseButton(object sender, EventArgs e);

        /// <summary>
        /// Each recovery event receives the Drive built from the selected row. Only the event
        /// matching the clicked button's mode is raised, and nothing is raised if that event has no
        /// handler.
        /// </summary>
        public event OnRecoverWithoutDeleted RecoverWithoutDeleted;
        public event OnRecoverWithDeleted RecoverWithDeleted;
        public event OnRecoverFormat RecoverFormat;
        /// <summary>
        /// Raised before any recovery event on every click with a row selected, even when no
        /// recovery handler is attached.
        /// </summary>
        public event OnDisableCloseButton DisableCloseButton;

        internal DataGridView partitionGrid;
        internal Button withoutDeletedButton;
        internal Button withDeletedButton;
        internal Button formatButton;
        private Label titleLabel;
        private FlowLayoutPanel buttonPanel;

        public DriveList()
        {
            this.titleLabel = new Label();
            this.titleLabel.Text = "Select a partition and the way to recover it.";
            this.titleLabel.Dock = DockStyle.Top;
            this.titleLabel.Height = 30;
            this.titleLabel.TextAlign = ContentAlignment.MiddleLeft;

            this.partitionGrid = new DataGridView();
            this.partitionGrid.Dock = DockStyle.Fill;
            this.partitionGrid.ReadOnly = true;
            this.partitionGrid.AllowUserToAddRows = false;
            this.partitionGrid.AllowUserToDeleteRows = false;
            this.partitionGrid.MultiSelect = false;
            this.partitionGrid.RowHeadersVisible = false;
            this.partitionGrid.BackgroundColor = Color.White;
            this.partitionGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.partitionGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;

            // The mode string passed here becomes the button's Tag, which recoverButton_Click
            // copies into Drive.Mode and compares to choose the event.
            this.withoutDeletedButton = createButton("Recover without deleted items", Message.WITHOUTDEL);
            this.withDeletedButton = createButton("Recover with deleted items", Message.WITHDEL);
            this.formatButton = createButton("Recover formatted partition", Message.FORMAT);
            this.buttonPanel = new FlowLayoutPanel();
            this.buttonPanel.Dock = DockStyle.Bottom;
            this.buttonPanel.Height = 40;
            this.buttonPanel.Controls.AddRange(new Control[] { this.withoutDeletedButton, this.withDeletedButton, this.formatButton });

            this.BackColor = Color.White;
            // Docked controls are laid out from the last added to the first, so the label and the
            // button panel claim the top and bottom edges before the Fill grid takes the space
            // left over.
            this.Controls.Add(this.partitionGrid);
            this.Controls.Add(this.buttonPanel);
            this.Controls.Add(this.titleLabel);
        }

        private Button createButton(string p_text, string p_mode)
        {
            Button button = new Button();
            button.Text = p_text;
            button.Tag = p_mode;
            button.AutoSize = true;
            button.Click += new EventHandler(this.recoverButton_Click);
            return button;
        }

        /// <summary>
        /// Reads the partitions again whenever the list is placed in a window.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            // Parent becomes null when the control is removed, so the list is reread only when it
            // is placed, and it is reread on every re-show.
            if (this.Parent != null)
            {
                this.loadPartitions();
            }
        }

        internal void loadPartitions()
        {
            // recoverButton_Click reads the selected row back by these exact column names, so
            // renaming a column here means renaming it there too.
            DataTable partitionTable = new DataTable("Partitions");
            partitionTable.Columns.Add("Disk", typeof(string));
            partitionTable.Columns.Add("Volume", typeof(string));
            partitionTable.Columns.Add("Type", typeof(string));
            partitionTable.Columns.Add("Size (GB)", typeof(ulong));
            partitionTable.Columns.Add("Offset", typeof(string));
            partitionTable.Columns.Add("Size (Bytes)", typeof(ulong));
            partitionTable.Columns.Add("Model", typeof(string));
            this.partitionGrid.DataSource = new WMIManager(partitionTable).WMIRead();
        }

        private void recoverButton_Click(object sender, EventArgs e)
        {
            // CurrentRow is null when the grid has no rows, for example when no partition was
            // found.
            if (this.partitionGrid.CurrentRow == null)
            {
                Util.ShowAlert(DllImportClass.DIALOGCAPTION, "Please select a partition to recover.");
                return;
            }
            // Reading by column name relies on the grid being bound to table data, so that each
            // bound item is a DataRowView.
            DataRow row = ((DataRowView)this.partitionGrid.CurrentRow.DataBoundItem).Row;
            string disk = row["Disk"].ToString();
            Drive selectedDrive = new Drive();
            selectedDrive.DiskNumber = disk;
            // Takes the text after the last space of the Disk column: "Disk 1" gives
            // \\.\PhysicalDrive1. With no space, LastIndexOf returns -1, the substring starts at
            // 0, and the whole value is used.
            selectedDrive.Device = @"\\.\PhysicalDrive" + disk.Substring(disk.LastIndexOf(' ') + 1);
            selectedDrive.Name = row["Volume"].ToString();
            selectedDrive.Type = row["Type"].ToString();
            selectedDrive.TotalSize = row["Size (GB)"].ToString();
            selectedDrive.partitionOffset = row["Offset"].ToString();
            selectedDrive.partitionSizeinBytes = row["Size (Bytes)"].ToString();
            selectedDrive.Model = row["Model"].ToString();
            // The Tag set in createButton decides which event follows, so it must equal one of the
            // Message mode constants.
            selectedDrive.Mode = (string)((Button)sender).Tag;

            if (this.DisableCloseButton != null)
            {
                this.DisableCloseButton(this, EventArgs.Empty);
            }
            if (selectedDrive.Mode == Message.WITHOUTDEL && this.RecoverWithoutDeleted != null)
            {
                this.RecoverWithoutDeleted(selectedDrive);
            }
            else if (selectedDrive.Mode == Message.WITHDEL && this.RecoverWithDeleted != null)
            {
                this.RecoverWithDeleted(selectedDrive);
            }
            else if (selectedDrive.Mode == Message.FORMAT && this.RecoverFormat != null)
            {
                this.RecoverFormat(selectedDrive);
            }
        }
    }
}
