/*
 * Scans the master file table of an NTFS volume on a background thread and turns its records into
 * a folder tree and a file list table for a recovery screen. The scanning constructor opens the
 * raw device and reads a 512-byte boot sector to get the MFT byte offset and the cluster size. It
 * then starts ReadMFTCompletly with a ThreadData bundle. That method either scans the whole
 * partition in one pass, or walks the data runs of the MFT's own data attribute and calls readmft
 * once for each run. readmft parses 1024-byte records and attaches a folder at once when
 * MapSeqToPath already holds its parent; otherwise it queues the item in BufferedFileFld. A drain
 * loop later places the queued items, putting placeholder folders under a Lost Folders node, and
 * threadFlag, set by Stop, ends every loop.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using log4net;
using PrinoVex.Recovery.NTFSPartition;

namespace PrinoVex.Recovery.NTFSPartition
{
    ///<summary>
    ///Function         : NTFSFileManager
    ///Description      : class to use the Kernel functions
    ///</summary>
    public class NTFSFileManager : DllImportClass
    {
        //------------------------------Declarations-------------------------
        DataGridView FileGridView;
        /// <summary>
        /// Set from the partition name with the device prefix removed, and used as the text of the
        /// tree node built for the record whose name is ".".
        /// </summary>
        string m_partitionName;
        /// <summary>
        /// The table that rows are appended to; readmft reassigns it from the thread data's table
        /// before scanning, so the table passed to the constructor and the one in ThreadData are
        /// expected to be the same object.
        /// </summary>
        DataTable FileListTable;

        //declaration for different types of delegate definations
        public delegate void AddNodes(TreeNode cur, TreeNode rootNode);
        public delegate void AddDataGrid(DataTable FileListTable);
        /// <summary>
        /// Parameterless callback type behind the four instance events below; the scanning
        /// constructor wires each event to a handler on this same object.
        /// </summary>
        public delegate void FileFldFound();
        public delegate void SortList();
        public delegate void updateFldCounts(ulong fldcount);
        public delegate void OnEnableCloseButton();

        //------------------- Delegate for Enabling Close Button event -----------

        //declaring event
        public static event OnEnableCloseButton EnableCloseButton;

        //--------------------------------Events-------------------------------------

        //declaring events
        public event FileFldFound fldFound;
        /// <summary>
        /// Wired to updateCount, which pushes one file name to the progress form; the mediator's
        /// fileorfld, filefldname and deletedchk must be set before it is raised.
        /// </summary>
        public event FileFldFound fileFound;
        public event FileFldFound stopProgresBar;
        public event FileFldFound startProgressBar;
        /// <summary>
        /// Static, so that the static WorkerThreadHandler can log through the same logger as the
        /// instance methods.
        /// </summary>
        public static ILog m_objLogFile = LogManager.GetLogger(" class");
        //variable declrations

        System.Threading.Thread ReadThread;
        /// <summary>
        /// Holds RowObject and TreeObject items whose parent folder was not yet in MapSeqToPath
        /// when the record was parsed; the drain loops in ReadMFTCompletly empty it after scanning
        /// and put a row back when its parent node is not yet attached to a tree.
        /// </summary>
        Queue BufferedFileFld = new Queue();
        ulong index = 1;
        /// <summary>
        /// Cleared at construction and set to true by Stop or at the end of a drain; readmft's
        /// record loop, its attribute loop and both drain loops test it, so setting it ends the
        /// scan at the next check. It is written from the UI thread and read by the worker thread.
        /// </summary>
        private bool threadFlag;
        /// <summary>
        /// Reset to zero when the worker starts, and increased once for every 1024-byte slot that
        /// readmft examines, whether or not the slot holds a record.
        /// </summary>
        ulong filefldidx = 0;
        /// <summary>
        /// Cleared at the start of every attribute pass and set when a file-name or data attribute
        /// has produced a RowObject; after the attribute loop it decides whether that record's row
        /// is added or queued.
        /// </summary>
        private bool f_updatedFileEntry;
        private bool f_updateFolderEntry;
        /// <summary>
        /// Maps MFT record numbers, kept as decimal strings, plus the literal key "Lost Folders",
        /// to TreeNodes. Parent lookups use dwMftParentDir.ToString(), and Hashtable.Add throws if
        /// a key is already present, so callers check Contains first in most places.
        /// </summary>
        Hashtable MapSeqToPath = new Hashtable();
        private bool mftread = false;
        /// <summary>
        /// Counts passes through the $MFT size branches while mftread is false; once it reaches 4,
        /// a later $MFT record no longer sets pgcount or maps the root.
        /// </summary>
        private int mftreadcnt = 0;
        /// <summary>
        /// The sectors-per-cluster byte from the boot sector. Every byte offset in this class is
        /// computed as clusters * 512 * clustersize; with 8 sectors per cluster, one cluster is
        /// 4096 bytes.
        /// </summary>
        public byte clustersize;
        public bool updatetbl;
        public bool ShowDeletedItems;
        public PartitionData m_objPartData;

        #region----------Constructors: NTFSFileManager(for Scanning)-----------------
        ///<summary>
        ///Function Name  :NTFSFileManager() 
        ///Description    : constructor
        ///</summary>
        public NTFSFileManager()
        {
            // Creates only the mediator: no event handlers are wired and no drive is opened, so
            // this instance does not scan anything.
            m_objMdter = new MediaterClass();
        }

        /// <summary>
        /// Shared scratch state between the worker and the progress handlers. The worker sets
        /// filefldname, fileorfld, deletedchk and the current node, and the handlers read them
        /// inside Invoke, so the fields must be set before each event is raised.
        /// </summary>
        public MediaterClass m_objMdter;

        /// <summary>
        /// Function Name  :NTFSFileManager()
        /// Description    :opens the drive, reads the boot sector and starts the MFT scan thread
        /// </summary>
        ///<param name="p_t1">TreeView</param>
        ///<param name="p_dg1">DataGridView</param>
        ///<param name="p_dt1">DataTable</param>
        ///<param name="p_objPartData">PartitionData</param>
        public NTFSFileManager(string p_partitionname, string p_drive, string p_ofset, TreeView p_t1, DataGridView p_dg1, DataTable p_dt1, bool p_useWMI, PartitionData p_objPartData, bool p_isDeletedItems, bool p_ischBootSector, string p_sizeofpartition, bool p_NTFS_FAT)
        {
            m_objMdter = new MediaterClass();
            // Loads the log4net settings from the application configuration each time a scanning
            // manager is built.
            log4net.Config.XmlConfigurator.Configure();
            // one handler for the process, however many managers are made
            AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(WorkerThreadHandler);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(WorkerThreadHandler);
            m_objPartData = p_objPartData;
            FileGridView = p_dg1;
            FileListTable = p_dt1;
            // Detaches the grid from any earlier data before the worker starts filling
            // FileListTable.
            FileGridView.DataSource = null;
            ShowDeletedItems = p_isDeletedItems;
            // These handlers run on the worker thread that raises the events, which is why
            // updateDataTable and updateCount marshal to the progress form with Invoke.
            fldFound += new FileFldFound(updateDataTable);
            fileFound += new FileFldFound(updateCount);
            startProgressBar += new FileFldFound(StartProgressBar);
            stopProgresBar += new FileFldFound(StopProgressBar);
            // When p_NTFS_FAT is false nothing below runs: no drive is opened, no tree root is set
            // up and no thread starts.
            if (p_NTFS_FAT)
            {

                IntPtr Drive;
                // With WMI the partition's own device path is opened; otherwise the whole-drive
                // path is opened, and offsets must then include the partition start.
                if (p_useWMI)
                {
                    Drive = CreateFile(p_partitionname, GENERIC_READ, FILE_SHARE_READ, System.IntPtr.Zero, OPEN_EXISTING, 0, System.IntPtr.Zero);
                }
                else
                    Drive = CreateFile(p_drive, GENERIC_READ, FILE_SHARE_READ, System.IntPtr.Zero, OPEN_EXISTING, 0, System.IntPtr.Zero);

                // CreateFile returns INVALID_HANDLE_VALUE (-1) on failure; the constructor then
                // shows an alert and returns with no thread started.
                if (Drive.ToInt32() == -1)
                {
                    Gadgets.Util.ShowAlert(DIALOGCAPTION, "Cannot Access the Drive.");
                    return;
                }
                // The machine-name node is the top of the tree; when the TreeView already has a
                // first node, that node is reused, so repeated scans add to the same root.
                NodeData ndata = new NodeData();
                ndata.setNodeData("machinceName", null, false);

                TreeNode rootNode = new TreeNode(System.Environment.MachineName);
                rootNode.ImageIndex = 0;
                rootNode.SelectedImageIndex = 0;
                rootNode.Tag = ndata;
                if (p_t1.Nodes.Count == 0)
                {
                    p_t1.Nodes.Add(rootNode);
                }
                else
                {
                    rootNode = p_t1.Nodes[0];
                }

                int n32BytesRead;
                // One 512-byte sector, which is the size of the boot sector read next.
                byte[] byteArray = new byte[512];
                unsafe
                {
                    fixed (byte* pDest = byteArray)
                    {
                        // For a whole-drive handle the read position is moved by the partition
                        // offset plus 512 before the boot sector is read; a WMI handle already
                        // starts at the partition.
                        if (!p_useWMI)
                        {
                            moveptr(Drive, System.Convert.ToUInt64(p_ofset) + 512);
                        }
                        ulong n64Offset = System.Convert.ToUInt64(p_ofset) + 512;
                        IntPtr destPointer = new System.IntPtr(pDest);
                        // The alternate boot sector is read from the last sector of the partition:
                        // for a size of 1,048,576 bytes the handle moves to 1,048,064. The handle
                        // is then repositioned at n64Offset + 512.
                        if (p_ischBootSector)
                        {
                            ulong partOffset = System.Convert.ToUInt64(p_sizeofpartition);
                            moveptr(Drive, (partOffset - 512));
                            ReadFile(Drive, pDest, 512, &n32BytesRead, 0);
                            destPointer = new System.IntPtr(pDest);
                            moveptr(Drive, (n64Offset + 512));
                        }
                        else
                            ReadFile(Drive, pDest, 512, &n32BytesRead, 0);

                        BOOTSECTOR objBSector = new BOOTSECTOR();
                        // destPointer points into the pinned byteArray itself, so the structure
                        // below is taken directly from the sector just read; only the first 84
                        // bytes are covered.
                        Marshal.Copy(byteArray, 0, destPointer, 84);
                        objBSector = (BOOTSECTOR)Marshal.PtrToStructure(destPointer, objBSector.GetType());
                        //jump to the MFT cluster location
                        ulong n64MFTOffset = System.Convert.ToUInt64(objBSector.lng_MFTOffset);
                        //get a 64bit value of MFTOffset

                        n64MFTOffset = (n64MFTOffset * (UInt32)BitConverter.ToInt16(objBSector.wd_SectorSize, 0) * objBSector.by_ClusterSize);
                        clustersize = objBSector.by_ClusterSize;

                        // Drops the device prefix for display, so "\\.\C:" becomes "C:".
                        m_partitionName = p_partitionname.Replace(@"\\.\", "");
                        // We create a new thread to access and process the MFT structure
                        ReadThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(ReadMFTCompletly));
                        ThreadData threadData;
                        // In the formatted mode the computed MFT offset is discarded and the scan
                        // starts at the partition start itself: 0 stays 0, and an offset of "2048"
                        // becomes 2560.
                        if (m_objPartData.readasFormatted)
                        {
                            if (p_ofset.Equals("0"))
                                n64MFTOffset = System.Convert.ToUInt64(p_ofset);
                            else
                                n64MFTOffset = System.Convert.ToUInt64(p_ofset) + 512;
                            threadData = new ThreadData(p_partitionname, p_drive, n64MFTOffset, rootNode, FileGridView, FileListTable, p_useWMI, m_objPartData, ShowDeletedItems, p_ofset, System.Convert.ToUInt64(p_sizeofpartition));
                        }
                        else if (p_useWMI)
                        {
                            threadData = new ThreadData(p_partitionname, p_drive, n64MFTOffset, rootNode, FileGridView, FileListTable, p_useWMI, m_objPartData, ShowDeletedItems, p_ofset, System.Convert.ToUInt64(p_sizeofpartition));
                        }
                        else
                        {

                            // On a whole-drive handle the partition offset is added, plus 512 when
                            // it is nonzero: an MFT at 3,221,225,472 in a partition at 1,048,576
                            // is read from 4,270,002,176.
                            if (p_ofset.Equals("0"))
                            {
                                threadData = new ThreadData(p_partitionname, p_drive, n64MFTOffset + (System.Convert.ToUInt64(p_ofset)), rootNode, FileGridView, FileListTable, p_useWMI, m_objPartData, ShowDeletedItems, p_ofset, System.Convert.ToUInt64(p_sizeofpartition));
                            }
                            else
                            {
                                threadData = new ThreadData(p_partitionname, p_drive, n64MFTOffset + (System.Convert.ToUInt64(p_ofset)) + 512, rootNode, FileGridView, FileListTable, p_useWMI, m_objPartData, ShowDeletedItems, p_ofset, System.Convert.ToUInt64(p_sizeofpartition));
                            }
                        }
                        // The worker opens its own handle from drive1, so this handle is closed
                        // right after the thread starts and is not shared with it.
                        ReadThread.Start(threadData);
                        CloseHandle(Drive);
                    }
                }
            }
        }
        #endregion
        //--------------------reading the mft files------------------
        /// <summary>
        /// function name   :ReadMFTCompletly
        /// description     :function for Parse MFT in NTFS partition.
        /// Input           :object Parameter
        /// Output          :void
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        void ReadMFTCompletly(object p_objThreadParam)
        {
            // Runs on the worker thread. Depending on the mode, it either hands the whole
            // partition to readmft, or reads the first MFT record at offset1 and feeds each data
            // run of its data attribute to readmft. Either way it ends with the Lost Folders
            // drain, stops the progress bar and sets threadFlag.
            ThreadData p_objParam = (ThreadData)p_objThreadParam;

            // Restarts the per-slot counter for this scan; readmft increments it.
            filefldidx = 0;
            int n32BytesRead = 0;
            // Opens drive1 even when the constructor used the partition name through WMI, so
            // offset1 must be valid for this path.
            IntPtr Drive = CreateFile(p_objParam.drive1, GENERIC_READ, FILE_SHARE_READ, System.IntPtr.Zero, OPEN_EXISTING, 0x20000000, System.IntPtr.Zero);
            // Both branches position the handle at offset1 measured from the start of the device.
            if (p_objParam.ofset.ToString() == "0")
            {
                moveptrfrombegin(Drive, p_objParam.offset1);
            }
            else
            {
                moveptrfrombegin(Drive, p_objParam.offset1);
            }

            // Holds one 1024-byte MFT record, which is the record size assumed throughout this
            // class.
            byte[] byteArray = new byte[1024];
            unsafe
            {
                bool f_progressNotStarted = true;
                m_objMdter.objcurrPData = p_objParam.objPdata;
                // set the root node of the file to the results of the MFT.
                //get root information
                TreeNode rootNode = p_objParam.rootNode;
                NodeData ndata = new NodeData();
                // Tags the root node as "root" with the table name, so node data lookups can tell
                // the root from ordinary folders.
                ndata.setNodeData("root", FileListTable.TableName, true);
                rootNode.Tag = ndata;
                m_objMdter.objcurrPData = p_objParam.objPdata;
                // Stores the partition size as text on the partition data object; readmft later
                // parses it back in the formatted mode.
                p_objParam.objPdata.SizeofPartition = p_objParam.sizeofPartition.ToString();
                if (f_progressNotStarted)
                {
                    // The bar starts with whatever page count the mediator holds now, because
                    // pgcount is only set later, when readmft meets the $MFT record.
                    startProgressBar();
                    f_progressNotStarted = false;
                }
                // Formatted mode: the file table's layout is not trusted, so every 1024-byte slot
                // of the partition is examined, and the function returns after the drain below.
                if (m_objPartData.readasFormatted)
                {
                    // Passes the partition size as the length. In this mode readmft stops once
                    // bytesreadtill exceeds sizeofPartition and ignores the length argument.
                    readmft(p_objParam.offset1, System.Convert.ToUInt64(m_objPartData.SizeofPartition), clustersize, p_objParam, 0, rootNode);
                    try
                    {
                        // Parent for placeholder folders made for parents never found during the
                        // scan; its image index is 9, for both states.
                        TreeNode missedFolderNode = new TreeNode("Lost Folders");
                        missedFolderNode.ImageIndex = 9;
                        missedFolderNode.SelectedImageIndex = 9;
                        ndata = new NodeData();
                        ndata.setNodeData("Lost Folders", FileListTable.TableName, true);
                        missedFolderNode.Tag = ndata;

                        int nBufferdFileFldLen = BufferedFileFld.Count;
                        // Attached under the root before the drain, so placeholders created below
                        // get a full path that begins at the root.
                        m_objMdter.SetTreeView(missedFolderNode, rootNode, m_objPartData);

                        m_objMdter.threadFlag = false;

                        m_objMdter.filefldname = FileListTable.TableName;

                        // Unlike the other raises in this loop, this one is null-checked.
                        if (fldFound != null)
                            fldFound();

                        // Registers the node under a literal key that no record number can take,
                        // since record numbers are digits only.
                        MapSeqToPath.Add("Lost Folders", missedFolderNode);

                        // Drains the queue until it is empty or Stop sets threadFlag; each item is
                        // either a file row or a folder node waiting for its parent.
                        while ((BufferedFileFld.Count > 0) && (threadFlag == false))
                        {
                            try
                            {

                                Object objCurObj = BufferedFileFld.Dequeue();
                                // The runtime type name tells file rows (RowObject) apart from
                                // folder nodes (TreeObject).
                                if (objCurObj.GetType().ToString().Contains("RowObject"))
                                {
                                    RowObject currow = (RowObject)objCurObj;
                                    // The row is added only when its parent node is mapped and
                                    // attached to a TreeView, because FullPath is used as the
                                    // folder path. A mapped but detached parent sends the row back
                                    // to the end of the queue.
                                    if (MapSeqToPath[currow.Parentseqno] != null)
                                    {
                                        if (((TreeNode)MapSeqToPath[currow.Parentseqno]).TreeView != null)
                                        {
                                            FileListTable.Rows.Add(null, currow.file, currow.size, currow.type, currow.cdate, currow.Parentseqno, currow.mdate, currow.fileindex, ((TreeNode)MapSeqToPath[currow.Parentseqno]).FullPath, currow.deleted, currow.offset, currow.drive1, currow.ntfsfat);

                                            m_objMdter.fileorfld = true;

                                            m_objMdter.filefldname = currow.file;

                                            if (fileFound != null)
                                                fileFound();
                                        }
                                        else
                                            BufferedFileFld.Enqueue(currow);
                                    }
                                    else
                                    {
                                        // The parent was never seen: a placeholder named "folder"
                                        // plus the parent number is created under Lost Folders,
                                        // with images 2 and 3, and the row goes under it.
                                        try
                                        {
                                            TreeNode level0 = new TreeNode("folder" + currow.Parentseqno);
                                            level0.ImageIndex = 2;
                                            level0.SelectedImageIndex = 3;

                                            NodeData ndatanode = new NodeData();
                                            ndatanode.setNodeData(currow.Parentseqno, FileListTable.TableName, true);
                                            level0.Tag = ndatanode;
                                            m_objMdter.SetTreeView(level0, missedFolderNode, p_objParam.objPdata);

                                            // In both branches the row is added under the
                                            // placeholder's path; the first branch also registers
                                            // the placeholder and announces it as a new folder.
                                            if (!MapSeqToPath.Contains(level0.Tag))
                                            {
                                                MapSeqToPath.Add(ndatanode.Tag, level0);
                                                if (!threadFlag)
                                                    fldFound();
                                                FileListTable.Rows.Add(null, currow.file, currow.size, currow.type, currow.cdate, currow.Parentseqno, currow.mdate, currow.fileindex, ((TreeNode)MapSeqToPath[ndatanode.Tag]).FullPath, currow.deleted, currow.offset, currow.drive1, currow.ntfsfat);

                                                m_objMdter.fileorfld = true;
                                                m_objMdter.filefldname = currow.file;

                                                fileFound();
                                            }
                                            else
                                            {

                                                FileListTable.Rows.Add(null, currow.file, currow.size, currow.type, currow.cdate, currow.Parentseqno, currow.mdate, currow.fileindex, ((TreeNode)MapSeqToPath[ndatanode.Tag]).FullPath, currow.deleted, currow.offset, currow.drive1, currow.ntfsfat);

                                                m_objMdter.fileorfld = true;
                                                m_objMdter.filefldname = currow.file;
                                                fileFound();

                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            m_objLogFile.Error("NTFSFileManager -> readMFT() -> " + ex.Message);
                                        }
                                    }
                                }
                                else
                                {
                                    // A folder whose parent was not mapped during scanning.
                                    TreeObject objTree = ((TreeObject)objCurObj);
                                    if (MapSeqToPath[objTree.parent] != null)
                                    {
                                        TreeNode node = ((TreeNode)MapSeqToPath[objTree.parent]);
                                        // Skips folders that are already top-level nodes of the
                                        // directory tree, so a folder is not attached twice.
                                        if (m_objMdter.objcurrPData.DirStruct.Nodes.Contains(objTree.objTree))
                                            continue;
                                        m_objMdter.SetTreeView(objTree.objTree, node, p_objParam.objPdata);
                                        m_objMdter.filefldname = objTree.objTree.Text;
                                        m_objMdter.fileorfld = false;
                                        if (!threadFlag)
                                            fldFound();
                                        NodeData ndatanode = (NodeData)objTree.objTree.Tag;
                                        // Registers the folder under its own record number, so
                                        // rows and folders queued later can find it.
                                        MapSeqToPath.Add(ndatanode.Tag, objTree.objTree);
                                    }
                                    else
                                    {
                                        // Parent still unknown: a placeholder "folder" plus the
                                        // number is created under Lost Folders, and the folder is
                                        // hung beneath it.
                                        TreeNode level0 = new TreeNode("folder" + objTree.parent);
                                        level0.ImageIndex = 2;
                                        level0.SelectedImageIndex = 3;
                                        NodeData ndatanode = new NodeData();
                                        ndatanode.setNodeData(objTree.parent, FileListTable.TableName, true);
                                        level0.Tag = ndatanode;

                                        m_objMdter.SetTreeView(level0, missedFolderNode, p_objParam.objPdata);

                                        if (!MapSeqToPath.Contains(level0.Tag))
                                        {
                                            MapSeqToPath.Add(ndatanode.Tag, level0);
                                            if (!threadFlag)
                                                fldFound();
                                            NodeData folderNodeData = (NodeData)objTree.objTree.Tag;
                                            TreeNode curNode = ((TreeNode)MapSeqToPath[objTree.parent]);
                                            m_objMdter.SetTreeView(objTree.objTree, curNode, p_objParam.objPdata);
                                            if (!threadFlag)
                                                fldFound();
                                            MapSeqToPath.Add(folderNodeData.Tag, objTree.objTree);
                                        }
                                        else
                                        {
                                            TreeNode curNode = ((TreeNode)MapSeqToPath[objTree.parent]);
                                            m_objMdter.SetTreeView(objTree.objTree, curNode, p_objParam.objPdata);
                                            if (!threadFlag)
                                                fldFound();
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                m_objLogFile.Error(" RecoverFileManager -> readMFT() -> setting attribute " + ex.Message);
                            }
                        }
                        // Closes the progress form, then sets threadFlag so that any loop still
                        // checking it ends.
                        stopProgresBar();
                        threadFlag = true;
                    }
                    catch (Exception) { }
                    CloseHandle(Drive);
                    return;
                }

                // Normal mode: the first record at offset1 is the MFT's own record, and the runs
                // of its data attribute tell where the rest of the table lies.
                fixed (byte* pDest = byteArray)
                {
                    ReadFile(Drive, pDest, 1024, &n32BytesRead, 0);
                    IntPtr destPointer = new System.IntPtr(pDest);
                    NTFS_MFT_FILE objMFTRec = new NTFS_MFT_FILE();
                    Marshal.Copy(byteArray, 0, destPointer, 84);
                    // Only the first 84 bytes of the record header are mapped; wAttribOffset gives
                    // where the attribute list begins.
                    objMFTRec = (NTFS_MFT_FILE)Marshal.PtrToStructure(destPointer, objMFTRec.GetType());

                    ATTR_FILENAME objAttrName = new ATTR_FILENAME();

                    // get offset of the first attribute from base record header 
                    uint nAtrOffset = 0;
                    // nAtrOffset is relative to the start of the 1024-byte record in byteArray.
                    nAtrOffset = objMFTRec.wAttribOffset;

                    int attoutbreak = 0;
                    string tempFileName = "";

                    // Walks at most 10 attributes, and also stops when
                    // RecoverFileManager.chthreadflag is set.
                    do
                    {
                        NTFS_ATTRIBUTE objAttrData = new NTFS_ATTRIBUTE();
                        // copy the data from the record to structure
                        Marshal.Copy(byteArray, System.Convert.ToInt16(nAtrOffset), destPointer, 64);
                        // pick the ATTRIBUTE details from the structure
                        objAttrData = (NTFS_ATTRIBUTE)Marshal.PtrToStructure(destPointer, objAttrData.GetType());

                        // check for end marker -0x00000000 or attoffset value greater than total byte per record
                        if (objAttrData.dwType == 0 || nAtrOffset <= 0)
                        {
                            break;
                        }

                        // process the ATTRIBUTE found
                        if (objAttrData.dwType == 0x10)
                        {
                            nAtrOffset = nAtrOffset + 8;
                        }
                        else if (objAttrData.dwType == 0x30)
                        {

                            // Moves 24 bytes into the file-name attribute; the name length byte is
                            // read 64 bytes further on.
                            nAtrOffset = nAtrOffset + 24;

                            objAttrName = new ATTR_FILENAME();

                            // The structure is copied with exactly 66 bytes plus two bytes per
                            // UTF-16 character, so a 5-character name copies 76 bytes.
                            byte byNameLen = byteArray[nAtrOffset + 64];
                            // copy again since we know the size                                
                            Marshal.Copy(byteArray, System.Convert.ToInt16(nAtrOffset), destPointer, 66 + (byNameLen * 2));
                            objAttrName = (ATTR_FILENAME)Marshal.PtrToStructure(destPointer, objAttrName.GetType());
                            // copy the filename UNICODE to ASCII

                            tempFileName = unicode2ascii(objAttrName.wFilename, objAttrName.chFileNameLength * 2);
                            if (objAttrName.chFileNameType != Convert.ToByte(0x02))
                                tempFileName = unicode2ascii(objAttrName.wFilename, objAttrName.chFileNameLength * 2);


                            tempFileName = unicode2ascii(objAttrName.wFilename, objAttrName.chFileNameLength * 2);

                            // one part of file name (DOS encoded) may not be present, care taken here
                            nAtrOffset = nAtrOffset - 16;

                        }
                        else if (objAttrData.dwType == 0x40)
                        {
                            nAtrOffset = nAtrOffset + 8;
                        }
                        else if (objAttrData.dwType == 0x80)		//80 is $data file
                        {
                            char[] invalidchars = Path.InvalidPathChars;
                            foreach (char c in invalidchars)
                            {
                                tempFileName = tempFileName.Replace(c, '_');
                            }

                            // Resident data: up to 1000 bytes of the attribute's content, but no
                            // more than its dwLength, are copied into a scratch buffer.
                            if (objAttrData.uchNonResFlag == 0x00)
                            {
                                try
                                {
                                    byte[] byBuffer = new byte[1000];
                                    {
                                        if (byBuffer.Length != 0)
                                        {
                                            fixed (byte* bByte = byBuffer)
                                            {
                                                IntPtr ipAttrBase = new System.IntPtr(bByte);
                                                objAttrData = (NTFS_ATTRIBUTE)Marshal.PtrToStructure(destPointer, objAttrData.GetType());
                                                // copy resident attribute content
                                                Marshal.Copy(byteArray, System.Convert.ToInt16(nAtrOffset) + objAttrData.attr.resident.wAttrOffset, ipAttrBase, Math.Min(System.Convert.ToInt32(objAttrData.attr.resident.dwLength), byBuffer.Length));
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    m_objLogFile.Error("RecoverFileManager -> readmft -> resident : " + ex.Message);
                                    // Rethrowing leaves this method; the exception reaches the
                                    // thread's unhandled-exception handler, and the handle is not
                                    // closed.
                                    throw ex;
                                }
                            }
                            else // handle on non resident data
                            {
                                // Non-resident data: walks the run list, turning each run into an
                                // absolute byte offset and a byte length, and calls readmft for
                                // each run.
                                try
                                {
                                    // flat section map, store data run base offset
                                    ulong n64DataRunBaseOff = 0;
                                    // flat sectio length holder
                                    ulong n64FlatSectLen = 0;

                                    // get data run offset from starting offset of attribute or attribute base
                                    nAtrOffset = nAtrOffset + objAttrData.attr.non_resident.wDatarunOffset;

                                    //--------------- proceed to process data runs -----------------
                                    while (true)
                                    {
                                        // read single byte as one data run
                                        byte byDataRun = 0;
                                        // set the bits only for end marker read

                                        byDataRun = byteArray[nAtrOffset];
                                        // progress the array buffer by 1 byte
                                        nAtrOffset++;

                                        // check if this is the end marker
                                        if (!(System.Convert.ToBoolean(byDataRun)))
                                        {
                                            break;
                                        }

                                        // process the current one byte by breaking it into ...
                                        // get least significant nibble of byte (4 bit) which points to byte count containing flat section length
                                        byte byLengthNibBits = System.Convert.ToByte(byDataRun & 0x0F);
                                        // get most significant nibble of byte (4 bit) which is the seg index (overflow buffer)
                                        byte byOffsetNibBits = System.Convert.ToByte((byDataRun & 0xF0) >> 4);

                                        // length and offset fields of a data run hold at most 8 bytes each
                                        if (byLengthNibBits > sizeof(ulong) || byOffsetNibBits > sizeof(long))
                                        {
                                            break;
                                        }

                                        //------------- get data run for each flat section -------------------
                                        // flat section length
                                        ulong n64FlatSectLenVal = 0;
                                        // break the byte into nibbles now
                                        // get the flatsection length pointer
                                        IntPtr destPointer1 = new System.IntPtr(&n64FlatSectLenVal);
                                        // Copies the bytes into the low end of the ulong on a
                                        // little-endian host: run bytes 31 40 00 00 0C give a
                                        // length of 0x40 = 64 clusters.
                                        Marshal.Copy(byteArray, System.Convert.ToInt16(nAtrOffset), destPointer1, System.Convert.ToInt32(byLengthNibBits));
                                        nAtrOffset = nAtrOffset + byLengthNibBits;

                                        // data run offset can be negative - practically assume 8 bytes
                                        long n64DataRunOffset = 0;
                                        destPointer1 = new System.IntPtr(&n64DataRunOffset);

                                        // For the same run, the bytes 00 00 0C give an offset of
                                        // 0x0C0000 = 786,432 clusters.
                                        Marshal.Copy(byteArray, System.Convert.ToInt16(nAtrOffset), destPointer1, System.Convert.ToInt32(byOffsetNibBits));
                                        nAtrOffset = nAtrOffset + byOffsetNibBits;

                                        //--------- extend bit sign for length value  - negative logic -----------

                                        char[] arrByte = n64DataRunOffset.ToString().ToCharArray();
                                        {
                                            if (byOffsetNibBits != 0)
                                            {
                                                if (byOffsetNibBits == 1)
                                                {
                                                    if (System.Convert.ToBoolean((arrByte[byOffsetNibBits - 1]) & 0x80))
                                                    {
                                                        int chLoopCnt = 7;
                                                        for (; chLoopCnt > byOffsetNibBits - 1; chLoopCnt--)
                                                            arrByte[chLoopCnt] = System.Convert.ToChar(0xFF);
                                                    }
                                                    n64DataRunOffset = System.Convert.ToInt64(new string(arrByte));
                                                }
                                                else
                                                {
                                                    if ((arrByte[byOffsetNibBits - 2] & 0x80) == 0x80)
                                                    {
                                                        int chLoopCnt = 7;
                                                        for (; chLoopCnt > byOffsetNibBits - 1; chLoopCnt--)
                                                            arrByte[chLoopCnt] = System.Convert.ToChar(0xFF);
                                                        n64DataRunOffset = System.Convert.ToInt64(arrByte.ToString());
                                                    }
                                                }


                                            }
                                        }
                                        // Cluster count to bytes: 64 clusters * 512 * 8 = 262,144
                                        // bytes.
                                        n64FlatSectLenVal = n64FlatSectLenVal * 512 * clustersize;
                                        bool pointsAtRecord;
                                        //--------------------- do the honors ------------------

                                        long topByteLimit = 0;
                                        long topByteMask = 0;
                                        bool firstByte = true;
                                        for (int i = 0; i < (int)byOffsetNibBits; i++)
                                        {
                                            if (firstByte)
                                            {
                                                topByteMask |= 0xff;
                                                topByteLimit = 0xf0;
                                                firstByte = false;
                                            }
                                            topByteMask <<= 8;
                                            topByteLimit <<= 8;
                                        }
                                        topByteMask >>= 8;
                                        topByteLimit >>= 8;

                                        // Checks whether the target of a forward jump starts with
                                        // a record signature; the probe is done relative to the
                                        // running base.
                                        pointsAtRecord = readCheck(n64DataRunBaseOff + System.Convert.ToUInt64(p_objParam.ofset), System.Convert.ToUInt64(n64DataRunOffset), p_objParam.drive1);
                                        // The run is treated as a backward jump when the forward
                                        // target lies past the partition, its top byte is above
                                        // the 0xf0 limit, or no record is found there. A 2-byte
                                        // offset 0xFF00 has a top byte of 0xFF00, above 0xF000, so
                                        // it counts as negative.
                                        if ((System.Convert.ToUInt64(n64DataRunOffset * 512 * clustersize) > p_objParam.sizeofPartition) || (n64DataRunOffset & topByteMask) > topByteLimit || pointsAtRecord == false)
                                        {
                                            long offsetMask = 0;
                                            for (int i = 0; i < (int)byOffsetNibBits; i++)
                                            {
                                                offsetMask |= 0xff;
                                                offsetMask <<= 8;
                                            }

                                            // Negates and trims to the field width: -0xFF00 masked
                                            // with 0xFFFF gives 0x0100 = 256 clusters, so the base
                                            // drops by 256 * 512 * 8 = 1,048,576 bytes, or is set
                                            // to that amount when the base is still zero.
                                            n64DataRunOffset = -n64DataRunOffset;
                                            offsetMask >>= 8;
                                            n64DataRunOffset &= offsetMask;
                                            if (n64DataRunBaseOff == 0)
                                                n64DataRunBaseOff = System.Convert.ToUInt64(n64DataRunOffset * 512 * clustersize);
                                            else
                                                n64DataRunBaseOff = n64DataRunBaseOff - System.Convert.ToUInt64(n64DataRunOffset * 512 * clustersize);
                                        }
                                        else
                                        {
                                            // Forward run: the first run from base 0 with offset
                                            // 786,432 and 8 sectors per cluster gives a base of
                                            // 3,221,225,472 bytes.
                                            n64DataRunBaseOff = n64DataRunBaseOff + System.Convert.ToUInt64(n64DataRunOffset) * 512 * clustersize;
                                        }

                                        // Each run is scanned at its base plus the partition
                                        // offset, with 512 more when that offset is nonzero. The
                                        // value returned is passed back in as p_totRead for the
                                        // next run.
                                        if (System.Convert.ToUInt64(p_objParam.ofset) == 0)
                                            n64FlatSectLen = readmft(n64DataRunBaseOff + (System.Convert.ToUInt64(p_objParam.ofset)), n64FlatSectLenVal, clustersize, p_objParam, n64FlatSectLen, rootNode);
                                        else
                                            n64FlatSectLen = readmft(n64DataRunBaseOff + (System.Convert.ToUInt64(p_objParam.ofset)) + 512, n64FlatSectLenVal, clustersize, p_objParam, n64FlatSectLen, rootNode);
                                    }
                                    // Reached after the run list ends. It runs the same Lost
                                    // Folders drain as the formatted branch, then stops the
                                    // progress bar.
                                    try
                                    {
                                        TreeNode missedFolderNode = new TreeNode("Lost Folders");
                                        missedFolderNode.ImageIndex = 9;
                                        missedFolderNode.SelectedImageIndex = 9;
                                        ndata = new NodeData();
                                        ndata.setNodeData("Lost Folders", FileListTable.TableName, true);
                                        missedFolderNode.Tag = ndata;

                                        int nBufferdFileFldLen = BufferedFileFld.Count;
                                        m_objMdter.SetTreeView(missedFolderNode, rootNode, m_objPartData);
                                        m_objMdter.threadFlag = false;
                                        // Raised without a null check; the scanning constructor
                                        // always wires a handler to this event.
                                        fldFound();
                                        MapSeqToPath.Add("Lost Folders", missedFolderNode);
                                        while ((BufferedFileFld.Count > 0) && (threadFlag == false))
                                        {

                                            try
                                            {

                                                Object objCurObj = BufferedFileFld.Dequeue();

                                                if (objCurObj.GetType().ToString().Contains("RowObject"))
                                                {
                                                    RowObject currow = (RowObject)objCurObj;
                                                    if (MapSeqToPath[currow.Parentseqno] != null)
                                                    {
                                                        if (((TreeNode)MapSeqToPath[currow.Parentseqno]).TreeView != null)
                                                        {
                                                            FileListTable.Rows.Add(null, currow.file, currow.size, currow.type, currow.cdate, currow.Parentseqno, currow.mdate, currow.fileindex, ((TreeNode)MapSeqToPath[currow.Parentseqno]).FullPath, currow.deleted, currow.offset, currow.drive1, currow.ntfsfat);

                                                            m_objMdter.fileorfld = true;

                                                            m_objMdter.filefldname = currow.file;

                                                            if (fileFound != null)
                                                                fileFound();
                                                        }
                                                        else
                                                            BufferedFileFld.Enqueue(currow);
                                                    }
                                                    else
                                                    {
                                                        try
                                                        {
                                                            TreeNode level0 = new TreeNode("folder" + currow.Parentseqno);
                                                            level0.ImageIndex = 2;
                                                            level0.SelectedImageIndex = 3;
                                                            NodeData ndatanode = new NodeData();
                                                            ndatanode.setNodeData(currow.Parentseqno, FileListTable.TableName, true);
                                                            level0.Tag = ndatanode;

                                                            m_objMdter.SetTreeView(level0, missedFolderNode, p_objParam.objPdata);
                                                            if (!MapSeqToPath.Contains(level0.Tag))
                                                            {



                                                                MapSeqToPath.Add(ndatanode.Tag, level0);
                                                                if (!threadFlag)
                                                                    fldFound();
                                                                FileListTable.Rows.Add(null, currow.file, currow.size, currow.type, currow.cdate, currow.Parentseqno, currow.mdate, currow.fileindex, ((TreeNode)MapSeqToPath[ndatanode.Tag]).FullPath, currow.deleted, currow.offset, currow.drive1, currow.ntfsfat);

                                                                m_objMdter.fileorfld = true;

                                                                m_objMdter.filefldname = currow.file;

                                                                fileFound();
                                                            }
                                                            else
                                                            {
                                                                FileListTable.Rows.Add(null, currow.file, currow.size, currow.type, currow.cdate, currow.Parentseqno, currow.mdate, currow.fileindex, ((TreeNode)MapSeqToPath[ndatanode.Tag]).FullPath, currow.deleted, currow.offset, currow.drive1, currow.ntfsfat);

                                                                m_objMdter.fileorfld = true;

                                                                m_objMdter.filefldname = currow.file;

                                                                fileFound();
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            m_objLogFile.Error("NTFSFileManager -> readMFT() -> " + ex.Message);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    TreeObject objTree = ((TreeObject)objCurObj);
                                                    if (MapSeqToPath[objTree.parent] != null)
                                                    {
                                                        TreeNode node = ((TreeNode)MapSeqToPath[objTree.parent]);
                                                        if (m_objMdter.objcurrPData.DirStruct.Nodes.Contains(objTree.objTree))
                                                            continue;
                                                        m_objMdter.SetTreeView(objTree.objTree, node, p_objParam.objPdata);
                                                        m_objMdter.filefldname = objTree.objTree.Text;
                                                        m_objMdter.fileorfld = false;
                                                        if (!threadFlag)
                                                            fldFound();
                                                        NodeData ndatanode = (NodeData)objTree.objTree.Tag;
                                                        MapSeqToPath.Add(ndatanode.Tag, objTree.objTree);
                                                    }
                                                    else
                                                    {
                                                        TreeNode level0 = new TreeNode("folder" + objTree.parent);
                                                        level0.ImageIndex = 2;
                                                        level0.SelectedImageIndex = 3;
                                                        NodeData ndatanode = new NodeData();
                                                        ndatanode.setNodeData(objTree.parent, FileListTable.TableName, true);
                                                        level0.Tag = ndatanode;

                                                        m_objMdter.SetTreeView(level0, missedFolderNode, p_objParam.objPdata);
                                                        if (!MapSeqToPath.Contains(level0.Tag))
                                                        {
                                                            MapSeqToPath.Add(ndatanode.Tag, level0);
                                                            if (!threadFlag)
                                                                fldFound();
                                                            NodeData folderNodeData = (NodeData)objTree.objTree.Tag;
                                                            TreeNode curNode = ((TreeNode)MapSeqToPath[objTree.parent]);
                                                            m_objMdter.SetTreeView(objTree.objTree, curNode, p_objParam.objPdata);
                                                            if (!threadFlag)
                                                                fldFound();
                                                            MapSeqToPath.Add(folderNodeData.Tag, objTree.objTree);
                                                        }
                                                        else
                                                        {
                                                            TreeNode curNode = ((TreeNode)MapSeqToPath[objTree.parent]);
                                                            m_objMdter.SetTreeView(objTree.objTree, curNode, p_objParam.objPdata);
                                                            if (!threadFlag)
                                                                fldFound();
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                m_objLogFile.Error(" RecoverFileManager -> readMFT() -> setting attribute " + ex.Message);
                                            }
                                        }
                                        stopProgresBar();
                                        threadFlag = true;
                                        // Leaves the attribute loop, so nothing after the MFT's
                                        // data attribute is parsed.
                                        break;
                                    }
                                    catch (Exception ex)
                                    {
                                        m_objLogFile.Error(" RecoverFileManager -> readMFT() -> setting attribute " + ex.Message);
                                    }

                                }
                                catch (Exception ex)
                                {
                                    m_objLogFile.Error(" RecoveryManager -> readMFT()->non resident : " + ex.Message);
                                    // Rethrowing leaves this method, and the handle opened above
                                    // is not closed on this path.
                                    throw ex;
                                }
                            }

                        }
                        try
                        {
                            // Pumps pending window messages between attributes; failures are only
                            // logged.
                            Application.DoEvents();
                        }
                        catch (Exception ex)
                        {
                            m_objLogFile.Error("Application.DoEvent() -> " + ex.Message);
                        }
                        // point to next attribute in the list 
                        nAtrOffset = nAtrOffset + objAttrData.dwFullLength - 8;
                        // A type above 1024 is not a valid attribute type in this scheme and ends
                        // the walk.
                        if (objAttrData.dwType > 1024)
                        {
                            break;
                        }
                        // Counts attributes toward the limit of 10.
                        attoutbreak++;
                    } while (attoutbreak < 10 && RecoverFileManager.chthreadflag == false);
                }
                // Closes the worker's own handle; readmft opened and closed its own handles
                // separately.
                CloseHandle(Drive);
            }
        }

        /// <summary>
        /// Builds a new queue holding the current items of BufferedFileFld in enumeration order;
        /// the original queue is left unchanged.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        void CopyQueue(out Queue p_temp)
        {
            p_temp = new Queue();
            IEnumerator objEnum = BufferedFileFld.GetEnumerator();
            while (objEnum.MoveNext())
                p_temp.Enqueue(objEnum.Current);
        }
        #region----------method:readmft(offset, tatal length, cluster size)-----------
        /// <summary>
        /// function name : readmft
        /// description   : MFT read, main read
        /// input         : MFT offset
        ///               : total len
        ///               : cluster size
        ///               : threadparameter
        ///               : total bytes read so far
        ///               : root node
        /// output        : totalread
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private unsafe ulong readmft(ulong p_offset, ulong p_n64Len, byte p_clustersize, ThreadData p_objParam, ulong p_totRead, TreeNode p_rootNode)
        {
            //--initialize variables--
            ulong n64TotalBytesRead = p_totRead;
            // Scans a stretch of the volume from p_offset, 1 MB at a time, as 1024-byte slots.
            // Only slots carrying the record signature are parsed. It returns bytesreadtill, the
            // bytes examined in this call, when the limit is reached, and the running total in
            // n64TotalBytesRead when threadFlag ends the loop. For p_n64Len = 262,144 it examines
            // 256 slots and returns 262,144.
            ThreadData p_objParamMain;
            IntPtr Drive = new IntPtr(-1);
            try
            {

                p_objParamMain = p_objParam;
                ulong n64NewOff = p_offset;
                // Each call opens its own handle and the finally block closes it, so runs are read
                // independently.
                Drive = CreateFile(p_objParam.drive1, GENERIC_READ, FILE_SHARE_READ, System.IntPtr.Zero, OPEN_EXISTING, 0x20000000, System.IntPtr.Zero);

                // Points the shared table at the thread data's table before any rows are added.
                FileListTable = p_objParam.datab;
                NodeData ndatatree = null;
                moveptrfrombegin(Drive, n64NewOff);
                // 1 MB holds 1024 records; attrBuffer is pinned scratch memory into which record
                // headers and attributes are copied before being mapped to structures.
                byte[] byteArray = new byte[1048576];	//1048576=1MB
                byte[] attrBuffer = new byte[1024];	//where a record's header and attributes are laid out
                ulong n64AttrFRFileLen = 0;

                char[] arrChrcharArr = Path.GetInvalidFileNameChars();
                bool parentflag = false;

                uint dwParentDir = 0;
                RowObject curForData = null;
                TreeObject curTreeObj = null;
                ulong bytesreadtill = 0;
                int mftbreak = 0;
                int n32BytesRead;
                fixed (byte* pByte = byteArray, pAttr = attrBuffer)
                {
                    int nArrIndex = 0;
                    try
                    {
                        // Read failures are ignored, and the total grows by a full 1 MB whatever
                        // count n32BytesRead reports.
                        ReadFile(Drive, pByte, 1048576, &n32BytesRead, 0);
                    }
                    catch { }
                    n64TotalBytesRead = n64TotalBytesRead + 1048576;

                    //--begin reading the file record--
                    do
                    {
                        // check if the array is completely read
                        if (nArrIndex >= 1048576)
                        {
                            nArrIndex = 0;
                            ReadFile(Drive, pByte, 1048576, &n32BytesRead, 0);
                            n64TotalBytesRead = n64TotalBytesRead + 1048576;
                        }


                        NTFS_MFT_FILE objMFTFRSlocal = new NTFS_MFT_FILE();

                        // Reports progress once per slot through Control.Invoke, which blocks the
                        // worker until the progress form's thread has run TotRead.
                        Progress frm = p_objParam.objPdata.pgCtrl;
                        Progress.TotalBytesReadNTFS obj = new Progress.TotalBytesReadNTFS(p_objParam.objPdata.pgCtrl.TotRead);
                        frm.Invoke(obj, new object[] { this });

                        // Formatted mode stops only once more than the partition size has been
                        // examined; otherwise the stretch ends as soon as p_n64Len bytes have been
                        // examined.
                        if (m_objPartData.readasFormatted)
                        {
                            if (bytesreadtill > p_objParam.sizeofPartition)
                            {
                                return bytesreadtill;
                            }
                        }
                        else
                            if (bytesreadtill >= p_n64Len)
                                return bytesreadtill;

                        // Only slots that begin with the four-byte record signature are parsed;
                        // other slots are counted in mftbreak and skipped.
                        if (byteArray[nArrIndex] == 0x46 && byteArray[nArrIndex + 1] == 0x49 && byteArray[nArrIndex + 2] == 0x4C && byteArray[nArrIndex + 3] == 0x45)
                        {
                            string tempFileName = string.Empty;
                            int FileSeq = 0;
                            IntPtr destPointer = new System.IntPtr(pAttr);

                            // The 84-byte header is mapped from the slot at nArrIndex, so every
                            // later offset is nArrIndex plus a record-relative value.
                            Marshal.Copy(byteArray, nArrIndex, destPointer, 84);
                            objMFTFRSlocal = (NTFS_MFT_FILE)Marshal.PtrToStructure(destPointer, objMFTFRSlocal.GetType());


                            // validate the data here
                            bool recordInUse = Convert.ToBoolean(objMFTFRSlocal.wFlags & 0x01);


                            // minimal validation check
                            if (recordInUse == true || p_objParam.objPdata.showDeletedItems)
                            {
                                ATTR_FILENAME objAttrName = new ATTR_FILENAME();
                                // get offset of the first attribute from base record header 
                                UInt32 dwAttrOffset = 0;
                                int attoutbreak = 0;
                                dwAttrOffset = objMFTFRSlocal.wAttribOffset;

                                // because file names may be missing, keep track of file name record		     
                                curForData = null;
                                parentflag = false;
                                // Walks at most 15 attributes of one record, and stops earlier
                                // when Stop is called.
                                do
                                {
                                    f_updatedFileEntry = false;
                                    // initial validation check, abondon this sector if false
                                    NTFS_ATTRIBUTE objAttrData = new NTFS_ATTRIBUTE();
                                    // This check uses the thread data's flag, which comes from the
                                    // constructor's p_isDeletedItems, while the test above uses
                                    // the partition data's flag.
                                    if (!recordInUse && !p_objParam.ShowDeletedItems)
                                        break;
                                    // copy the data from the record to structure, make sure does not exceed the offset
                                    try
                                    {
                                        // An offset that runs past the 1 MB buffer makes the copy
                                        // throw, which ends this record's attribute walk.
                                        Marshal.Copy(byteArray, nArrIndex + Convert.ToInt16(dwAttrOffset), destPointer, 64);
                                    }
                                    catch (Exception) { break; }
                                    // pick the ATTRIBUTE details from the structure
                                    objAttrData = (NTFS_ATTRIBUTE)Marshal.PtrToStructure(destPointer, objAttrData.GetType());

                                    // process the ATTRIBUTE found

                                    // $Attribute_List
                                    if (objAttrData.dwType == 0x10)
                                    {
                                        // The +8 is taken back by the shared "- 8" step, so the
                                        // walk moves past this attribute by its full length.
                                        dwAttrOffset = dwAttrOffset + 8;
                                    }
                                    // $Standard_Information 
                                    else if (objAttrData.dwType == 0x20)
                                    {
                                        dwAttrOffset += 8;
                                    }
                                    // $File_Name        
                                    else if (objAttrData.dwType == 0x30)
                                    {
                                        // Remembers where this file-name attribute starts, both to
                                        // reparse it and to find the next attribute from it.
                                        uint dwNameAttrOffset = 0, dwNextAttrOffset = 0;
                                        dwNameAttrOffset = dwNextAttrOffset = dwAttrOffset;
                                        dwAttrOffset = dwAttrOffset + 24;

                                        objAttrName = new ATTR_FILENAME();


                                        // get the name length
                                        byte byNameLen = byteArray[nArrIndex + dwAttrOffset + 64];
                                        // copy again since we know the size                                
                                        Marshal.Copy(byteArray, nArrIndex + Convert.ToInt16(dwAttrOffset), destPointer, 66 + (byNameLen * 2));
                                        // one part of file name (DOS encoded) may not be present, care taken here
                                        dwAttrOffset = dwAttrOffset - 16;
                                        objAttrName = (ATTR_FILENAME)Marshal.PtrToStructure(destPointer, objAttrName.GetType());
                                        // copy the filename UNICODE to ASCII
                                        if (objAttrName.chFileNameType != Convert.ToByte(0x02))
                                            tempFileName = unicode2ascii(objAttrName.wFilename, objAttrName.chFileNameLength * 2);

                                        int nLastIndex = tempFileName.LastIndexOf('.');

                                        string fileextension = "";

                                        //---------------- build the RowObject array and push it to the queue-----------
                                        string seqno = objMFTFRSlocal.dwMFTRecNumber.ToString();
                                        // A nonzero result of dwFlags & GENERIC_ALL sends the
                                        // record down the folder path, which builds a tree node; a
                                        // zero result treats it as a file and builds a RowObject.
                                        if (Convert.ToBoolean(objAttrName.dwFlags & GENERIC_ALL) != false)
                                        {
                                            m_objLogFile.Info("Name: " + tempFileName + "Seq No: " + objMFTFRSlocal.dwMFTRecNumber + "Parent Seq No: " + objAttrName.dwMftParentDir);
                                            // parentflag makes a record create at most one folder
                                            // node: the first file-name attribute looks ahead and
                                            // sets the flag, and a second file-name attribute only
                                            // clears it.
                                            if (parentflag)
                                            {
                                                parentflag = false;
                                            }
                                            else if (parentflag == false)
                                            {
                                                // Start plus full length is where the next attribute
                                                // begins.
                                                dwNextAttrOffset += objAttrData.dwFullLength;

                                                try
                                                {
                                                    Marshal.Copy(byteArray, nArrIndex + Convert.ToInt16(dwNextAttrOffset), destPointer, 64);
                                                }
                                                catch (Exception)
                                                {
                                                    break;
                                                }

                                                NTFS_ATTRIBUTE nextAttrData = new NTFS_ATTRIBUTE();
                                                nextAttrData = (NTFS_ATTRIBUTE)Marshal.PtrToStructure(destPointer, nextAttrData.GetType());
                                                // When the next attribute is also a file name, that
                                                // name and its parent are used; otherwise the first
                                                // name is parsed again.
                                                if (nextAttrData.dwType == 0x30)
                                                {
                                                    dwAttrOffset = dwNextAttrOffset;
                                                    dwAttrOffset = dwAttrOffset + 24;

                                                    // get the name length
                                                    byNameLen = byteArray[nArrIndex + dwAttrOffset + 64];
                                                    // copy again since we know the size                                
                                                    Marshal.Copy(byteArray, nArrIndex + Convert.ToInt16(dwAttrOffset), destPointer, 66 + (byNameLen * 2));
                                                    // one part of file name (DOS encoded) may not be present, care taken here
                                                    dwAttrOffset = dwAttrOffset - 16;
                                                    objAttrName = (ATTR_FILENAME)Marshal.PtrToStructure(destPointer, objAttrName.GetType());
                                                    // copy the filename UNICODE to ASCII
                                                    if (objAttrName.chFileNameType != Convert.ToByte(0x02))
                                                        tempFileName = unicode2ascii(objAttrName.wFilename, objAttrName.chFileNameLength * 2);
                                                    nLastIndex = tempFileName.LastIndexOf('.');

                                                    fileextension = "";


                                                    //---------------- build the RowObject array and push it to the queue-----------

                                                    seqno = objAttrName.dwMftParentDir.ToString();
                                                }
                                                else
                                                {
                                                    dwAttrOffset = dwNameAttrOffset;
                                                    dwAttrOffset = dwAttrOffset + 24;

                                                    // get the name length
                                                    byNameLen = byteArray[nArrIndex + dwAttrOffset + 64];
                                                    // copy again since we know the size                                
                                                    Marshal.Copy(byteArray, nArrIndex + Convert.ToInt16(dwAttrOffset), destPointer, 66 + (byNameLen * 2));
                                                    // one part of file name (DOS encoded) may not be present, care taken here
                                                    dwAttrOffset = dwAttrOffset - 16;
                                                    objAttrName = (ATTR_FILENAME)Marshal.PtrToStructure(destPointer, objAttrName.GetType());
                                                    // copy the filename UNICODE to ASCII
                                                    if (objAttrName.chFileNameType != Convert.ToByte(0x02))
                                                        tempFileName = unicode2ascii(objAttrName.wFilename, objAttrName.chFileNameLength * 2);
                                                    nLastIndex = tempFileName.LastIndexOf('.');

                                                    fileextension = "";


                                                    //---------------- build the RowObject array and push it to the queue-----------

                                                    seqno = objAttrName.dwMftParentDir.ToString();
                                                }
                                                // Marks the folder as ready to build; dwParentDir is
                                                // then equal to the parent number just read, so the
                                                // check below passes.
                                                parentflag = true;
                                                dwParentDir = objAttrName.dwMftParentDir;
                                            }
                                            if (dwParentDir == objAttrName.dwMftParentDir)
                                            {
                                                if (parentflag)
                                                {
                                                    if (tempFileName.Equals(string.Empty) || tempFileName == null)
                                                        tempFileName = unicode2ascii(objAttrName.wFilename, objAttrName.chFileNameLength * 2);

                                                    // removeInvalidChar turns every '~' into '_', so a
                                                    // name passed through it always passes the next
                                                    // test.
                                                    if (tempFileName.Contains("~"))
                                                        tempFileName = removeInvalidChar(tempFileName);
                                                    if (!tempFileName.Contains("~"))
                                                    {
                                                        TreeNode nFileNode;
                                                        // The record named "." gets the partition name as
                                                        // its text; with deleted items shown it uses image
                                                        // 1, while other live folders use images 2 and 3.
                                                        if (tempFileName.Equals("."))
                                                        {
                                                            nFileNode = new TreeNode(m_partitionName);
                                                        }
                                                        else
                                                        {
                                                            nFileNode = new TreeNode(tempFileName);
                                                        }
                                                        //If ShowDeleted field is checked
                                                        if (p_objParam.objPdata.showDeletedItems)
                                                        {
                                                            //if the record is in use
                                                            if (recordInUse)
                                                            {
                                                                //if the file is root set the icons to root and other respective folder.
                                                                if (tempFileName.Equals("."))
                                                                {
                                                                    nFileNode.ImageIndex = 1;
                                                                    nFileNode.SelectedImageIndex = 1;
                                                                }
                                                                else
                                                                {
                                                                    nFileNode.ImageIndex = 2;
                                                                    nFileNode.SelectedImageIndex = 3;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                Font fnt = new System.Drawing.Font("Verdana", 8.25F, FontStyle.Strikeout);
                                                                nFileNode.NodeFont = fnt;
                                                                nFileNode.ForeColor = Color.Red;
                                                                nFileNode.ImageIndex = 7;
                                                                nFileNode.SelectedImageIndex = 7;
                                                            }
                                                        }
                                                        //if deleted flag is false and ShowDeleted field if False.
                                                        if (recordInUse && !p_objParam.objPdata.showDeletedItems)
                                                        {
                                                            if (tempFileName.Equals("."))
                                                            {
                                                                nFileNode.ImageIndex = 1;
                                                                nFileNode.SelectedImageIndex = 1;
                                                            }
                                                            else
                                                            {
                                                                nFileNode.ImageIndex = 2;
                                                                nFileNode.SelectedImageIndex = 3;
                                                            }
                                                        }
                                                        // The tag holds the folder's own record number,
                                                        // which is the key used when it is registered in
                                                        // MapSeqToPath.
                                                        ndatatree = new NodeData();
                                                        ndatatree.setNodeData(objMFTFRSlocal.dwMFTRecNumber.ToString(), FileListTable.TableName, true);
                                                        nFileNode.Tag = ndatatree;
                                                        curTreeObj = new TreeObject(objAttrName.dwMftParentDir.ToString(), nFileNode);
                                                        // With the parent not yet mapped, the folder is
                                                        // queued for the drain; otherwise it is attached now
                                                        // and announced through fldFound.
                                                        if (!MapSeqToPath.Contains(objAttrName.dwMftParentDir.ToString()))
                                                        {

                                                            BufferedFileFld.Enqueue(curTreeObj);
                                                        }
                                                        else
                                                        {
                                                            TreeNode curNode = ((TreeNode)MapSeqToPath[objAttrName.dwMftParentDir.ToString()]);
                                                            m_objMdter.SetTreeView(nFileNode, curNode, p_objParam.objPdata);
                                                            m_objMdter.filefldname = tempFileName;
                                                            m_objMdter.fileorfld = false;
                                                            if (recordInUse)
                                                            {
                                                                m_objMdter.deletedchk = !recordInUse;
                                                            }
                                                            else
                                                            {
                                                                m_objMdter.deletedchk = !recordInUse;
                                                            }
                                                            if (fldFound != null)
                                                                fldFound();

                                                            //Added for verification of unique sequence number
                                                            if (!MapSeqToPath.Contains(objMFTFRSlocal.dwMFTRecNumber.ToString()))
                                                                MapSeqToPath.Add(objMFTFRSlocal.dwMFTRecNumber.ToString(), nFileNode);
                                                            else
                                                                if (objMFTFRSlocal.dwMFTRecNumber.ToString() == "5")
                                                                    MapSeqToPath[objMFTFRSlocal.dwMFTRecNumber.ToString()] = nFileNode;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // File path: fills in the name from the attribute when
                                            // it is still empty, then builds a RowObject for this
                                            // record.
                                            if (tempFileName.Equals(string.Empty) || tempFileName == null)
                                                tempFileName = unicode2ascii(objAttrName.wFilename, objAttrName.chFileNameLength * 2);

                                            try
                                            {
                                                if (tempFileName.Contains("~"))
                                                    tempFileName = removeInvalidChar(tempFileName);
                                                if (!tempFileName.Contains("~"))
                                                {
                                                    m_objMdter.fileorfld = true;

                                                    m_objMdter.filefldname = tempFileName;

                                                    // Names beginning with '$' get the type "System
                                                    // File"; otherwise the text after the last dot is
                                                    // used, so "report.final.pdf" with the dot at 12
                                                    // gives 16 - 12 - 1 = 3 characters, "pdf". A
                                                    // Substring failure is logged and leaves the type
                                                    // empty.
                                                    if (tempFileName.StartsWith("$"))
                                                        fileextension = "System File";
                                                    else if (nLastIndex != -1)
                                                    {
                                                        try
                                                        {
                                                            int extlen = tempFileName.Length - nLastIndex - 1;
                                                            fileextension = tempFileName.Substring(nLastIndex + 1, extlen);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            m_objLogFile.Error(tempFileName + ex.Message);
                                                        }
                                                    }


                                                    // DateTime.FromFileTime converts the 100-nanosecond
                                                    // file times to local time.
                                                    DateTime createddate = System.DateTime.FromFileTime(objAttrName.n64Create);
                                                    DateTime modifieddate = System.DateTime.FromFileTime(objAttrName.n64Modify);
                                                    // objAttrData is still the file-name attribute here:
                                                    // a resident attribute supplies its dwLength as the
                                                    // size, and a non-resident one supplies n64RealSize.
                                                    if (objAttrData.uchNonResFlag == 0x00)
                                                    {

                                                        // Reaching $MFT sets the progress page count to its
                                                        // size divided by 1024, so 262,144 bytes gives 256.
                                                        // It also maps $MFT's parent number to the root
                                                        // node, so top-level entries attach under the root.
                                                        if (tempFileName == "$MFT" && mftread == false)
                                                        {
                                                            mftreadcnt++;
                                                            if (mftreadcnt < 4)
                                                            {
                                                                n64AttrFRFileLen = System.Convert.ToUInt64(objAttrData.attr.resident.dwLength);
                                                                m_objMdter.pgcount = n64AttrFRFileLen / 1024;
                                                                m_objMdter.objcurrPData = p_objParam.objPdata;

                                                                // Hashtable.Add throws if the key already exists;
                                                                // the catch below then logs the file name and drops
                                                                // this record's row.
                                                                MapSeqToPath.Add(objAttrName.dwMftParentDir.ToString(), p_rootNode);
                                                            }
                                                        }
                                                        if (System.Convert.ToUInt64(objAttrData.attr.resident.dwLength) > 53687091200)
                                                            n64AttrFRFileLen = Convert.ToUInt64(objAttrData.attr.resident.dwLength);
                                                        if (p_objParam.objPdata.showDeletedItems)
                                                        {
                                                            // fileindex is the byte position of this record:
                                                            // n64NewOff 3,221,225,472 plus bytesreadtill 10,240
                                                            // points at the eleventh slot of the stretch.
                                                            curForData = new RowObject(null, tempFileName, System.Convert.ToUInt64(objAttrData.attr.resident.dwLength), fileextension, createddate, objAttrName.dwMftParentDir.ToString(), modifieddate, n64NewOff + bytesreadtill, seqno, !recordInUse, p_objParam.ofset, p_objParam.drive1, true);
                                                        }
                                                        if (!p_objParam.objPdata.showDeletedItems)
                                                        {
                                                            curForData = new RowObject(null, tempFileName, System.Convert.ToUInt64(objAttrData.attr.resident.dwLength), fileextension, createddate, objAttrName.dwMftParentDir.ToString(), modifieddate, n64NewOff + bytesreadtill, seqno, !recordInUse, p_objParam.ofset, p_objParam.drive1, true);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (System.Convert.ToUInt64(objAttrData.attr.non_resident.n64AllocSize) > 53687091200)
                                                            n64AttrFRFileLen = Convert.ToUInt64(objAttrData.attr.non_resident.n64AllocSize);
                                                        if (p_objParam.objPdata.showDeletedItems)
                                                        {
                                                            curForData = new RowObject(null, tempFileName, System.Convert.ToUInt64(objAttrData.attr.non_resident.n64RealSize), fileextension, createddate, objAttrName.dwMftParentDir.ToString(), modifieddate, n64NewOff + bytesreadtill, seqno, !recordInUse, p_objParam.ofset, p_objParam.drive1, true);
                                                        }
                                                        if (!p_objParam.objPdata.showDeletedItems)
                                                        {
                                                            curForData = new RowObject(null, tempFileName, System.Convert.ToUInt64(objAttrData.attr.non_resident.n64RealSize), fileextension, createddate, objAttrName.dwMftParentDir.ToString(), modifieddate, n64NewOff + bytesreadtill, seqno, !recordInUse, p_objParam.ofset, p_objParam.drive1, true);
                                                        }
                                                        // The counter advances for every non-resident name
                                                        // attribute while mftread is false, so $MFT updates
                                                        // the page count only if it is met within the first
                                                        // three.
                                                        if (mftread == false)
                                                        {
                                                            mftreadcnt++;
                                                            if (mftreadcnt < 4)
                                                            {
                                                                if (tempFileName == "$MFT")
                                                                {
                                                                    n64AttrFRFileLen = System.Convert.ToUInt64(objAttrData.attr.non_resident.n64AllocSize);
                                                                    m_objMdter.pgcount = n64AttrFRFileLen / 1024;
                                                                    m_objMdter.objcurrPData = p_objParam.objPdata;

                                                                    MapSeqToPath.Add(objAttrName.dwMftParentDir.ToString(), p_rootNode);
                                                                }
                                                            }
                                                        }

                                                    }
                                                    // Marks that a row is ready; after the attribute
                                                    // loop it is added or queued.
                                                    f_updatedFileEntry = true;
                                                    f_updateFolderEntry = false;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                m_objLogFile.Error("Error Adding file " + tempFileName + " -> " + ex.Message);
                                            }
                                        }
                                    }
                                    // $Object_ID
                                    else if (objAttrData.dwType == 0x40)
                                    {
                                        dwAttrOffset = dwAttrOffset + 8;
                                    }
                                    // $Security_Descriptor   
                                    else if (objAttrData.dwType == 0x50)
                                    {
                                        dwAttrOffset = dwAttrOffset + 8;
                                    }
                                    // $Volume_Name    
                                    else if (objAttrData.dwType == 0x60)
                                    {
                                        dwAttrOffset = dwAttrOffset + 8;
                                    }
                                    // $Volume_Information   
                                    else if (objAttrData.dwType == 0x70)
                                    {
                                        dwAttrOffset = dwAttrOffset + 8;
                                    }
                                    // $Data
                                    else if (objAttrData.dwType == 0x80)
                                    {
                                        try
                                        {
                                            if (curForData != null)
                                            {
                                                tempFileName = curForData.file;
                                            }
                                            int Lastindex = tempFileName.LastIndexOf('.');
                                            string filextension = "";

                                            string seqno1 = objAttrName.dwMftParentDir.ToString();
                                            m_objMdter.fileorfld = true;
                                            m_objMdter.filefldname = tempFileName;
                                            if (tempFileName.StartsWith("$"))
                                                filextension = "System File";
                                            else if (Lastindex != -1)
                                            {
                                                int extlen = tempFileName.Length - Lastindex - 1;
                                                filextension = tempFileName.Substring(Lastindex + 1, extlen);
                                            }

                                            DateTime createddate1 = System.DateTime.FromFileTime(objAttrName.n64Create);
                                            DateTime modifieddate1 = System.DateTime.FromFileTime(objAttrName.n64Modify);

                                            //get name if it is empty
                                            if (tempFileName.Equals(string.Empty) || tempFileName == null)
                                                tempFileName = unicode2ascii(objAttrName.wFilename, objAttrName.chFileNameLength * 2);
                                            if (objAttrData.uchNonResFlag == 0x00)
                                            {
                                                if (tempFileName == "$MFT" && mftread == false)
                                                {
                                                    mftreadcnt++;
                                                    if (mftreadcnt < 4)
                                                    {
                                                        n64AttrFRFileLen = System.Convert.ToUInt64(objAttrData.attr.resident.dwLength);
                                                        m_objMdter.pgcount = n64AttrFRFileLen / 1024;
                                                        m_objMdter.objcurrPData = p_objParam.objPdata;
                                                    }
                                                }
                                                if (p_objParam.objPdata.showDeletedItems)
                                                {
                                                    if (recordInUse)
                                                    {
                                                        curForData = new RowObject(null, tempFileName, System.Convert.ToUInt64(objAttrData.attr.resident.dwLength), filextension, createddate1, objAttrName.dwMftParentDir.ToString(), modifieddate1, n64NewOff + bytesreadtill, seqno1, !recordInUse, p_objParam.ofset, p_objParam.drive1, true);
                                                    }
                                                    else
                                                    {
                                                        curForData = new RowObject(null, tempFileName, System.Convert.ToUInt64(objAttrData.attr.resident.dwLength), filextension, createddate1, objAttrName.dwMftParentDir.ToString(), modifieddate1, n64NewOff + bytesreadtill, seqno1, !recordInUse, p_objParam.ofset, p_objParam.drive1, true);
                                                    }
                                                }
                                                if (!p_objParam.objPdata.showDeletedItems)
                                                {
                                                    if (recordInUse)
                                                    {
                                                        curForData = new RowObject(null, tempFileName, System.Convert.ToUInt64(objAttrData.attr.resident.dwLength), filextension, createddate1, objAttrName.dwMftParentDir.ToString(), modifieddate1, n64NewOff + bytesreadtill, seqno1, !recordInUse, p_objParam.ofset, p_objParam.drive1, true);
                                                    }
                                                    else
                                                    {
                                                        curForData = new RowObject(null, tempFileName, System.Convert.ToUInt64(objAttrData.attr.resident.dwLength), filextension, createddate1, objAttrName.dwMftParentDir.ToString(), modifieddate1, n64NewOff + bytesreadtill, seqno1, !recordInUse, p_objParam.ofset, p_objParam.drive1, true);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (p_objParam.objPdata.showDeletedItems)
                                                {
                                                    if (recordInUse)
                                                        curForData = new RowObject(null, tempFileName, System.Convert.ToUInt64(objAttrData.attr.non_resident.n64RealSize), filextension, createddate1, objAttrName.dwMftParentDir.ToString(), modifieddate1, n64NewOff + bytesreadtill, seqno1, !recordInUse, p_objParam.ofset, p_objParam.drive1, true);
                                                    else
                                                        curForData = new RowObject(null, tempFileName, System.Convert.ToUInt64(objAttrData.attr.non_resident.n64RealSize), filextension, createddate1, objAttrName.dwMftParentDir.ToString(), modifieddate1, n64NewOff + bytesreadtill, seqno1, !recordInUse, p_objParam.ofset, p_objParam.drive1, true);
                                                }
                                                if (!p_objParam.objPdata.showDeletedItems)
                                                {
                                                    if (recordInUse)
                                                        curForData = new RowObject(null, tempFileName, System.Convert.ToUInt64(objAttrData.attr.non_resident.n64RealSize), filextension, createddate1, objAttrName.dwMftParentDir.ToString(), modifieddate1, n64NewOff + bytesreadtill, seqno1, !recordInUse, p_objParam.ofset, p_objParam.drive1, true);
                                                    else
                                                        curForData = new RowObject(null, tempFileName, System.Convert.ToUInt64(objAttrData.attr.non_resident.n64RealSize), filextension, createddate1, objAttrName.dwMftParentDir.ToString(), modifieddate1, n64NewOff + bytesreadtill, seqno1, !recordInUse, p_objParam.ofset, p_objParam.drive1, true);
                                                }
                                                if (tempFileName == "$MFT" && mftread == false)
                                                {
                                                    mftreadcnt++;
                                                    if (mftreadcnt < 4)
                                                    {
                                                        n64AttrFRFileLen = System.Convert.ToUInt64(objAttrData.attr.non_resident.n64AllocSize);


                                                        m_objMdter.pgcount = n64AttrFRFileLen / 1024;
                                                        m_objMdter.objcurrPData = p_objParam.objPdata;
                                                    }
                                                }
                                            }
                                            // The first data attribute ends the record's walk, so
                                            // later streams of the same record are not examined.
                                            f_updatedFileEntry = true;
                                            break;
                                        }
                                        catch (Exception ex)
                                        {
                                            // Logs the stack trace and lets the walk continue with
                                            // the next attribute.
                                            m_objLogFile.Error("NFTSFileManager -> readMFT()1 -> " + ex.StackTrace);
                                        }

                                    }

                                    try
                                    {
                                        Application.DoEvents();
                                    }
                                    catch (Exception ex)
                                    {
                                        m_objLogFile.Error("Application.DoEvent() -> " + ex.Message);
                                    }

                                    // point to next attribute in the list 
                                    dwAttrOffset = dwAttrOffset + objAttrData.dwFullLength - 8;
                                    if (objAttrData.dwType > 1024 || dwAttrOffset > 900)
                                    {
                                        break;
                                    }
                                    attoutbreak++;
                                }
                                while (attoutbreak < 15 && threadFlag == false);


                                //---------------- build the RowObject array and push it to the queue-----------

                                if (f_updatedFileEntry == true)
                                {
                                    if (MapSeqToPath[curForData.Parentseqno] != null)
                                    {
                                        try
                                        {
                                            FileListTable.Rows.Add(null, curForData.file, curForData.size, curForData.type, curForData.cdate, curForData.Parentseqno, curForData.mdate, curForData.fileindex, ((TreeNode)MapSeqToPath[curForData.seq]).FullPath, curForData.deleted, curForData.offset, curForData.drive1, curForData.ntfsfat);
                                            m_objMdter.fileorfld = true;
                                            m_objMdter.filefldname = curForData.file;
                                            m_objMdter.deletedchk = curForData.deleted;
                                            if (fileFound != null)
                                                fileFound();
                                        }
                                        catch (Exception)
                                        {
                                            BufferedFileFld.Enqueue(curForData);
                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            BufferedFileFld.Enqueue(curForData);
                                        }
                                        catch (Exception ex)
                                        {
                                            m_objLogFile.Error("ntfsfilemanager -> readmft() -> " + ex.Message);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Counts slots without the record signature.
                            mftbreak++;
                        }

                        filefldidx++;

                        try
                        {
                            Application.DoEvents();
                        }
                        catch (Exception ex)
                        {
                            m_objLogFile.Error("Application.DoEvent() -> " + ex.Message);
                        }
                        //set the file buffer to next file offset 
                        nArrIndex = nArrIndex + 1024;
                        bytesreadtill = bytesreadtill + System.Convert.ToUInt64(1024);
                    }
                    while (threadFlag == false);
                }

                try
                {
                    Application.DoEvents();

                }
                catch (Exception ex)
                {
                    m_objLogFile.Error("Application.DoEvent() -> " + ex.Message);
                }
                // Reached only when threadFlag ends the loop; the value is the cumulative count
                // that includes p_totRead.
                return n64TotalBytesRead;
            }

            catch (Exception ex)
            {
                m_objLogFile.Error("NTFSFileManager -> readMFT() : " + ex.Source + "\n" + ex.StackTrace);
            }
            finally
            {
                // Runs on every exit path, including the early returns on the length limit.
                CloseHandle(Drive);
            }
            return n64TotalBytesRead;
        }
        #endregion
        #region----------method:removeInvalidChar(file name to be modified)-----------
        /// <summary>
        ///Function Name  :removeInvalidChar()
        ///Description    :function for use to remove any invalid characters
        ///                :from the filename the backaground process reads so
        ///                :that we can create directory structure
        ///Input          :FileName
        ///Output         :modified filename
        /// </summary>
        /// <param name="p_FileName">file name</param>
        /// <returns>modified filename</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        string removeInvalidChar(string p_FileName)
        {
            // Used on names that contain '~'. The first pass of the loop also replaces '?' with
            // '_'. Spaces are then removed, and every '$' and '~' becomes '_', so "$Recycle Bin"
            // becomes "_RecycleBin" and "PROGRA~1" becomes "PROGRA_1".
            bool questionMarkPending = true;
            //Get all the invalid path characters
            char[] invalidchars = Path.InvalidPathChars;
            char questionMark = '?';

            //Replace all invalid path character with '_'
            foreach (char c in invalidchars)
            {
                p_FileName = p_FileName.Replace(c, '_');
                if (questionMarkPending)
                {
                    questionMarkPending = false;
                    p_FileName = p_FileName.Replace(questionMark, '_');
                }
            }
            p_FileName = p_FileName.Replace(" ", string.Empty);
            p_FileName = p_FileName.Replace('$', '_');
            p_FileName = p_FileName.Replace('~', '_');

            //Return the result
            return p_FileName;
        }
        #endregion
        #region---------method:readCheck(offset, data run offset, drive)-----------
        /// <summary>
        /// function name : readCheck
        /// description   : data run valid check
        /// input         : drive offset 
        ///               : data run offset
        ///               : drive
        /// output        : validation status
        /// </summary>

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private unsafe bool readCheck(ulong p_Driveoffset, ulong p_n64Offset, string p_drive1)
        {
            // Opens its own handle and probes the target of one data run. It moves to the drive
            // offset, adding 512 when that offset is nonzero, then moves further by the run offset
            // in clusters. It reads 1024 bytes and reports whether they start with the record
            // signature. For 1,048,576 and 786,432 clusters with 8 sectors per cluster, it reads
            // at 1,049,088 plus 3,221,225,472.
            IntPtr Drive = new IntPtr(-1);
            try
            {
                Drive = CreateFile(p_drive1, GENERIC_READ, FILE_SHARE_READ, System.IntPtr.Zero, OPEN_EXISTING, 0x20000000, System.IntPtr.Zero);
                if (p_Driveoffset != 0)
                    p_Driveoffset += 512;
                moveptrfrombegin(Drive, p_Driveoffset);
                moveptr(Drive, p_n64Offset * clustersize * 512);
                byte[] byteArray = new byte[1024];
                int n32BytesRead = 0;
                fixed (byte* pByte = byteArray)
                {
                    ReadFile(Drive, pByte, 1024, &n32BytesRead, 0);

                    if (byteArray[0] == 0x46 && byteArray[1] == 0x49 && byteArray[2] == 0x4C && byteArray[3] == 0x45)
                        return true;
                }
            }
            catch (Exception) { }
            finally
            {
                CloseHandle(Drive);
            }

            return false;
        }
        #endregion
        #region---------method:checkforFile(filename,sequence number)-----------
        /// <summary>
        /// function name : checkforFile
        /// description   : check for file existance
        /// input         : file name
        ///               : sequence no
        /// output        : status
        /// </summary>

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private bool checkforFile(string p_file, string p_seqno)
        {
            // Single quotes in either value are doubled for DataTable.Select, so "O'Neil" is
            // filtered as 'O''Neil'; a null value is treated as the empty string. The result is
            // true when a row matches both the name and FileSeq.
            DataRow[] matchingRows = FileListTable.Select("[File Name]='" + (p_file ?? string.Empty).Replace("'", "''") + "'and  FileSeq='" + (p_seqno ?? string.Empty).Replace("'", "''") + "'");
            if (matchingRows.Length > 0)
                return true;
            return false;

        }
        #endregion

        #region--------method for progress dialog box---------
        /// <summary>
        /// Function Name  : WorkerThreadHandler()
        /// Description    : handles exceptions in background thread
        /// Input          : object, UnhandeledExceptionEventArgs
        /// Output         : void
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static void WorkerThreadHandler(object sender, UnhandledExceptionEventArgs args)
        {
            // ThreadAbortException is not logged; any other unhandled exception in the process
            // logs its message, and the runtime then goes on with its normal unhandled-exception
            // handling.
            if (!(args.ExceptionObject is System.Threading.ThreadAbortException))
            {
                Exception e = args.ExceptionObject as Exception;
                m_objLogFile.Error("Default Crash " + e.Message);
            }
        }
        #endregion

        #region-------callings for delegates---------
        /// <summary>
        /// Function Name  : StartProgressBar()
        /// Description    : start progress bar
        /// Input          : void
        /// Output         : void
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void StartProgressBar()
        {
            // Starts the bar with pgcount, which is only set after readmft has met the $MFT
            // record.
            m_objMdter.objcurrPData.StartPgBar(m_objMdter.pgcount);
        }
        /// <summary>
        /// Function Name  : StopProgressBar()
        /// Description    : stop or close the progress bar
        /// Input          : void
        /// Output         : void
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void StopProgressBar()
        {
            // When closing the progress form fails for any reason, the partition data's dialog is
            // enabled instead.
            try
            {
                m_objMdter.objcurrPData.pgCtrl.closefrm(m_objMdter.objcurrPData);
            }
            catch (Exception)
            {
                m_objMdter.objcurrPData.enabledlg();
            }
        }
        /// <summary>
        /// function name : updateDataTable()
        /// description   : updating the tree view and the progress dialog
        /// input         : void
        /// output        : void
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void updateDataTable()
        {

            // Handler for fldFound. It refreshes the tree from the mediator's root and current
            // node, then runs updatePgBar on the progress form's thread through a blocking Invoke,
            // passing the mediator fields set just before the event was raised.
            m_objMdter.objcurrPData.updateTreeView(m_objMdter.rootNode, m_objMdter.currentNode);

            m_objMdter.objcurrPData.pgCtrl.objNTFS = this;
            Progress frm = m_objMdter.objcurrPData.pgCtrl;
            Progress.UpdatePgBar obj = new Progress.UpdatePgBar(m_objMdter.objcurrPData.pgCtrl.updatePgBar);
            frm.Invoke(obj, new object[] { m_objMdter.fileorfld, m_objMdter.filefldname, m_objMdter.deletedchk, ShowDeletedItems });


        }
        /// <summary>
        /// Handler for fileFound: same Invoke as updateDataTable without the tree update, with any
        /// failure only logged, so a bad update does not stop the scan.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void updateCount()
        {
            try
            {

                m_objMdter.objcurrPData.pgCtrl.objNTFS = this;
                Progress frm = m_objMdter.objcurrPData.pgCtrl;
                Progress.UpdatePgBar obj = new Progress.UpdatePgBar(m_objMdter.objcurrPData.pgCtrl.updatePgBar);
                frm.Invoke(obj, new object[] { m_objMdter.fileorfld, m_objMdter.filefldname, m_objMdter.deletedchk, ShowDeletedItems });

            }
            catch (Exception ex) { m_objLogFile.Error("NTFSFileManager -> updateCount() -> 2 " + ex.Message); }
        }


        /// <summary>
        /// function name : updateFileCount() 
        /// input         : ulong
        /// output        : void
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void updateFileCount(ulong filecount)
        {
        }

        /// <summary>
        /// function name : updateFldCount() 
        /// input         : ulong
        /// output        : void
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void updateFldCount(ulong fldcount)
        {
        }

        /// <summary>
        /// function name : AddNode()
        /// description   : add nodes in the treeview in the frmDrive i.e.
        ///               : the TreeNode Control
        /// input         : TreeNode,TreeNode
        /// output        : void
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void AddNode(TreeNode cur, TreeNode rootNode)
        {
            // Appends cur to rootNode's children directly, with no Invoke, so it must be called on
            // the thread that owns a displayed tree.
            rootNode.Nodes.Add(cur);
        }
        /// <summary>
        /// function name : AddRow()
        /// description   : clears the rows of the file list grid
        /// input         : DataTable
        /// output        : void
        /// </summary>

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void AddRow(DataTable FileListTable)
        {
            // Clears the grid's rows only when the grid has rows and the given table belongs to a
            // DataSet; the table itself is not changed.
            if (m_objPartData.m_filelistGrid.DataGrid.Rows.Count > 0 && FileListTable.DataSet != null)
                m_objPartData.m_filelistGrid.DataGrid.Rows.Clear();
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void SortFileList()
        {
            // Sorts by the second column in ascending order and repaints the grid.
            m_objPartData.m_filelistGrid.DataGrid.Sort(m_objPartData.m_filelistGrid.DataGrid.Columns[1], System.ComponentModel.ListSortDirection.Ascending);
            m_objPartData.m_filelistGrid.DataGrid.Refresh();
        }
        #endregion

        #region------------- Method for stopping the background thread -----------

        /// <summary>
        /// Function Name  :Stop()
        /// Description    :Stopping the Background Thread.
        /// Input          : Bool
        /// Output         : Bool
        /// </summary>
        /// <returns>True/False</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public bool Stop(bool p_Flag)
        {
            // dialog box to confirm whether the scan is really to be stopped
            if (p_Flag)
            {
                // With a confirmation asked for, a Yes sets threadFlag, closes the progress form
                // and raises EnableCloseButton. The worker sees the flag at its next loop check,
                // which is at the latest the next record.
                if (Gadgets.Util.ShowAlert(DIALOGCAPTION, "Are you sure you want to stop the Recovery Process?", Gadgets.Choice.YESNO) == DialogResult.Yes)
                {
                    //--------Setting the thread flag to true for stopping the background thread-----------
                    threadFlag = p_Flag;

                    //For closing progress control dialog box
                    this.stopProgresBar();
                    //for closing cancel dialog box and enable close button
                    if (EnableCloseButton != null)
                        EnableCloseButton();
                    // true tells the caller that the scan is stopping.
                    return true;
                }
                else
                {
                    // The user declined; threadFlag is unchanged and the scan goes on.
                    return false;
                }
            }
            else
            {
                //--------Setting the thread flag to true for stopping the background thread-----------
                threadFlag = true;

                //For closing progress control dialog box
                this.stopProgresBar();
                // The unconfirmed path also sets the flag and closes the progress form, but does
                // not raise EnableCloseButton.
                return true;
            }
        }
        #endregion
    }
}
