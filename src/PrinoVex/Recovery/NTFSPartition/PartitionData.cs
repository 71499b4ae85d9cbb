/*
 * Runs one partition recovery view: a folder tree on the left and a paged file list on the right,
 * both fed from FileListTable. ReadSelectedPartition either reloads the scan saved under this
 * partition and mode, or starts the FAT or NTFS scanner. The scanner calls back updateTreeView,
 * StartPgBar and enabledlg, which marshal to the UI thread. enabledlg ends the scan once, saves it
 * and re-enables the main window. Selecting a folder filters the table by the node's key, while
 * saving and preview send each row either to RecoverFileManager's FAT calls or to its entry calls,
 * according to TypeofPartition. The static RecoverFileManager.chthreadflag is the stop flag shared
 * by every save loop.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using log4net;
using PrinoVex.Gadgets;
using PrinoVex.Recovery.NTFSPartition.Core;

namespace PrinoVex.Recovery.NTFSPartition
{
    /// <summary>
    /// Partition view: scans the chosen partition in its mode, shows its folder tree and the files
    /// of the selected folder, previews them and saves files and folders through RecoverFileManager.
    /// </summary>
    public class PartitionData : UserControl
    {
        public delegate void doSearch(object sender, EventArgs e);
        public delegate void doEnable(bool isEnable);
        public delegate void OnDisableCloseButton(object sender, EventArgs e);
        public delegate void OnEnableCloseButton();

        public event doSearch searchEvent;
        public event doEnable enableMainFormContols;
        /// <summary>
        /// Static, so a handler attached once receives these events from every PartitionData
        /// instance.
        /// </summary>
        public static event OnDisableCloseButton DisableCloseButton;
        public static event OnEnableCloseButton EnableCloseButton;

        public static ILog m_objLogFile = LogManager.GetLogger(" class");

        //---Values the scanners read and write
        public bool readasFormatted;
        public bool showDeletedItems;
        public string SizeofPartition;
        public string partoffset;
        public Drive m_PartitionInfo;
        /// <summary>
        /// Set by a FAT32 scan, or created on first need by recoverFileManager when a saved scan
        /// was reloaded.
        /// </summary>
        public FATFileManager m_objFAT;

        //---UI Controls
        public Progress pgCtrl;
        public TreeView DirStruct;
        public PagingControl m_filelistGrid;
        public Panel ListPanel;
        public ContextMenuStrip RecoverContextStrip;
        public DataSet FileInfoDataSet;

        /// <summary>
        /// Replaced by the reloaded table in ReadSelectedPartition; FileInfoDataSet is kept holding
        /// whichever table is current.
        /// </summary>
        private DataTable FileListTable;
        private SerializeData m_objSerial;
        private ProgressDlg m_progressDlg;
        /// <summary>
        /// Set once a scan has ended or a saved scan was loaded; enabledlg then does nothing on
        /// later calls.
        /// </summary>
        private bool m_scanEnded;
        private string m_scanName;

        public PartitionData(Drive p_driveInfo)
        {
            this.m_PartitionInfo = p_driveInfo;
            this.partoffset = p_driveInfo.partitionOffset;
            // Only FORMAT mode reads as formatted, while deleted items are shown in every mode
            // except WITHOUTDEL.
            this.readasFormatted = p_driveInfo.Mode == Message.FORMAT;
            this.showDeletedItems = p_driveInfo.Mode != Message.WITHOUTDEL;
            // The name of the file table is also the name of the saved scan: one for each partition and mode.
            this.m_scanName = @"\\.\" + p_driveInfo.Device.Replace(@"\\.\PhysicalDrive", "Disk") + "_" + p_driveInfo.partitionOffset + "_" + p_driveInfo.Mode;
            this.m_objSerial = new SerializeData(this.m_scanName);

            // Remove(0, 4) drops the leading four characters \\.\, so the table is named like
            // Disk1_2048_ plus the mode.
            this.FileListTable = new DataTable(this.m_scanName.Remove(0, 4));
            this.FileListTable.Columns.Add("Image", typeof(System.Drawing.Icon));
            this.FileListTable.Columns.Add("File Name", typeof(string));
            this.FileListTable.Columns.Add("File Size", typeof(UInt64));
            this.FileListTable.Columns.Add("File Type", typeof(string));
            this.FileListTable.Columns.Add("Creation Date", typeof(DateTime));
            // Holds the folder key that DirStruct_AfterSelect matches against the node's
            // NodeData.Tag.
            this.FileListTable.Columns.Add("FileSeq", typeof(string));
            this.FileListTable.Columns.Add("Modification Date", typeof(DateTime));
            this.FileListTable.Columns.Add("FileIndex", typeof(UInt64));
            this.FileListTable.Columns.Add("FullPath", typeof(string));
            this.FileListTable.Columns.Add("Deleted", typeof(bool));
            this.FileListTable.Columns.Add("PartitionOffset", typeof(string));
            this.FileListTable.Columns.Add("PartitionName", typeof(string));
            // False sends a row down RecoverFileManager's FAT save and preview calls; true sends
            // it to the entry calls.
            this.FileListTable.Columns.Add("TypeofPartition", typeof(bool));
            this.FileInfoDataSet = new DataSet();
            this.FileInfoDataSet.Tables.Add(this.FileListTable);

            this.RecoverContextStrip = new ContextMenuStrip();
            this.RecoverContextStrip.Items.Add("Preview", null, new EventHandler(this.previewToolStripMenuItem_Click));
            this.RecoverContextStrip.Items.Add("Save File(s)", null, new EventHandler(this.saveToolStripMenuItem_Click));
            this.RecoverContextStrip.Items.Add("Search", null, new EventHandler(this.searchToolStripMenuItem_Click));
            // The tree gets its own menu; both Search items, here and in the file menu, just raise
            // searchEvent.
            ContextMenuStrip folderContextStrip = new ContextMenuStrip();
            folderContextStrip.Items.Add("Save Folder(s)", null, new EventHandler(this.recoverToolStripMenuItem_Click));
            folderContextStrip.Items.Add("Search", null, new EventHandler(this.searchToolStripMenuItem_Click));

            this.DirStruct = new TreeView();
            this.DirStruct.Dock = DockStyle.Fill;
            this.DirStruct.HideSelection = false;
            this.DirStruct.ContextMenuStrip = folderContextStrip;
            this.DirStruct.AfterSelect += new TreeViewEventHandler(this.DirStruct_AfterSelect);
            this.ListPanel = new Panel();
            this.ListPanel.Dock = DockStyle.Fill;
            // Clone copies the columns without rows, so the panel starts with an empty grid. This
            // also ensures m_filelistGrid exists before ReadSelectedPartition hands its DataGrid
            // to a scanner.
            this.showFiles(this.FileListTable.Clone());

            SplitContainer splitContainer = new SplitContainer();
            splitContainer.Dock = DockStyle.Fill;
            splitContainer.Panel1.Controls.Add(this.DirStruct);
            splitContainer.Panel2.Controls.Add(this.ListPanel);
            this.pgCtrl = new Progress();
            this.pgCtrl.Dock = DockStyle.Bottom;
            this.pgCtrl.Visible = false;
            this.Controls.Add(splitContainer);
            // Added last, the progress bar docks to the bottom first and the split container fills
            // the rest.
            this.Controls.Add(this.pgCtrl);
        }

        /// <summary>
        /// The folder icons are the main window's.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            // FindForm is null until the control sits in a form; the icons are taken only when
            // that form is a FrmPartition.
            FrmPartition mainForm = this.FindForm() as FrmPartition;
            if (mainForm != null)
            {
                this.DirStruct.ImageList = mainForm.appImages;
            }
        }

        /// <summary>
        /// Reloads the saved scan of this partition and mode, or starts reading the partition.
        /// </summary>
        public void ReadSelectedPartition()
        {
            RecoverFileManager.chthreadflag = false;
            // The workers marshal to these handles, so they must exist before the first Invoke.
            IntPtr handle = this.Handle;
            handle = this.pgCtrl.Handle;
            // A saved scan supplies both the tree and the table. If the table does not load, the
            // empty table stays while the saved tree is still shown.
            if (this.m_objSerial.CheckScanedFiles())
            {
                this.m_objSerial.DeserializeTreeView(this.DirStruct, this.m_objSerial.fileName);
                DataTable savedTable = this.m_objSerial.DeSerailizeDataTable(this.m_scanName, this.m_objSerial.fileName, this);
                if (savedTable != null)
                {
                    this.FileInfoDataSet.Tables.Remove(this.FileListTable);
                    this.FileListTable = savedTable;
                    this.FileInfoDataSet.Tables.Add(savedTable);
                }
                // Set before any enabledlg call, so a reloaded scan is never written back over its
                // own save.
                this.m_scanEnded = true;
                this.DirStruct.Nodes[0].Expand();
                this.enableMainForm();
                return;
            }
            // Only a fresh scan locks the close button; enableMainForm raises EnableCloseButton
            // when it ends.
            if (DisableCloseButton != null)
            {
                DisableCloseButton(this, EventArgs.Empty);
            }
            // Any type other than this exact string is scanned as NTFS.
            if (this.m_PartitionInfo.partitionType.Equals("FAT32 Partition"))
            {
                this.m_objFAT = new FATFileManager(this.FileListTable, this);
                this.pgCtrl.objFAT = this.m_objFAT;
                // On failure enabledlg ends the scan at once; with an empty tree it saves nothing
                // and just unlocks the window.
                if (!this.m_objFAT.ScanPartition(this.m_PartitionInfo.Name, this.m_PartitionInfo.Device, this.partoffset, this.DirStruct, this.m_filelistGrid.DataGrid, this.showDeletedItems, this.m_PartitionInfo.partitionSizeinBytes))
                {
                    Util.ShowAlert(DllImportClass.DIALOGCAPTION, "Cannot Access the Drive.");
                    this.enabledlg();
                }
            }
            else
            {
                this.pgCtrl.objNTFS = new NTFSFileManager(this.m_PartitionInfo.Name, this.m_PartitionInfo.Device, this.partoffset, this.DirStruct, this.m_filelistGrid.DataGrid, this.FileListTable, false, this, this.showDeletedItems, true, this.m_PartitionInfo.partitionSizeinBytes, true);
                // The scanner adds the machine node only when it could open the drive.
                if (this.DirStruct.Nodes.Count == 0)
                {
                    this.enabledlg();
                }
            }
        }

        /// <summary>
        /// Adds a folder the scanner found; callers read the new node's FullPath right after.
        /// </summary>
        public void updateTreeView(TreeNode p_parentNode, TreeNode p_childNode)
        {
            if (this.InvokeRequired)
            {
                // Invoke, unlike BeginInvoke, blocks the scanner thread until the node is added,
                // which is why the caller can read FullPath as soon as this returns.
                this.Invoke(new NTFSFileManager.AddNodes(this.updateTreeView), new object[] { p_parentNode, p_childNode });
                return;
            }
            p_parentNode.Nodes.Add(p_childNode);
        }

        public void StartPgBar(ulong p_count)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<ulong>(this.StartPgBar), p_count);
                return;
            }
            this.pgCtrl.start();
        }

        /// <summary>
        /// Ends a scan: saves it for the next recovery of this partition and unlocks the main window.
        /// </summary>
        public void enabledlg()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(this.enabledlg));
                return;
            }
            // Both a scanner and the failure paths above may call this, but the scan is saved and
            // the window unlocked only once.
            if (this.m_scanEnded)
            {
                return;
            }
            this.m_scanEnded = true;
            this.pgCtrl.Visible = false;
            try
            {
                // Saves only when the root has a child and stores that first child, not the root.
                // A failure is logged, so the main window is still unlocked.
                if (this.DirStruct.Nodes.Count > 0 && this.DirStruct.Nodes[0].Nodes.Count > 0)
                {
                    this.m_objSerial.SerializeTreeView(this.DirStruct.Nodes[0].Nodes[0]);
                    this.m_objSerial.SerializeDataTable(this.FileListTable);
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Error("PartitionData -> enabledlg() -> " + ex.Message);
            }
            if (this.DirStruct.Nodes.Count > 0)
            {
                this.DirStruct.Nodes[0].Expand();
            }
            this.enableMainForm();
        }

        private void enableMainForm()
        {
            if (this.enableMainFormContols != null)
            {
                this.enableMainFormContols(true);
            }
            if (EnableCloseButton != null)
            {
                EnableCloseButton();
            }
        }

        /// <summary>
        /// Shows the files of the selected folder.
        /// </summary>
        private void DirStruct_AfterSelect(object sender, TreeViewEventArgs e)
        {
            NodeData nodeData = e.Node.Tag as NodeData;
            // Nodes without a NodeData or its Tag leave the current file list unchanged.
            if (nodeData == null || nodeData.Tag == null)
            {
                return;
            }
            try
            {
                // A Tag of 5 gives FileSeq = '5', with quotes doubled. ToTable gives the new grid
                // its own copy sorted by name.
                DataView folderView = new DataView(this.FileListTable, "FileSeq = '" + nodeData.Tag.Replace("'", "''") + "'", "[File Name]", DataViewRowState.CurrentRows);
                this.showFiles(folderView.ToTable());
            }
            catch (Exception ex)
            {
                m_objLogFile.Error("PartitionData -> DirStruct_AfterSelect() -> " + ex.Message);
            }
        }

        private void showFiles(DataTable p_files)
        {
            // Each folder selection makes a new grid paged 100 rows at a time, so the menu and
            // double-click preview are attached again each time.
            this.m_filelistGrid = new PagingControl(p_files, 100);
            this.m_filelistGrid.Dock = DockStyle.Fill;
            this.m_filelistGrid.DataGrid.ContextMenuStrip = this.RecoverContextStrip;
            this.m_filelistGrid.DataGrid.CellDoubleClick += new DataGridViewCellEventHandler(this.previewToolStripMenuItem_Click);
            this.ListPanel.Controls.Clear();
            this.ListPanel.Controls.Add(this.m_filelistGrid);
        }

        private List<DataRow> selectedFiles()
        {
            List<DataRow> rows = new List<DataRow>();
            foreach (DataGridViewRow gridRow in this.m_filelistGrid.DataGrid.SelectedRows)
            {
                rows.Add(((DataRowView)gridRow.DataBoundItem).Row);
            }
            return rows;
        }

        private static string withSeparator(string p_folder)
        {
            // "C:\Out" becomes "C:\Out\" while "C:\" is unchanged; callers append file and folder
            // names straight onto the result.
            return p_folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? p_folder : p_folder + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Asks for the folder to save to; null when the user cancels or the copy is not registered.
        /// </summary>
        internal string chooseSaveFolder()
        {
            // The registration check comes before the dialog, so an unregistered copy never sees
            // it.
            if (!Util.IsFullVersion())
            {
                Util.ShowAlert(DllImportClass.DIALOGCAPTION, "This feature is available in Registered Version.");
                return null;
            }
            using (FolderBrowserDialog folderDialog = new FolderBrowserDialog())
            {
                if (folderDialog.ShowDialog(this) != DialogResult.OK)
                {
                    return null;
                }
                return withSeparator(folderDialog.SelectedPath);
            }
        }

        /// <summary>
        /// Save > File(s): saves the selected files.
        /// </summary>
        public void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            List<DataRow> rows = this.selectedFiles();
            if (rows.Count == 0)
            {
                Util.ShowAlert(DllImportClass.DIALOGCAPTION, "Please select the file(s) to save.");
                return;
            }
            string folder = this.chooseSaveFolder();
            if (folder != null)
            {
                this.saveFiles(rows, folder);
                Util.ShowAlert(DllImportClass.DIALOGCAPTION, "The selected file(s) are saved.");
            }
        }

        /// <summary>
        /// Save > Folder(s): saves the selected folder with its subfolders; returns when done.
        /// </summary>
        public void recoverToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.DirStruct.SelectedNode == null)
            {
                Util.ShowAlert(DllImportClass.DIALOGCAPTION, "Please select the folder to save.");
                return;
            }
            string folder = this.chooseSaveFolder();
            if (folder != null)
            {
                this.saveFolder(this.DirStruct.SelectedNode, folder);
                // Reports success only if the stop flag was not raised during the save.
                if (!RecoverFileManager.chthreadflag)
                {
                    Util.ShowAlert(DllImportClass.DIALOGCAPTION, "All the files are extracted succesfully", Choice.OK);
                }
            }
        }

        /// <summary>
        /// Toolbar Save: the selected files, else the selected folder.
        /// </summary>
        public void frmMain_saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Any selected file in the grid wins over the selected folder.
            if (this.selectedFiles().Count > 0)
            {
                this.saveToolStripMenuItem_Click(sender, e);
            }
            else
            {
                this.recoverToolStripMenuItem_Click(sender, e);
            }
        }

        internal void saveFiles(List<DataRow> p_rows, string p_folder)
        {
            // startSave clears the stop flag, locks the close button and opens a progress dialog
            // for the row count. The flag is checked before each row, so raising it stops the loop
            // between files.
            this.startSave(p_rows.Count);
            foreach (DataRow row in p_rows)
            {
                if (RecoverFileManager.chthreadflag)
                {
                    break;
                }
                this.saveFile(row, p_folder, this);
            }
            this.stopPgBar();
        }

        /// <summary>
        /// Saves every file under p_node into p_folder, keeping the folder structure.
        /// </summary>
        internal void saveFolder(TreeNode p_node, string p_folder)
        {
            string nodePath = p_node.FullPath;
            // Matches the node's own path and everything below it. For PC\Docs with separator \,
            // it matches PC\Docs and PC\Docs\... but not PC\Docs2; the LIKE part is escaped the
            // same way FrmSearch escapes its pattern.
            DataRow[] rows = this.FileListTable.Select("FullPath = '" + nodePath.Replace("'", "''") + "' OR FullPath LIKE '" + (nodePath + this.DirStruct.PathSeparator).Replace("'", "''").Replace("[", "[[]").Replace("*", "[*]").Replace("%", "[%]") + "*'");
            this.startSave(rows.Length);
            foreach (DataRow row in rows)
            {
                if (RecoverFileManager.chthreadflag)
                {
                    break;
                }
                // For row path PC\Docs\A\B under node PC\Docs, this gives \A\B, so the file lands
                // in <folder>Docs\A\B\. A row directly in the node gives an empty subfolder and
                // lands in <folder>Docs\.
                string subFolder = row["FullPath"].ToString().Substring(nodePath.Length).Replace(this.DirStruct.PathSeparator, Path.DirectorySeparatorChar.ToString());
                string folder = withSeparator(p_folder + p_node.Text + subFolder);
                // Creates every missing level, and does nothing when the folder already exists.
                Directory.CreateDirectory(folder);
                this.saveFile(row, folder, this);
            }
            this.stopPgBar();
        }

        private void startSave(int p_count)
        {
            RecoverFileManager.chthreadflag = false;
            if (DisableCloseButton != null)
            {
                DisableCloseButton(this, EventArgs.Empty);
            }
            this.m_progressDlg = new ProgressDlg(p_count);
            // Shown modeless with the form as owner; StepUp advances it until stopPgBar closes it.
            this.m_progressDlg.Show(this.FindForm());
        }

        /// <summary>
        /// Saves one file row into p_folder through RecoverFileManager; p_owner is this view or the
        /// search dialog.
        /// </summary>
        internal void saveFile(DataRow p_row, string p_folder, object p_owner)
        {
            RecoverFileManager objRecover = this.recoverFileManager(p_row, p_owner);
            // FAT rows are written to the folder plus the file name. Convert.ToUInt32 throws when
            // the stored offset is not a number or does not fit in a uint.
            if (!(bool)p_row["TypeofPartition"])
            {
                string fileName = p_folder + p_row["File Name"];
                if (this.readasFormatted)
                {
                    objRecover.getFormatedFatEntry(fileName, p_row["PartitionOffset"].ToString(), (ulong)p_row["File Size"]);
                }
                else
                {
                    objRecover.getFatEntry(fileName, Convert.ToUInt32(p_row["PartitionOffset"]), (ulong)p_row["File Size"]);
                }
                return;
            }
            // The same getEntry is called with false by previewRow, so true here marks a save into
            // t_Path.
            objRecover.t_Path = p_folder;
            if (p_owner is FrmSearch)
            {
                objRecover.getSearchEntry((FrmSearch)p_owner);
            }
            else
            {
                objRecover.getEntry(true);
            }
        }

        /// <summary>
        /// Writes the temporary copy of one file row and opens it.
        /// </summary>
        internal void previewRow(DataRow p_row, object p_owner)
        {
            // Preview clears the stop flag but sets no t_Path; the FAT preview calls receive only
            // the file name.
            RecoverFileManager.chthreadflag = false;
            RecoverFileManager objRecover = this.recoverFileManager(p_row, p_owner);
            if (!(bool)p_row["TypeofPartition"])
            {
                if (this.readasFormatted)
                {
                    objRecover.previewFormatedFatFile(p_row["File Name"].ToString(), p_row["PartitionOffset"].ToString(), (ulong)p_row["File Size"]);
                }
                else
                {
                    objRecover.previewFatFile(p_row["File Name"].ToString(), Convert.ToUInt32(p_row["PartitionOffset"]), (ulong)p_row["File Size"]);
                }
            }
            else if (p_owner is FrmSearch)
            {
                objRecover.getPreviewEntry((FrmSearch)p_owner);
            }
            else
            {
                objRecover.getEntry(false);
            }
        }

        private RecoverFileManager recoverFileManager(DataRow p_row, object p_owner)
        {
            // Saving and preview read the FAT boot sector and the FAT, which a reloaded scan has not read.
            if (this.m_objFAT == null && this.m_PartitionInfo.partitionType.Equals("FAT32 Partition"))
            {
                this.m_objFAT = new FATFileManager(this.FileListTable, this);
                this.m_objFAT.ReadBootSectorAndFAT(this.m_PartitionInfo.Device, this.partoffset);
            }
            // A new manager is built for every row; its last argument is the negation of
            // TypeofPartition.
            return new RecoverFileManager(this.m_PartitionInfo.Name, p_row["PartitionName"].ToString(), Convert.ToUInt64(p_row["FileIndex"]), false, p_owner, this.partoffset, !(bool)p_row["TypeofPartition"]);
        }

        private void previewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            List<DataRow> rows = this.selectedFiles();
            if (rows.Count > 0)
            {
                this.previewRow(rows[0], this);
            }
        }

        private void searchToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.searchEvent != null)
            {
                this.searchEvent(sender, e);
            }
        }

        /// <summary>
        /// Opens the temporary copy of a file with the program the desktop has for it.
        /// </summary>
        public void previewFile(string p_path)
        {
            try
            {
                // Process.Start on a file path opens it with the program registered for its type.
                // A failure, such as no associated program, is logged and not shown.
                Process.Start(p_path);
            }
            catch (Exception ex)
            {
                m_objLogFile.Error("PartitionData -> previewFile() -> " + ex.Message);
            }
        }

        public void StepUp(string p_fileName)
        {
            // Ignored when no save is running, for example during preview.
            if (this.m_progressDlg != null)
            {
                this.m_progressDlg.StepUp(p_fileName);
            }
        }

        public void stopPgBar()
        {
            if (this.m_progressDlg != null)
            {
                this.m_progressDlg.Close();
                // Cleared so that later StepUp calls are ignored and the next save opens a fresh
                // dialog.
                this.m_progressDlg = null;
            }
        }
    }
}
