/*
 * Searches the scanned file tables by name and lets the user preview or extract the matches. A
 * search filters every table in DiskData for rows whose File Name contains the text, merges the
 * copies into one table and hides the bookkeeping columns. Preview and Extract pass the selected
 * rows to the owning PartitionData, with this form as the owner, so that PartitionData routes
 * NTFS-style rows through its search-specific calls. DiskData must be set before the first search.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using PrinoVex.Gadgets;

namespace PrinoVex.Recovery.NTFSPartition
{
    /// <summary>
    /// Finds the scanned files of the partition by name and previews or extracts the ones found.
    /// </summary>
    public class FrmSearch : Form
    {
        /// <summary>
        /// The partition view that performs every preview and save; this form only collects the
        /// rows.
        /// </summary>
        public PartitionData m_objPartData;
        private DataSet m_diskData;

        internal TextBox nameTextBox;
        internal Button searchButton;
        internal Button previewButton;
        internal Button extractButton;
        internal DataGridView resultGrid;
        private Label nameLabel;
        private Label countLabel;

        public FrmSearch(PartitionData p_objPartData)
        {
            this.m_objPartData = p_objPartData;

            this.nameLabel = new Label();
            this.nameLabel.Text = "File name:";
            this.nameLabel.AutoSize = true;
            this.nameLabel.Location = new Point(12, 15);
            this.nameTextBox = new TextBox();
            this.nameTextBox.Location = new Point(90, 12);
            this.nameTextBox.Size = new Size(300, 20);
            this.searchButton = new Button();
            this.searchButton.Text = "Search";
            this.searchButton.Location = new Point(400, 10);
            this.searchButton.Click += new EventHandler(this.searchButton_Click);
            this.countLabel = new Label();
            this.countLabel.AutoSize = true;
            this.countLabel.Location = new Point(490, 15);

            this.resultGrid = new DataGridView();
            this.resultGrid.Location = new Point(12, 44);
            this.resultGrid.Size = new Size(760, 360);
            this.resultGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.resultGrid.ReadOnly = true;
            this.resultGrid.AllowUserToAddRows = false;
            this.resultGrid.RowHeadersVisible = false;
            this.resultGrid.BackgroundColor = Color.White;
            this.resultGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;

            this.previewButton = new Button();
            this.previewButton.Text = "Preview";
            this.previewButton.Location = new Point(592, 414);
            this.previewButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.previewButton.Click += new EventHandler(this.previewButton_Click);
            this.extractButton = new Button();
            this.extractButton.Text = "Extract";
            this.extractButton.Location = new Point(682, 414);
            this.extractButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.extractButton.Click += new EventHandler(this.extractButton_Click);

            // Makes Enter in the name box run the search.
            this.AcceptButton = this.searchButton;
            this.ClientSize = new Size(784, 448);
            this.StartPosition = FormStartPosition.CenterParent;
            this.Controls.AddRange(new Control[] { this.nameLabel, this.nameTextBox, this.searchButton, this.countLabel, this.resultGrid, this.previewButton, this.extractButton });
        }

        /// <summary>
        /// The scanned file tables to search.
        /// </summary>
        public DataSet DiskData
        {
            // Write-only; searchButton_Click walks its tables on every search.
            set { this.m_diskData = value; }
        }

        private void searchButton_Click(object sender, EventArgs e)
        {
            // Cleared first, so an empty query leaves no stale results on screen.
            this.resultGrid.DataSource = null;
            string name = this.nameTextBox.Text.Trim();
            if (name.Length == 0)
            {
                Util.ShowAlert(DllImportClass.DIALOGCAPTION, "Please enter the name of the file to search.");
                return;
            }
            // Escapes the text for a DataView filter: quotes are doubled to close no string
            // literal, and [, * and % are bracketed so LIKE matches them literally. The [ is
            // replaced before * and % so the brackets added for those are not escaped again;
            // "a*b's" becomes "a[*]b''s".
            string pattern = name.Replace("'", "''").Replace("[", "[[]").Replace("*", "[*]").Replace("%", "[%]");
            DataTable found = null;
            foreach (DataTable table in this.m_diskData.Tables)
            {
                // Wildcards on both sides make this a contains match. Each table's matches are
                // sorted by name and copied out with ToTable, and every table needs a File Name
                // column or the filter throws.
                DataTable tableFound = new DataView(table, "[File Name] LIKE '*" + pattern + "*'", "[File Name]", DataViewRowState.CurrentRows).ToTable();
                // The first table's copy becomes the result and later copies are merged into it.
                // The result is therefore ordered table by table, not across all tables.
                if (found == null)
                {
                    found = tableFound;
                }
                else
                {
                    found.Merge(tableFound);
                }
            }
            this.resultGrid.DataSource = found;
            // These columns must exist in the result, since indexing a missing column name throws.
            foreach (string column in new string[] { "Image", "FileSeq", "FileIndex", "PartitionOffset", "PartitionName", "TypeofPartition" })
            {
                this.resultGrid.Columns[column].Visible = false;
            }
            this.resultGrid.Columns["FullPath"].HeaderText = "Folder";
            this.countLabel.Text = found.Rows.Count + " file(s) found";
        }

        private DataRow[] selectedResults()
        {
            // Builds the rows from the grid's selected rows; the array is empty when nothing is
            // selected.
            DataRow[] rows = new DataRow[this.resultGrid.SelectedRows.Count];
            for (int i = 0; i < rows.Length; i++)
            {
                rows[i] = ((DataRowView)this.resultGrid.SelectedRows[i].DataBoundItem).Row;
            }
            return rows;
        }

        private void previewButton_Click(object sender, EventArgs e)
        {
            DataRow[] rows = this.selectedResults();
            // Only the first selected row is previewed.
            if (rows.Length > 0)
            {
                this.m_objPartData.previewRow(rows[0], this);
            }
        }

        private void extractButton_Click(object sender, EventArgs e)
        {
            DataRow[] rows = this.selectedResults();
            if (rows.Length == 0)
            {
                Util.ShowAlert(DllImportClass.DIALOGCAPTION, "Please select the file(s) to extract.");
                return;
            }
            // chooseSaveFolder returns null on cancel or for an unregistered copy, having shown
            // its own alert in the latter case. A returned folder already ends with a separator.
            string folder = this.m_objPartData.chooseSaveFolder();
            if (folder != null)
            {
                this.extract(rows, folder);
                Util.ShowAlert(DllImportClass.DIALOGCAPTION, "The selected file(s) are extracted.");
            }
        }

        internal void extract(DataRow[] p_rows, string p_folder)
        {
            // Clears the shared stop flag before saving. This loop does not read the flag again,
            // so every row is passed on.
            RecoverFileManager.chthreadflag = false;
            foreach (DataRow row in p_rows)
            {
                // Passing this form as the owner sends non-FAT rows through getSearchEntry rather
                // than getEntry.
                this.m_objPartData.saveFile(row, p_folder, this);
            }
        }

        /// <summary>
        /// Opens the temporary copy that a preview wrote.
        /// </summary>
        public void funfilePreview(string p_path)
        {
            // previewFile opens the path through Process.Start, logging a failure instead of
            // throwing it.
            this.m_objPartData.previewFile(p_path);
        }
    }
}
