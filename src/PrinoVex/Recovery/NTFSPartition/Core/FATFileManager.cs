/*
 * Scans a FAT32 partition on a raw drive and fills a tree of folders and a table of file rows for
 * recovery. ScanPartition reads the boot sector and starts a worker thread. In a normal scan,
 * ReadFATCompletely loads the FAT, follows cluster chains from the root directory and then lists
 * queued sub-directories breadth first. In a formatted scan, ReadFomattedFATCompletely ignores the
 * FAT and sweeps the partition sector by sector for directory clusters and FILE records, hanging
 * what it finds under orphan folders. Each find is recorded on a mediator object and announced
 * through events whose handlers update the progress form on its thread, while the boot sector, FAT
 * buffer, sub-directory queue and sequence counter are shared by all these methods and reset after
 * each scan.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using System.ComponentModel;
using Microsoft.Win32.SafeHandles;
using Microsoft.Win32;
using log4net;
using PrinoVex.Gadgets;


namespace PrinoVex.Recovery.NTFSPartition.Core
{
    /// <summary>
    /// Each read goes through ReadFileData, which opens its own handle on m_driveName, so the
    /// worker thread shares no file position with ScanPartition; ScanPartition closes its handle as
    /// soon as the thread is started. The scan methods run on that worker thread and reach the user
    /// interface only through the events below and the mediator fields they set just before raising
    /// them.
    /// </summary>
    public class FATFileManager : DllImportClass
    {
        #region DECLARATION SECTION

        //for showing deleted items
        bool ShowDeletedItems = false;
        //For thread to open fail gracefully
        private bool m_threadFlag;
        //varoable for sequence no to popluate in third column
        private ulong m_SequenceNo = 1;

        //private variable for storing drive name
        private string m_driveName;

        //floder found event
        public event FileorFolderFound folderFound;
        //file found event
        public event FileorFolderFound fileFound;
        /// <summary>
        /// stopProgresBar and startProgressBar are raised without a null check, so they rely on
        /// registerEvents having attached StopProgressBar and StartProgressBar to them, which the
        /// two-argument constructor does.
        /// </summary>
        public event FileorFolderFound stopProgresBar;
        public event FileorFolderFound startProgressBar;
        public event FileorFolderFound LastCount;

        /// <summary>
        /// Cluster number, as decimal text, read from the latest '.' entry found by the formatted
        /// sweep; OffsetForRootDirectory combines it with that entry's byte offset to get the base
        /// offset of cluster 2 for the directory tree being listed.
        /// </summary>
        private string m_DotEntryClusterNoInFormatedsScan = null;
        //delegate for for indicating folder found event
        public delegate void FileorFolderFound();
        //private data members     
        private string m_partitionName;
        private DataGridView FileGridView;
        private DataTable FileListTable;
        private System.Threading.Thread ReadThread;
        /// <summary>
        /// Maps an NTFS record number, held as a string, to the tree node made for it in
        /// readmftinFAT. A folder or file whose parent record number is a key here counts as
        /// placed; otherwise it is buffered in BufferedFileFld. A Hashtable indexer returns null
        /// for a missing key, and readmftinFAT relies on that.
        /// </summary>
        private Hashtable MapSeqToPath = new Hashtable();

        /// <summary>
        /// Holds entries from readmftinFAT whose parent folder was not known when they were read:
        /// TreeObject items for folders and RowObject items for files, so anything reading the
        /// queue has to check the type of each item.
        /// </summary>
        private Queue BufferedFileFld = new Queue();

        /// <summary>
        /// Counts how often a $MFT record has been met by readmftinFAT; only the first three
        /// meetings set the progress count and map the $MFT's parent record number to the orphan
        /// node.
        /// </summary>
        private int mftreadcnt = 0;

        //to traverse the sub directories
        private Queue m_objSubDirectories;
        //to store the file information
        private DataTable m_objdtFiles;
        //to store the partition data
        private PartitionData m_objPartitionData;
        //mediater class object
        private MediaterClass m_objMediater;

        //thread parameter
        private ThreadData m_objThreadParam;

        /// <summary>
        /// Byte offsets of directory clusters already listed by the formatted sweep.
        /// ReadFomattedFATCompletely creates the list, so getDirectoryEntries and traverse, which
        /// add to it, only work inside that sweep. The sweep checks the list before listing a '.'
        /// entry, so a directory already reached through its parent is not listed again as a new
        /// orphan.
        /// </summary>
        private ArrayList m_allDIRMarkers;
        public TreeNode f_machineNode; /*  Machine Node */
        private bool mftread;
        /// <summary>
        /// Boot sector shared by every offset calculation in this class. ScanPartition or
        /// ReadBootSectorAndFAT fills it, and the worker thread reads it, so it must be set before
        /// that thread starts.
        /// </summary>
        internal FATBootSector m_fat_boot_sector;

        private bool f_updateFolderEntry = false;
        /// <summary>
        /// Raw FAT bytes, four per cluster, which readFATTable indexes by cluster number.
        /// ReadFATCompletely and ReadBootSectorAndFAT fill it; the formatted sweep never reads it.
        /// </summary>
        public byte[] m_FATbuffer;
        /// <summary>
        /// Set to the byte size of each directory cluster as it is read, and to the block size when
        /// the formatted sweep starts. It is assigned, not summed. The directory loops stop once it
        /// exceeds the partition size, and the progress control is handed this manager after each
        /// read.
        /// </summary>
        public ulong m_TotalBytesRead;
        /// <summary>
        /// Second mediator object, which readmftinFAT uses to place the folders and files it finds
        /// in FILE records.
        /// </summary>
        public MediaterClass m_objMdter = new MediaterClass();

        /////logger code
        public static ILog m_objLogFile = LogManager.GetLogger("class");
        #endregion

        #region CONSTRUCTOR SECTION
        /// <summary>
        /// 
        /// </summary>
        public FATFileManager()
        {
            // The parameterless constructor wires no events and creates no sub-directory queue,
            // partition data or m_objMediater. Such an instance suits ReadBootSectorAndFAT and
            // ReadFileData, which need only m_driveName and the boot sector, but not a scan.
            m_SequenceNo = 1;//first record
            m_objMdter = new MediaterClass();
        }

        /// <summary>
        /// Constructor used to initialize the private date members
        /// </summary>
        /// <param name="p_dtfilelist">table to store file entries</param>
        /// <param name="p_objPartData">partition data</param>
        public FATFileManager(DataTable p_dtfilelist, PartitionData p_objPartData)
        {
            // Loads the log4net settings from the application configuration each time a manager is
            // built.
            log4net.Config.XmlConfigurator.Configure();
            // one handler for the process, however many managers are made
            AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(WorkerThreadHandler);
            // WorkerThreadHandler is static, so the delegate removed just before this line
            // compares equal to one added by an earlier manager; removing first keeps the process
            // at a single subscription.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(WorkerThreadHandler);
            // The mediator carries the folder or file that each event reports; the scan sets its
            // fields, then raises the event, and the handlers read them.
            m_objMediater = new MediaterClass();
            // Queue of DirectoryTable items still to be listed. The root scan and each traversal
            // call append child folders here, which makes the walk breadth first: all folders of
            // one level are listed before any of the next.
            m_objSubDirectories = new Queue();
            // The caller's table receives a row for every file found; the worker thread later
            // replaces this reference with the table carried in ThreadData.
            m_objdtFiles = p_dtfilelist;
            m_objPartitionData = p_objPartData;
            // m_SequenceNo is the next number to give a tree node. It grows by one for each
            // folder, volume or orphan node, is stored in the node's NodeData, and is written into
            // the rows of the files inside it so a row can be matched to its folder. Every scan
            // sets it back to 1 when it ends.
            m_SequenceNo = 1;//first record
            // m_threadFlag is the stop flag. Stop sets it, every scan loop tests it between
            // directory entries or sectors, and the folder events are not raised while it is set.
            // Only the constructor clears it, so a manager that has been stopped stays stopped.
            m_threadFlag = false;
            m_objMdter = new MediaterClass();
            // Attaches this manager's own handlers to its events. The worker thread raises the
            // events, and the handlers move each update onto the progress form's thread.
            registerEvents();
        }
        
        /// <summary>
        /// to register the events
        /// </summary>
        private void registerEvents()
        {
            // A folder refreshes the tree view as well through updateDataTable, while a file only
            // updates the progress form through updateCount; the progress handlers are attached to
            // the start and stop events.
            folderFound += new FileorFolderFound(updateDataTable);
            fileFound += new FileorFolderFound(updateCount);
            startProgressBar += new FileorFolderFound(StartProgressBar);
            stopProgresBar += new FileorFolderFound(StopProgressBar);
        } 
        #endregion

        #region METHOD SECTION
        /// <summary>
        /// method to remove invalid characters from file names
        /// </summary>
        /// <param name="p_FileName"></param>
        /// <returns></returns>
        private string removeInvalidChar(string p_FileName)
        {

            // Makes a name usable as a path part. Every character in Path.InvalidPathChars becomes
            // '_', '?' is replaced as well on the first pass, spaces are removed and '$' becomes
            // '_'. The result never contains a space.
            bool First = true;
            char[] arrInvalidChar = Path.InvalidPathChars;
            char WcInvalid = '?';

            foreach (char InvalChar in arrInvalidChar)
            {

                // Each pass of the loop replaces one invalid character throughout the name; the
                // order of passes does not matter because each maps to the same '_'.
                p_FileName = p_FileName.Replace(InvalChar, '_');

                if (First)
                {
                    First = false;
                    p_FileName = p_FileName.Replace(WcInvalid, '_');
                }

            }
            // Removing spaces strips the padding of 8.3 names, so "DATA    .BIN" becomes
            // "DATA.BIN" and a blank extension vanishes, but it also joins words in long names, so
            // "My File.txt" is listed as "MyFile.txt".
            p_FileName = p_FileName.Replace(" ", string.Empty);
            // '$' becomes '_', so a name such as "$RECYCLE" is listed as "_RECYCLE".
            p_FileName = p_FileName.Replace('$', '_');

            return p_FileName;//return the desired file name
        }

        /// <summary>
        /// to convert get date time in proper format
        /// </summary>
        /// <param name="p_Date"></param>
        /// <param name="p_Time"></param>
        /// <returns></returns>
        private DateTime GetDateTime(uint p_Date, uint p_Time)
        {
            // Decodes the packed FAT date and time words. The date holds the year minus 1980 in
            // bits 15-9, the month in bits 8-5 and the day in bits 4-0; the time holds the hour in
            // bits 15-11, the minute in bits 10-5 and the seconds divided by two in bits 4-0.
            ushort year = 0, month = 0, day = 0, hour = 0, min = 0, sec = 0;
            DateTime dt = new DateTime();
            try
            {
                year = (ushort)(p_Date >> 9);
                year += 1980;
                // Shifting left by 7 and casting to ushort drops the year bits above bit 15;
                // shifting right by 12 then leaves the old bits 8-5, the month. The day uses the
                // same trick with 11 and 11 to keep only bits 4-0.
                month = (ushort)(p_Date << 7);
                month >>= 12;
                day = (ushort)(p_Date << 11);
                day >>= 11;

                // Worked example for the time word 0x7C0F: 0x7C0F >> 11 is 15 hours; (0x7C0F << 5)
                // cast to ushort is 0x81E0, and 0x81E0 >> 10 is 32 minutes; (0x7C0F << 11) cast is
                // 0x7800, and 0x7800 >> 11 is 15, doubled to 30 seconds.
                hour = (ushort)(p_Time >> 11);
                min = (ushort)(p_Time << 5);
                min >>= 10;
                sec = (ushort)(p_Time << 11);
                sec >>= 11;
                sec = (ushort)(sec * 2);

                // Out-of-range fields make this constructor throw, for example an all-zero date
                // word gives month 0 and day 0. The catch logs it, and the method then returns the
                // default DateTime, which equals DateTime.MinValue.
                dt = new DateTime(year, month, day, hour, min, sec);
            }
            catch (Exception e)
            {
                m_objLogFile.Error("FATFileManager -> GetDateTime : " + e.Message);
            }
            return dt;
        }

        /// <summary>
        /// to get the file name in ascci format
        /// </summary>
        /// <param name="p_ptrtoBuff"></param>
        /// <returns></returns>
        private string GetFileName(IntPtr p_ptrtoBuff)
        {
            // Builds the name part held in one long-name entry. The three UTF-16 name fields are
            // written as hex text, dashes are removed, every "FF" is removed to drop the 0xFFFF
            // padding after the name, the text is turned back into bytes with StringToByteArray,
            // decoded as little-endian UTF-16, and NUL characters are removed.
            FATLongEntry objLongEntry = new FATLongEntry();

            // ptrtoBuff must point at the 32-byte long-name entry; the callers copy the entry to
            // the front of their pinned buffer before calling.
            objLongEntry = (FATLongEntry)Marshal.PtrToStructure(p_ptrtoBuff, typeof(FATLongEntry));
            string strFileName = BitConverter.ToString(objLongEntry.FileNameFirstPart).Replace("-", "").Replace("FF", "");
            strFileName += BitConverter.ToString(objLongEntry.FileNameSecondPart).Replace("-", "").Replace("FF", "");
            strFileName += BitConverter.ToString(objLongEntry.FileNameThirdPart).Replace("-", "").Replace("FF", "");

            // Callers prepend this result to the name gathered so far, because the parts of one
            // long name are stored last part first.
            return Encoding.Unicode.GetString(DllImportClass.StringToByteArray(strFileName)).Replace("\0", "");
        }

        /// <summary>
        /// Reads the boot sector and the FAT that saving and preview use, as ScanPartition and
        /// ReadFATCompletely do, without a scan: for a scan reloaded from its saved copy.
        /// </summary>
        /// <param name="p_drive">Drive name</param>
        /// <param name="p_offset">offset of the partition</param>
        /// <returns></returns>
        public unsafe bool ReadBootSectorAndFAT(string p_drive, string p_offset)
        {
            // ReadFileData opens m_driveName on every call, so it is set before the first read.
            m_driveName = p_drive;
            byte[] buff;
            // The 512 bytes at 3072 bytes past the partition start are taken as the boot sector.
            // If the drive cannot be opened, the method returns false before touching
            // m_fat_boot_sector or m_FATbuffer.
            if (!ReadFileData(out buff, Convert.ToUInt64(p_offset) + 3072, 512))
                return false;
            fixed (byte* p = buff)
            {
                // p pins buff, so the structure is read straight from the bytes ReadFileData
                // returned.
                m_fat_boot_sector = (FATBootSector)Marshal.PtrToStructure(new IntPtr(p), typeof(FATBootSector));
            }
            // Example: partition offset 0, 32 reserved sectors, 1000 sectors per FAT and 512 bytes
            // per sector read 512000 bytes starting at (32 + 1000) * 512 = 528384, one FAT length
            // past the reserved sectors, the same start ReadFATCompletely uses.
            ulong BytePerSec = BitConverter.ToUInt16(m_fat_boot_sector.BytePerSector, 0);
            // Returns true when the FAT could be read; m_FATbuffer then holds SectorPerFAT *
            // BytePerSec bytes for readFATTable and for saving or preview.
            return ReadFileData(out m_FATbuffer, Convert.ToUInt64(p_offset) + (m_fat_boot_sector.ReservedSectorCount + m_fat_boot_sector.SectorPerFAT) * BytePerSec, m_fat_boot_sector.SectorPerFAT * BytePerSec);
        }

        /// <summary>
        /// Method invoked by the NTFSExplorer.cs to read the FAT partition
        /// </summary>
        /// <param name="p_partitionname"></param>
        /// <param name="p_drive">Drive name</param>
        /// <param name="p_offset">offset of the partition</param>
        /// <param name="p_DirStruct"></param>
        /// <param name="p_dgfilelist"></param>
        /// <param name="p_showDeletedItems"></param>
        /// <param name="p_sizeofPartition"></param>
        /// <returns></returns>
        public unsafe bool ScanPartition(string p_partitionname, string p_drive, string p_offset, TreeView p_DirStruct, DataGridView p_dgfilelist, bool p_showDeletedItems, string p_sizeofPartition)
        {
            // ShowDeletedItems only feeds the progress form; whether deleted entries become rows
            // is decided by m_objPartitionData.showDeletedItems.
            ShowDeletedItems = p_showDeletedItems;
            m_driveName = p_drive;

            // This handle is used only to read the boot sector and is closed before the method
            // returns; the worker thread reads through ReadFileData, which opens its own.
            IntPtr drive = DllImportClass.CreateFile(p_drive, GENERIC_READ, FILE_SHARE_READ, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            // An invalid handle is the only case that returns false. A missing boot sector or an
            // exception is logged and the method still returns true, so true means the method ran,
            // not that a scan started.
            if (drive.ToInt32() == (-1))
            {
                string strErr = new Win32Exception(Marshal.GetLastWin32Error()).Message;
                m_objLogFile.Error(" FATFileManager -> ScanPartition()-> " + strErr);
                return false;
            }

            Thread readFAT = null;

            // The machine node is tagged "machinceName" with no table, which sets it apart from
            // the numbered folder nodes.
            NodeData objCurrnode = new NodeData();
            objCurrnode.setNodeData("machinceName", null, false);
            // The machine node is the top of the tree; when the tree view already has a node, the
            // existing first node is reused, so partitions scanned one after another share one top
            // node.
            TreeNode machineNode = new TreeNode(Environment.MachineName);
            machineNode.ImageIndex = 0;
            machineNode.SelectedImageIndex = 0;
            machineNode.Tag = objCurrnode;

            if (p_DirStruct.Nodes.Count == 0)
                p_DirStruct.Nodes.Add(machineNode);
            else
                machineNode = p_DirStruct.Nodes[0];

            try
            {
                int dwBytesRead;
                // ulRootDirAddr is set to 512 bytes past the partition start in both branches
                // below and is sought after the boot sector is read.
                ulong ulRootDirAddr = 0;//variable to store root directory address
                ulong offset = 0;
                byte[] buff = new byte[512];
                fixed (byte* p = buff)
                {
                   
                    //If partition offset is not zero then move pointer to the partition offset
                    IntPtr ptrtoBuff;
                    if (Convert.ToUInt64(p_offset) != 0)
                    {
                        // moveptr positions the handle at the partition offset only when that
                        // offset is non-zero.
                        moveptr(drive, Convert.ToUInt64(p_offset));
                        //to move address from here
                        ulRootDirAddr = Convert.ToUInt64(p_offset) + 512; 
                    }
                    else
                    {
                        //to move address from here
                        ulRootDirAddr = Convert.ToUInt64(p_offset) + 512; 
                    }

                  
                     // ptrtoBuff points at the pinned buff, which is where ReadFile writes and
                     // where PtrToStructure reads.
                     ptrtoBuff = new IntPtr(p);

                    // The boot sector is read through the handle after moving it by
                    // backupBootSectorOffset, 3072 bytes.
                    ulong backupBootSectorOffset = 3072;
                    moveptr(drive, backupBootSectorOffset);
                    ReadFile(drive, p, 512, &dwBytesRead, 0);
                    ptrtoBuff = new IntPtr(p);

                    moveptr(drive, ulRootDirAddr);

                    // ptrtoBuff points at buff itself, so this copy writes the first 84 bytes back
                    // over the same bytes, and the structure is read from what ReadFile returned.
                    Marshal.Copy(buff, 0, ptrtoBuff, 84);
                    m_fat_boot_sector = new FATBootSector();
                    m_fat_boot_sector = (FATBootSector)Marshal.PtrToStructure(ptrtoBuff, typeof(FATBootSector));

                    //First 3 bytes in Jump Instruction
                    if ((m_fat_boot_sector.JumpInstruction[0] == 235 && m_fat_boot_sector.JumpInstruction[1] == 88 && m_fat_boot_sector.JumpInstruction[2] == 144)
                        || (m_fat_boot_sector.JumpInstruction[0] == 235 && m_fat_boot_sector.JumpInstruction[1] == 0 && m_fat_boot_sector.JumpInstruction[2] == 144))
                    {
                        // Reached only when the first three bytes are 235, 88, 144 or 235, 0, 144;
                        // any other start is logged as a missing boot sector and no scan thread
                        // starts.
                        uint ReservedSectorCount = System.Convert.ToUInt32(m_fat_boot_sector.ReservedSectorCount);
                        uint SectorPerFat = m_fat_boot_sector.SectorPerFAT;
                        uint NoOfFats = m_fat_boot_sector.NumberOfFATS;
                        // Data region offset: reserved sectors plus all FAT copies, times bytes
                        // per sector. Example: 32 reserved sectors, 1000 sectors per FAT, 2 FATs
                        // and 512 bytes per sector give (32 + 2000) * 512 = 1040384 bytes from the
                        // partition start.
                        int BytePerSec = BitConverter.ToInt16(m_fat_boot_sector.BytePerSector, 0);
                        //Compute Starting Offset
                        offset = System.Convert.ToUInt64((ReservedSectorCount + (SectorPerFat * NoOfFats)) * (BytePerSec));

                        //start a thread to read the contents of fat entry
                        if (m_objPartitionData.readasFormatted == false)
                            readFAT = new Thread(new ParameterizedThreadStart(ReadFATCompletely));
                        else
                            readFAT = new Thread(new ParameterizedThreadStart(ReadFomattedFATCompletely));

                        // ThreadData carries the data region offset made absolute by adding the
                        // partition offset. ReadFomattedFATCompletely starts its sweep there;
                        // ReadFATCompletely works out its own offsets from the boot sector
                        // instead. readasFormatted picks which of the two runs.
                        ThreadData threadParam = new ThreadData(p_partitionname, p_drive, offset + Convert.ToUInt64(p_offset), machineNode, p_dgfilelist, m_objdtFiles, false, m_objPartitionData, p_showDeletedItems, p_offset, Convert.ToUInt64(p_sizeofPartition));
                        // The thread starts after m_fat_boot_sector is set, which both worker
                        // methods read; this method returns without waiting for the thread.
                        readFAT.Start(threadParam);
                    }
                    else
                    {
                        m_objLogFile.Error("FATFileManager -> ReadBootSector() -> Boot sector not found");
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Error("FATFileManager -> ReadBootSector() ->" + ex.Message);
            }
            //close the file handle
            CloseHandle(drive);
            // The handle is closed whether or not a thread was started.
            return true;
        }

       

        /// <summary>
        /// to add high byte to the start cluster
        /// </summary>
        /// <param name="p_HighByte"></param>
        /// <param name="p_StartCluster"></param>
        /// <returns></returns>
        private uint addHigherByteToStartCluster(byte[] p_HighByte, ushort p_StartCluster)
        {
            // Joins the low and high 16-bit halves of a FAT32 start cluster. The two bytes of
            // p_StartCluster come first, then p_HighByte[0] and p_HighByte[1], and the four bytes
            // are read as one little-endian uint. Example: p_StartCluster 0x0005 with p_HighByte
            // {0x01, 0x00} gives the bytes 05 00 01 00, which is 0x00010005 = 65541.
            uint clusterno = 0;
            byte[] retBuff = BitConverter.GetBytes(p_StartCluster);
            byte[] adBuff = null;
            adBuff = new byte[retBuff.Length + 2];
            for (int i = 0; i < retBuff.Length; i++)
            {
                adBuff[i] = retBuff[i];
            }
            adBuff[retBuff.Length] = p_HighByte[0];
            // The last byte is p_HighByte[1], and zero when that is zero, so the result always
            // equals p_HighByte[1] << 24 | p_HighByte[0] << 16 | p_StartCluster.
            if (p_HighByte[1] != 0)
                adBuff[retBuff.Length + 1] = p_HighByte[1];
            else if (p_HighByte[0] != 0)
                adBuff[retBuff.Length + 1] = (byte)0;
            clusterno = BitConverter.ToUInt32(adBuff, 0);

            return clusterno;
        }

        /// <summary>
        /// to read the fat file system
        /// </summary>
        /// <param name="p_objThreadParam"></param>
        private unsafe void ReadFATCompletely(object p_objThreadParam)
        {
            // Normal scan, run on the worker thread: it lists the root directory cluster by
            // cluster, queues each sub-folder it meets, then drains the queue through
            // traverseSubDirectories. Any exception is logged, the progress bar is stopped and the
            // scan ends, leaving whatever rows were already added.
            try
            {
                //to go to the next cluster
                int chainClusterCounter = 0;
                //to read the next sector
                bool READNEXTSECTOR = true;
                // Makes sure startProgressBar is raised only once per run, after the root chain is
                // known.
                bool m_ReadCount = true;
                //a long name waits for its short entry
                bool longNamePending = false;
                //String which composes of multiple different entry for one file
                string longName = null;
                //to store the start cluster number
                uint clusterNo = 0;
                ///byte to read cluster contents
                byte[] m_ReadBuff = null;
                //TreeNode variable to populate the treeview
                TreeNode tnNode = null;
                //to store the clusterchain which  is retrived later
                ArrayList clusterChain = null;
                //to store records related to subdirectories
                DirectoryTable objSubDirectory = null;

                m_TotalBytesRead = 0;
                //get the object of the thread parameter
                m_objThreadParam = (ThreadData)p_objThreadParam;
                // The mediator carries the partition data through which the event handlers reach
                // the progress form, so it is set before any event is raised.
                m_objMediater.objcurrPData = m_objThreadParam.objPdata;
                m_objMediater.threadFlag = false;
                // Rows are added to the table carried in ThreadData from here on.
                m_objdtFiles = m_objThreadParam.datab;

                //store the root node of file structure
                TreeNode rootNode = m_objThreadParam.rootNode;
                NodeData objCurrnode = new NodeData();
                // The root node is tagged with the key "root" and the table name instead of a
                // sequence number.
                objCurrnode.setNodeData("root", m_objdtFiles.TableName, true);
                rootNode.Tag = objCurrnode;

                m_objThreadParam.objPdata.SizeofPartition = m_objThreadParam.sizeofPartition.ToString();

                //to compute the offset of the root directtory
                int BytePerSec = BitConverter.ToInt16(m_fat_boot_sector.BytePerSector, 0);
                // Despite its name, offsetOfRootDir is where the FAT is read from: partition
                // offset plus one FAT length plus the reserved sectors, the same start
                // ReadBootSectorAndFAT uses.
                ulong offsetOfRootDir = Convert.ToUInt64(m_objPartitionData.m_PartitionInfo.partitionOffset) + Convert.ToUInt64(m_fat_boot_sector.SectorPerFAT * BytePerSec) + ((ulong)m_objPartitionData.m_objFAT.m_fat_boot_sector.ReservedSectorCount * ((ushort)BytePerSec));


                // The whole FAT, SectorPerFAT * BytePerSec bytes, is loaded into m_FATbuffer
                // before any chain is followed; readFATTable reads only this buffer.
                ReadFileData(out m_FATbuffer, offsetOfRootDir, Convert.ToUInt64(m_fat_boot_sector.SectorPerFAT * BytePerSec));

                //read FAT table for the root directory
                readFATTable(2, out clusterChain);
                // Cluster 2 is taken as the first cluster of the root directory. The chain holds
                // at least that start cluster whenever partition data is set, so this return is
                // taken only when m_objPartitionData is null; it comes before the progress bar
                // starts, so nothing has to be stopped.
                if (clusterChain == null || clusterChain.Count == 0)
                    return;
                if (m_ReadCount)
                {
                    startProgressBar();
                    m_ReadCount = false;
                }
                //goto the cluster in the chain and read the entries
                for (; chainClusterCounter < clusterChain.Count && !m_threadFlag; chainClusterCounter++)
                {
                    // readPtr is the byte position of the current 32-byte entry inside the cluster
                    // just read; it starts at 0 for every cluster.
                    int readPtr = 0;//to point to the read ptr
                    //offset of the file  
                    ulong offset = 0;
                    clusterNo = (uint)clusterChain[chainClusterCounter];
                    //Get the relacitve for the root directory
                    offset = getOffsetFromClusterNo(clusterNo, null);
                    // One cluster of the root directory is read at a time, BytePerSec *
                    // SectorPerCluster bytes, for example 512 * 8 = 4096 bytes, which holds 128
                    // entries of 32 bytes.
                    if (ReadFileData(out m_ReadBuff, offset, (uint)(BytePerSec * Convert.ToUInt16(m_fat_boot_sector.SectorPerCluster))))
                    {
                        // The value handed to the progress control is the size of this one
                        // cluster, not a running total.
                        m_TotalBytesRead = (ulong)(BytePerSec * m_fat_boot_sector.SectorPerCluster);
                        if (!m_threadFlag)
                            m_objThreadParam.objPdata.pgCtrl.Invoke(new Progress.TotalBytesReadFAT(m_objThreadParam.objPdata.pgCtrl.TotalRead), this);
                        // Walks the cluster 32 bytes at a time; the loop ends at the cluster end,
                        // at the end mark, or when the scan is stopped.
                        do
                        {
                            fixed (byte* p = m_ReadBuff)
                            {
                                // ptrtobuff points at the start of the pinned buffer. The copy
                                // below moves the entry at readPtr to the front, over bytes
                                // already parsed, so PtrToStructure always reads the current entry
                                // from offset 0.
                                IntPtr ptrtobuff = new IntPtr(p);
                                //to read 32 bytes from the buffer
                                Marshal.Copy(m_ReadBuff, readPtr, ptrtobuff, 32);
                                FATShortEntry objstructFATShortEntry = new FATShortEntry();
                                //to read 32 bytes from the buffer
                                objstructFATShortEntry = (FATShortEntry)Marshal.PtrToStructure(ptrtobuff, typeof(FATShortEntry));
                                //to prevent unnecessary reads filter some entries
                                if ((m_TotalBytesRead > m_objThreadParam.sizeofPartition) || ((objstructFATShortEntry.FileName[0] == 0 && objstructFATShortEntry.FileAttributes == 0)))
                                {
                                    // A first name byte of 0 together with attributes 0 marks the
                                    // end of the directory, as does passing the partition size;
                                    // READNEXTSECTOR then ends this cluster's loop after the
                                    // current entry.
                                    READNEXTSECTOR = false;
                                }
                                else
                                {
                                    if (((objstructFATShortEntry.FileAttributes & 0x08) == 0x08) && (objstructFATShortEntry.FileAttributes != 0x0F))
                                    {
                                        // Attribute bit 0x08 without the long-name value 0x0F is a
                                        // volume label. Its node goes under the root, and from
                                        // here on root folders go under this node and root files
                                        // are listed with it as their parent.
                                        objSubDirectory = new DirectoryTable();
                                        //contains full byte array
                                        string name = System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileName, 0, 8).Replace("-", "") + BitConverter.ToString(objstructFATShortEntry.FileExtension, 0, 3).Replace("-", ""))) + "(" + m_objThreadParam.partitionName + ":)";
                                        name = removeInvalidChar(name);

                                        //for treeview
                                        tnNode = new TreeNode(name);
                                        tnNode.ImageIndex = 1;
                                        tnNode.SelectedImageIndex = 1;
                                        objCurrnode = new NodeData();
                                        objCurrnode.setNodeData(m_SequenceNo.ToString(), m_objdtFiles.TableName, true);
                                        tnNode.Tag = objCurrnode;
                                        m_objMediater.SetTreeView(tnNode, rootNode, m_objThreadParam.objPdata);
                                        m_objMediater.fileorfld = false;
                                        // The mediator fields are set before folderFound is raised
                                        // because updateDataTable reads them at the moment the
                                        // event fires; setting them afterwards would report the
                                        // previous entry.
                                        m_objMediater.filefldname = name;
                                        if (folderFound != null)
                                            if (!m_threadFlag)
                                                folderFound();

                                        // The volume node is not queued: it has no clusters of its
                                        // own to list, and it only serves as a parent.
                                        objSubDirectory.m_SequenceNo = m_SequenceNo;
                                        objSubDirectory.m_ParentNode = tnNode;
                                        m_SequenceNo++;
                                        m_objMediater.filefldname = name;
                                    }
                                    else if (((objstructFATShortEntry.FileAttributes & 0x10) == 0x10) && (objstructFATShortEntry.FileAttributes != 0x0F) && (objstructFATShortEntry.Location != 0))
                                    {
                                        // Directory entry: attribute bit 0x10, not the long-name
                                        // value, and a non-zero start cluster. A folder entry
                                        // whose start cluster is 0 is not listed as a folder.
                                        DirectoryTable objdirectoryChild = new DirectoryTable();
                                        string strFolderName = null;
                                        // A pending long name wins. If the long-name entries
                                        // produced an empty string, the 8.3 name and extension are
                                        // joined without a dot. The long name is cleared here so
                                        // it cannot be given to the next entry.
                                        if (longNamePending)
                                        {
                                            if (!string.IsNullOrEmpty(longName))
                                                strFolderName = longName;
                                            else
                                            {
                                                strFolderName = System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileName, 0, 8).Replace("-", "")));
                                                strFolderName += System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileExtension, 0, 3).Replace("-", "")));
                                            }

                                            longName = null;
                                            longNamePending = false;
                                            
                                        }
                                        else if (objstructFATShortEntry.FileExtension[0] != 0x20 || objstructFATShortEntry.FileExtension[1] != 0x20 || objstructFATShortEntry.FileExtension[2] != 0x20)
                                        {
                                            // An extension that is not all spaces (0x20) is joined
                                            // with a dot; a blank one is appended as spaces, which
                                            // removeInvalidChar then removes, so "DOCS" plus a
                                            // blank extension is listed as "DOCS".
                                            strFolderName = System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileName, 0, 8).Replace("-", ""))) + "." + System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileExtension, 0, 3).Replace("-", "")));
                                        }
                                        else
                                        {
                                            strFolderName = System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileName, 0, 8).Replace("-", "")));
                                            strFolderName += System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileExtension, 0, 3).Replace("-", "")));
                                        }

                                        TreeNode Dirnode = null;
                                        strFolderName = removeInvalidChar(strFolderName);

                                        //for treeview
                                        Dirnode = new TreeNode(strFolderName);
                                        // A first name byte of 0xE5 marks a deleted entry. It gets
                                        // image 7 and m_isDeleted, which traverseSubDirectories
                                        // passes down to everything inside the folder.
                                        if (objstructFATShortEntry.FileName[0] != 0xE5)
                                        {
                                            Dirnode.ImageIndex = 2;
                                            Dirnode.SelectedImageIndex = 3;
                                            objdirectoryChild.m_isDeleted = false;
                                        }
                                        else
                                        {
                                            //mark if as deleted
                                            Dirnode.ImageIndex = 7;
                                            Dirnode.SelectedImageIndex = 7;
                                            objdirectoryChild.m_isDeleted = true;
                                        }
                                        objCurrnode = new NodeData();
                                        objCurrnode.setNodeData(m_SequenceNo.ToString(), m_objdtFiles.TableName, true);
                                        Dirnode.Tag = objCurrnode;
                                        // Root folders go under the volume-label node when one was
                                        // seen earlier in the root, otherwise directly under the
                                        // root node.
                                        if (tnNode != null)
                                            m_objMediater.SetTreeView(Dirnode, tnNode, m_objThreadParam.objPdata);
                                        else
                                            m_objMediater.SetTreeView(Dirnode, rootNode, m_objThreadParam.objPdata);
                                        m_objMediater.fileorfld = false;
                                        m_objMediater.filefldname = strFolderName;
                                        m_objMediater.deletedchk = objdirectoryChild.m_isDeleted;
                                        if (folderFound != null)
                                            if (!m_threadFlag)
                                                folderFound();

                                        // The folder's sequence number ties the rows of its files,
                                        // written later by traverseSubDirectories, to this node.
                                        objdirectoryChild.m_SequenceNo = m_SequenceNo;
                                        objdirectoryChild.m_ParentNode = Dirnode;
                                        uint ClsNo = 0;
                                        // FAT32 keeps the high 16 bits of the start cluster in
                                        // HighBit; they are joined to Location only when one of
                                        // them is non-zero.
                                        if (objstructFATShortEntry.HighBit[0] != 0 || objstructFATShortEntry.HighBit[1] != 0)
                                        {
                                            ClsNo = addHigherByteToStartCluster(objstructFATShortEntry.HighBit, objstructFATShortEntry.Location);
                                        }
                                        else
                                            ClsNo = Convert.ToUInt32(objstructFATShortEntry.Location);
                                        // The folder's full cluster chain is resolved now from the
                                        // loaded FAT, so traverseSubDirectories can read every
                                        // cluster of the folder later without going back to the
                                        // FAT.
                                        readFATTable(ClsNo, out objdirectoryChild.m_ClusterChain);

                                        //to traverse all contents of sub dir
                                        m_objSubDirectories.Enqueue(objdirectoryChild);
                                        m_SequenceNo++;
                                    }
                                    else if (objstructFATShortEntry.FileAttributes == 0x0F)
                                    {
                                        // Long-name entries come before their short entry, last
                                        // part first, so each part is prepended. For
                                        // "my_long_name_file.txt" the part "file.txt" is read
                                        // first and "my_long_name_" second, giving the full name
                                        // when the short entry arrives.
                                        longNamePending = true;
                                        longName = GetFileName(ptrtobuff) + longName;
                                    }
                                    else if ((objstructFATShortEntry.FileAttributes & 0x01) == 0x01
                                        || (objstructFATShortEntry.FileAttributes & 0x02) == 0x02
                                        || (objstructFATShortEntry.FileAttributes & 0x04) == 0x04
                                        || (objstructFATShortEntry.FileAttributes & 0x20) == 0x20)
                                    {
                                        // The outer test matches the read-only, hidden, system or
                                        // archive bits; this inner test rules out entries that
                                        // also carry the volume or folder bit, which in the root
                                        // scan are skipped without a row.
                                        if ((objstructFATShortEntry.FileAttributes & 0x08) != 0x08 && (objstructFATShortEntry.FileAttributes & 0x10) != 0x10 && (objstructFATShortEntry.FileAttributes != 0x0F))
                                        {

                                            FileMetaData fileMetaData = new FileMetaData();

                                            if (longNamePending)
                                            {
                                                if (!string.IsNullOrEmpty(longName))
                                                    fileMetaData.m_Name = longName;
                                                else
                                                {
                                                    fileMetaData.m_Name = System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileName, 0, 8).Replace("-", "")));
                                                    fileMetaData.m_Name += System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileExtension, 0, 3).Replace("-", "")));
                                                }

                                                longName = null;
                                                longNamePending = false;
                                            }
                                            else
                                            {
                                                // Without a long name the 8.3 parts are always
                                                // joined with a dot, so a file with a blank
                                                // extension, such as "README" followed by three
                                                // spaces, ends up as "README." after the padding is
                                                // removed.
                                                fileMetaData.m_Name = System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileName, 0, 8).Replace("-", "")));
                                                fileMetaData.m_Name = fileMetaData.m_Name + "." + System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileExtension, 0, 3).Replace("-", "")));
                                            }

                                            fileMetaData.m_Size = objstructFATShortEntry.SizeOfFile;
                                            fileMetaData.m_Name = removeInvalidChar(fileMetaData.m_Name);
                                            // Creation and modification times come from the packed
                                            // FAT fields; an invalid field pair yields
                                            // DateTime.MinValue.
                                            fileMetaData.m_CreateDateTime = GetDateTime(objstructFATShortEntry.CreateDate, objstructFATShortEntry.CreateTime);
                                            fileMetaData.m_LastModifiedDateTime = GetDateTime(objstructFATShortEntry.ModifyDate, objstructFATShortEntry.ModifyTime);
                                            // The type column is the text after the last dot, so
                                            // "backup.tar.gz" gives "gz"; a name without a dot
                                            // leaves m_Type as FileMetaData sets it.
                                            int index = fileMetaData.m_Name.LastIndexOf('.');
                                            if (index != -1)
                                                fileMetaData.m_Type = fileMetaData.m_Name.Substring((index + 1), (fileMetaData.m_Name.Length - index - 1));

                                            uint clsNo = 0;
                                            if (objstructFATShortEntry.HighBit[0] != 0 || objstructFATShortEntry.HighBit[1] != 0)
                                            {
                                                clsNo = addHigherByteToStartCluster(objstructFATShortEntry.HighBit, objstructFATShortEntry.Location);
                                            }
                                            else
                                                clsNo = Convert.ToUInt32(objstructFATShortEntry.Location);

                                            // Deleted file, marked by the first byte 0xE5: it
                                            // becomes a row only when deleted items are shown.
                                            if (((objstructFATShortEntry.FileName[0] == 0xE5)))
                                            {
                                                // When no volume label was seen yet, a parent node
                                                // named after the table is made with the deleted
                                                // image 7, so root files always have a parent path;
                                                // later live files reuse this node as their parent.
                                                if (objSubDirectory == null)
                                                {
                                                    objSubDirectory = new DirectoryTable();

                                                    //for treeview
                                                    tnNode = new TreeNode(m_objdtFiles.TableName);
                                                    tnNode.ImageIndex = 7;
                                                    tnNode.SelectedImageIndex = 7;

                                                    objCurrnode = new NodeData();
                                                    objCurrnode.setNodeData(m_SequenceNo.ToString(), m_objdtFiles.TableName, true);
                                                    tnNode.Tag = objCurrnode;

                                                    m_objMediater.SetTreeView(tnNode, rootNode, m_objThreadParam.objPdata);
                                                    m_objMediater.fileorfld = false;
                                                    m_objMediater.filefldname = m_objdtFiles.TableName;
                                                    m_objMediater.deletedchk = true;
                                                    if (folderFound != null)
                                                        if (!m_threadFlag)
                                                            folderFound();

                                                    objSubDirectory.m_SequenceNo = m_SequenceNo;
                                                    objSubDirectory.m_ParentNode = tnNode;
                                                    m_SequenceNo++;
                                                }
                                                if (m_objPartitionData.showDeletedItems)
                                                {
                                                    // Row columns: icon, name, size, type, created,
                                                    // parent sequence number, modified, parent sequence
                                                    // number, parent path, deleted flag, start cluster
                                                    // as text, drive and a last false. Root files use
                                                    // "1" in both sequence columns.
                                                    m_objdtFiles.Rows.Add(new object[13] { null,
                                                    fileMetaData.m_Name, 
                                                    fileMetaData.m_Size, 
                                                    fileMetaData.m_Type,
                                                    fileMetaData.m_CreateDateTime, 
                                                    "1", 
                                                    fileMetaData.m_LastModifiedDateTime, 
                                                    "1", 
                                                    objSubDirectory.m_ParentNode.FullPath, 
                                                    true,clsNo.ToString(), m_objThreadParam.drive1,
                                                    false});

                                                    // The found-event is raised only when a row was
                                                    // actually added, and not after Stop.
                                                    m_objMediater.filefldname = fileMetaData.m_Name;
                                                    m_objMediater.fileorfld = true;
                                                    m_objMediater.deletedchk = true;
                                                    if (fileFound != null)
                                                        if (!m_threadFlag)
                                                            fileFound();
                                                }

                                            }
                                            else
                                            {

                                                // Live file: the fallback parent node, made only
                                                // when no volume label or deleted file made one
                                                // first, gets the normal folder image 1.
                                                if (objSubDirectory == null)
                                                {
                                                    objSubDirectory = new DirectoryTable();

                                                    //for treeview
                                                    tnNode = new TreeNode(m_objdtFiles.TableName);
                                                    tnNode.ImageIndex = 1;
                                                    tnNode.SelectedImageIndex = 1;
                                                    objCurrnode = new NodeData();
                                                    objCurrnode.setNodeData(m_SequenceNo.ToString(), m_objdtFiles.TableName, true);
                                                    tnNode.Tag = objCurrnode;
                                                    m_objMediater.SetTreeView(tnNode, rootNode, m_objThreadParam.objPdata);
                                                    m_objMediater.fileorfld = false;
                                                    m_objMediater.filefldname = m_objdtFiles.TableName;
                                                    m_objMediater.deletedchk = false;
                                                    if (folderFound != null)
                                                        if (!m_threadFlag)
                                                            folderFound();

                                                    objSubDirectory.m_SequenceNo = m_SequenceNo;
                                                    objSubDirectory.m_ParentNode = tnNode;
                                                    m_SequenceNo++;
                                                }
                                                // the file itself, in the root folder made above when it is the first entry
                                                m_objdtFiles.Rows.Add(new object[13] { null, /*icon*/
                                                fileMetaData.m_Name, 
                                                fileMetaData.m_Size, 
                                                fileMetaData.m_Type,
                                                fileMetaData.m_CreateDateTime,
                                                "1", 
                                                fileMetaData.m_LastModifiedDateTime, 
                                                "1", 
                                                objSubDirectory.m_ParentNode.FullPath, 
                                                false,clsNo.ToString(), m_objThreadParam.drive1,
                                                false});

                                                m_objMediater.filefldname = fileMetaData.m_Name;
                                                m_objMediater.fileorfld = true;
                                                m_objMediater.deletedchk = false;
                                                if (fileFound != null)
                                                    fileFound();
                                            }
                                        }
                                    }
                                    // DoEvents runs after every parsed entry; errors from it are
                                    // logged and ignored so the scan goes on.
                                    try
                                    {
                                        System.Windows.Forms.Application.DoEvents();
                                    }
                                    catch (System.Exception ex)
                                    {
                                        m_objLogFile.Error("Application.DoEvent() -> " + ex.Message);
                                    }
                                }
                            }
                            // readPtr moves one 32-byte entry; the loop leaves once it reaches the
                            // cluster size, for example 4096 after 128 entries.
                            readPtr += 32;//increment read cluster by 1 cluster

                            if (readPtr >= ((int)(BytePerSec * m_fat_boot_sector.SectorPerCluster)) || (READNEXTSECTOR == false))
                                break;
                        } while (!m_threadFlag);
                    }
                    else
                    {
                        // A failed read of a root cluster ends the whole scan here, before any
                        // queued sub-folder is listed; the progress bar is stopped first.
                        stopProgresBar();
                        return;
                    }
                }
                //Traverse the sub-directories, one for each call, until the queue is empty
                while (traverseSubDirectories()) { }

                // Reached after traverseSubDirectories returns false, which happens when the queue
                // is empty or a directory cluster cannot be read.
                stopProgresBar();

                //clear the queue to save memory
                m_objSubDirectories.Clear();

                // The counters are reset so the next scan numbers its nodes from 1 again.
                m_SequenceNo = 1;//first record
                m_TotalBytesRead = 0;
            }
            catch (Exception ex)
            {
                m_objLogFile.Error("FATFileManager -> ReadFATCompletely() -> " + ex.Message);
                // The progress bar is stopped on failure as well, so the progress form does not
                // stay open after an exception.
                stopProgresBar();
            }

        }

        /// <summary>
        /// to traverse the fat sub-directories
        /// </summary>
        /// <returns></returns>
        private unsafe bool traverseSubDirectories()
        {
            // Lists one queued directory per call, reading every cluster in its chain. It returns
            // false when the queue is empty or a read fails, which ends the calling loop, and true
            // otherwise. Folders found here are appended to the queue for later calls, and
            // everything inside a deleted folder is treated as deleted too.
            byte[] m_ReadBuff = null;
            bool isParentDeleted = false;
            bool READNEXTSECTOR = true;
            bool longNamePending = false;
            //String which composes of multiple different entries for one file
            string longName = null;
            NodeData objCurrnode = new NodeData();

            DirectoryTable objSubDirectory = null;
            DirectoryTable objdirectoryChild = null;
            if (m_objSubDirectories.Count == 0)
                return false;

            objSubDirectory = (DirectoryTable)m_objSubDirectories.Dequeue();
            // isParentDeleted marks everything listed in this directory as deleted, so a deleted
            // folder's whole subtree shows as deleted.
            isParentDeleted = objSubDirectory.m_isDeleted;
            if (objSubDirectory == null)
                return false;
            // to access the entries in the sub-dir
            int clusterChainCounter = 0;
            uint clusterNo = 0;
            // READNEXTSECTOR, once false, ends this directory for all remaining clusters, while
            // longName and longNamePending carry a long name across a cluster boundary because
            // they live outside this loop.
            for (; clusterChainCounter < objSubDirectory.m_ClusterChain.Count; clusterChainCounter++)
            {
                if (m_threadFlag || READNEXTSECTOR == false)
                    break;
                int readPtr = 0;
                //offset of the file  
                ulong offset = 0;
                clusterNo = (uint)objSubDirectory.m_ClusterChain[clusterChainCounter];
                //Get the relacitve for the root directory
                offset = getOffsetFromClusterNo(clusterNo, null);
                int BytePerSec = BitConverter.ToInt16(m_fat_boot_sector.BytePerSector, 0);

                if (ReadFileData(out m_ReadBuff, offset, (uint)(BytePerSec * Convert.ToUInt16(m_fat_boot_sector.SectorPerCluster))))
                {
                    // The value handed to the progress control is the size of the cluster just
                    // read.
                    m_TotalBytesRead = (ulong)(BytePerSec * m_fat_boot_sector.SectorPerCluster);
                    if (!m_threadFlag)
                        m_objThreadParam.objPdata.pgCtrl.Invoke(new Progress.TotalBytesReadFAT(m_objThreadParam.objPdata.pgCtrl.TotalRead), this);
                    do
                    {
                        fixed (byte* p = m_ReadBuff)
                        {

                            IntPtr ptrtobuff;
                            FATShortEntry objstructFATShortEntry;

                            // The first entry of a directory's first cluster must be '.', and the
                            // next one must start with two '.' bytes; if either check fails,
                            // READNEXTSECTOR becomes false and nothing from this directory is
                            // listed. When both pass, the third entry is loaded without moving
                            // readPtr, which stands at 64 and reaches 96 after the step at the
                            // bottom of the loop.
                            if (clusterChainCounter == 0 && readPtr == 0)
                            {
                                ptrtobuff = new IntPtr(p);

                                Marshal.Copy(m_ReadBuff, readPtr, ptrtobuff, 32);

                                objstructFATShortEntry = new FATShortEntry();
                                objstructFATShortEntry = (FATShortEntry)Marshal.PtrToStructure(ptrtobuff, typeof(FATShortEntry));
                                readPtr += 32;

                                if (objstructFATShortEntry.FileName[0] == 0x2E)
                                {
                                    ptrtobuff = new IntPtr(p);

                                    Marshal.Copy(m_ReadBuff, readPtr, ptrtobuff, 32);

                                    objstructFATShortEntry = new FATShortEntry();
                                    objstructFATShortEntry = (FATShortEntry)Marshal.PtrToStructure(ptrtobuff, typeof(FATShortEntry));
                                    readPtr += 32;
                                    if (objstructFATShortEntry.FileName[0] != 0x2E || objstructFATShortEntry.FileName[1] != 0x2E)
                                    {
                                        READNEXTSECTOR = false;
                                    }
                                    else
                                    {
                                        ptrtobuff = new IntPtr(p);

                                        Marshal.Copy(m_ReadBuff, readPtr, ptrtobuff, 32);

                                        objstructFATShortEntry = new FATShortEntry();
                                        objstructFATShortEntry = (FATShortEntry)Marshal.PtrToStructure(ptrtobuff, typeof(FATShortEntry));
                                    }
                                }
                                else
                                    READNEXTSECTOR = false;
                            }
                            else
                            {
                                // Every later entry is copied to the front of the pinned buffer
                                // and read from there, as in the root scan.
                                ptrtobuff = new IntPtr(p);

                                Marshal.Copy(m_ReadBuff, readPtr, ptrtobuff, 32);

                                objstructFATShortEntry = new FATShortEntry();

                                //to read 32 bytes from the buffer
                                objstructFATShortEntry = (FATShortEntry)Marshal.PtrToStructure(ptrtobuff, typeof(FATShortEntry));
                            }
                            // Passing the partition size, or a name byte and attribute that are
                            // both zero, ends the directory.
                            if ((m_TotalBytesRead > m_objThreadParam.sizeofPartition) || ((objstructFATShortEntry.FileName[0] == 0 && objstructFATShortEntry.FileAttributes == 0)))
                            {
                                READNEXTSECTOR = false;
                            }
                            else if (READNEXTSECTOR)
                            {
                                #region FOLDER
                                //to add the directory entry in to the queue
                                if (((objstructFATShortEntry.FileAttributes & 0x10) == 0x10) && (objstructFATShortEntry.FileAttributes != 0x0F) && (objstructFATShortEntry.Location != 0))
                                {
                                    // Unlike the root scan, volume labels get no branch here; a
                                    // sub-folder is added under the node of the directory being
                                    // listed.
                                    objdirectoryChild = new DirectoryTable();
                                    string strFolderName = null;
                                    if (longNamePending)
                                    {
                                        if (!string.IsNullOrEmpty(longName))
                                            strFolderName = longName;
                                        else
                                        {
                                            strFolderName = System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileName, 0, 8).Replace("-", "")));
                                            strFolderName += System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileExtension, 0, 3).Replace("-", "")));
                                        }

                                        longName = null;
                                        longNamePending = false;
                                    }
                                    else if (objstructFATShortEntry.FileExtension[0] != 0x20 || objstructFATShortEntry.FileExtension[1] != 0x20 || objstructFATShortEntry.FileExtension[2] != 0x20)
                                    {
                                        strFolderName = System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileName, 0, 8).Replace("-", ""))) + "." + System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileExtension, 0, 3).Replace("-", "")));
                                    }
                                    else
                                    {
                                        strFolderName = System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileName, 0, 8).Replace("-", "")));
                                        strFolderName += System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileExtension, 0, 3).Replace("-", "")));
                                    }


                                    TreeNode Dirnode = null;
                                    strFolderName = removeInvalidChar(strFolderName);
                                    Dirnode = new TreeNode(strFolderName);

                                    //for treeview
                                    if (!isParentDeleted)
                                    {
                                        // The child is deleted when its own entry starts with
                                        // 0xE5, and always when the directory holding it is
                                        // deleted.
                                        if (objstructFATShortEntry.FileName[0] != 0xE5)
                                        {
                                            Dirnode.ImageIndex = 2;
                                            Dirnode.SelectedImageIndex = 3;
                                            objdirectoryChild.m_isDeleted = false;
                                        }
                                        else
                                        //mark if as deleted
                                        {
                                            Dirnode.ImageIndex = 7;
                                            Dirnode.SelectedImageIndex = 7;
                                            objdirectoryChild.m_isDeleted = true;
                                        }
                                    }
                                    else
                                    {
                                        //mark if as deleted
                                        Dirnode.ImageIndex = 7;
                                        Dirnode.SelectedImageIndex = 7;
                                        objdirectoryChild.m_isDeleted = true;
                                    }
                                    objCurrnode = new NodeData();
                                    objCurrnode.setNodeData(m_SequenceNo.ToString(), m_objdtFiles.TableName, true);
                                    Dirnode.Tag = objCurrnode;
                                    // The new node goes under the node stored in m_ParentNode when
                                    // this directory was queued.
                                    m_objMediater.SetTreeView(Dirnode, objSubDirectory.m_ParentNode, m_objThreadParam.objPdata);
                                    m_objMediater.fileorfld = false;
                                    m_objMediater.filefldname = strFolderName;
                                    m_objMediater.deletedchk = objdirectoryChild.m_isDeleted;
                                    if (folderFound != null)
                                        if (!m_threadFlag)
                                            folderFound();

                                    objdirectoryChild.m_SequenceNo = m_SequenceNo;
                                    objdirectoryChild.m_ParentNode = Dirnode;
                                    uint ClsNo = 0;
                                    if (objstructFATShortEntry.HighBit[0] != 0 || objstructFATShortEntry.HighBit[1] != 0)
                                    {
                                        ClsNo = addHigherByteToStartCluster(objstructFATShortEntry.HighBit, objstructFATShortEntry.Location);
                                    }
                                    else
                                        ClsNo = Convert.ToUInt32(objstructFATShortEntry.Location);
                                    // The child's chain is read from the FAT now, and the child
                                    // joins the end of the queue, so folders are listed level by
                                    // level.
                                    readFATTable(ClsNo, out objdirectoryChild.m_ClusterChain);

                                    //to traverse all contents of sub dir
                                    m_objSubDirectories.Enqueue(objdirectoryChild);
                                    m_SequenceNo++;
                                }

                                #endregion

                                #region LONG FILE NAME ENTRY
                                //to check if it is file with longfilename
                                else if (objstructFATShortEntry.FileAttributes == 0x0F)
                                {
                                    longNamePending = true;
                                    longName = GetFileName(ptrtobuff) + longName;
                                }
                                #endregion

                                #region FILE TYPES OTHER THAN LFE ENTRY WITH LONGFILENAME
                                //for all other files
                                else if ((objstructFATShortEntry.FileAttributes & 0x01) == 0x01
                                    || (objstructFATShortEntry.FileAttributes & 0x02) == 0x02
                                    || (objstructFATShortEntry.FileAttributes & 0x04) == 0x04
                                    || (objstructFATShortEntry.FileAttributes & 0x20) == 0x20)
                                {
                                    // A file entry that also carries the volume or folder bit ends
                                    // the listing of this directory, while the root scan only
                                    // skips such an entry.
                                    if ((objstructFATShortEntry.FileAttributes & 0x08) != 0x08
                                        && (objstructFATShortEntry.FileAttributes & 0x10) != 0x10
                                        && (objstructFATShortEntry.FileAttributes != 0x0F))
                                    {
                                        FileMetaData fileMetaData = new FileMetaData();

                                        if (longNamePending)
                                        {
                                            if (!string.IsNullOrEmpty(longName))
                                                fileMetaData.m_Name = longName;
                                            else
                                            {
                                                fileMetaData.m_Name = System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileName, 0, 8).Replace("-", "")));
                                                fileMetaData.m_Name += System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileExtension, 0, 3).Replace("-", "")));
                                            }

                                            longName = null;
                                            longNamePending = false;
                                        }
                                        else
                                        {
                                            fileMetaData.m_Name = System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileName, 0, 8).Replace("-", "")));
                                            fileMetaData.m_Name = fileMetaData.m_Name + "." + System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileExtension, 0, 3).Replace("-", "")));
                                        }


                                        fileMetaData.m_Size = objstructFATShortEntry.SizeOfFile;
                                        fileMetaData.m_Name = removeInvalidChar(fileMetaData.m_Name);
                                        fileMetaData.m_CreateDateTime = GetDateTime(objstructFATShortEntry.CreateDate, objstructFATShortEntry.CreateTime);
                                        fileMetaData.m_LastModifiedDateTime = GetDateTime(objstructFATShortEntry.ModifyDate, objstructFATShortEntry.ModifyTime);
                                        int index = fileMetaData.m_Name.LastIndexOf('.');
                                        if (index != -1)
                                            fileMetaData.m_Type = fileMetaData.m_Name.Substring((index + 1), (fileMetaData.m_Name.Length - index - 1));
                                        m_objMediater.fileorfld = true;
                                        m_objMediater.filefldname = fileMetaData.m_Name;
                                        // A file in a deleted folder is marked deleted even when
                                        // its own entry is intact.
                                        if (isParentDeleted)
                                        {
                                            m_objMediater.deletedchk = fileMetaData.m_Deleted = isParentDeleted;
                                        }
                                        else
                                        {
                                            m_objMediater.deletedchk = fileMetaData.m_Deleted;
                                        }
                                        try
                                        {
                                            uint clsNo = 0;
                                            if (objstructFATShortEntry.HighBit[0] != 0 || objstructFATShortEntry.HighBit[1] != 0)
                                            {
                                                clsNo = addHigherByteToStartCluster(objstructFATShortEntry.HighBit, objstructFATShortEntry.Location);
                                            }
                                            else
                                                clsNo = Convert.ToUInt32(objstructFATShortEntry.Location);

                                            // Deleted files, by first byte 0xE5 or by a deleted
                                            // parent, become rows only when deleted items are
                                            // shown. Both sequence columns hold the listing
                                            // directory's number, which links each row to its
                                            // folder node.
                                            if (((objstructFATShortEntry.FileName[0] == 0xE5)) || fileMetaData.m_Deleted == true)
                                            {
                                                if (m_objPartitionData.showDeletedItems == true)
                                                {
                                                    m_objdtFiles.Rows.Add(new object[13] { null,
                                                fileMetaData.m_Name,
                                                fileMetaData.m_Size,
                                                fileMetaData.m_Type,
                                                fileMetaData.m_CreateDateTime, 
                                                objSubDirectory.m_SequenceNo.ToString(), 
                                                fileMetaData.m_LastModifiedDateTime, 
                                                objSubDirectory.m_SequenceNo.ToString(), 
                                                objSubDirectory.m_ParentNode.FullPath, 
                                                true,clsNo.ToString(), m_objThreadParam.drive1,
                                                false});
                                                    m_objMediater.deletedchk = fileMetaData.m_Deleted = true;
                                                }
                                            }
                                            // Live files are always added. The two conditions
                                            // exclude each other, so at most one row is added per
                                            // entry.
                                            if ((objstructFATShortEntry.FileName[0] != 0xE5) && (fileMetaData.m_Deleted == false))
                                            {
                                                m_objdtFiles.Rows.Add(new object[13] { null, /*icon*/
                                            fileMetaData.m_Name, 
                                            fileMetaData.m_Size, 
                                            fileMetaData.m_Type,
                                            fileMetaData.m_CreateDateTime,
                                            objSubDirectory.m_SequenceNo.ToString(), 
                                            fileMetaData.m_LastModifiedDateTime, 
                                            objSubDirectory.m_SequenceNo.ToString(),
                                            objSubDirectory.m_ParentNode.FullPath, 
                                            false,clsNo.ToString(), m_objThreadParam.drive1,
                                            false});
                                                m_objMediater.deletedchk = fileMetaData.m_Deleted = false;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            m_objLogFile.Error("FATFileManager -> traverseSubDirectories() : " + ex.Message);
                                        }
                                        // fileFound is raised for every file entry reached here,
                                        // whether or not a row was added.
                                        if (fileFound != null)
                                            fileFound();
                                    }
                                    else //mark the record end
                                    {
                                        //no entries further
                                        READNEXTSECTOR = false;
                                    }
                                }
                                else //mark the record end
                                {
                                    // An entry that matches none of the branches, such as one with
                                    // no attribute bits at all, ends the listing of this
                                    // directory.
                                    READNEXTSECTOR = false;
                                }
                                #endregion
                                try
                                {
                                    System.Windows.Forms.Application.DoEvents();
                                }
                                catch (System.Exception ex)
                                {
                                    m_objLogFile.Error("Application.DoEvent() -> " + ex.Message);
                                }
                            }
                        }
                        readPtr += 32;//increment read cluster by 1 cluster

                        // The loop leaves at the end of the cluster or once READNEXTSECTOR is
                        // false; the outer loop then tests READNEXTSECTOR before reading the next
                        // cluster of the chain.
                        if (readPtr >= ((int)(BytePerSec * m_fat_boot_sector.SectorPerCluster)) || (READNEXTSECTOR == false))
                            break;
                    } while (!m_threadFlag);
                }
                else
                {
                    // A failed read returns false, which stops the caller's loop even when other
                    // directories are still queued.
                    return false;
                }
            }
            // True even when the directory's first entries were not '.' and '..', so the caller
            // moves on to the next queued directory.
            return true;
        }

        /// <summary>
        /// Function for Root Directory Entry Search
        /// </summary>
        /// <param name="p_ulDIROffset"></param>
        /// <param name="p_rootNode"></param>
        /// <param name="p_rootNodeSeqNo"></param>
        /// <param name="p_offsetForRootDirectoryEntry"></param>
        /// <returns></returns>
        private unsafe bool getDirectoryEntries(ulong p_ulDIROffset, TreeNode p_rootNode, string p_rootNodeSeqNo, string p_offsetForRootDirectoryEntry)
        {
            // Formatted scan only. Lists the directory cluster found at p_ulDIROffset, adds its
            // files under p_rootNode, an orphan node, and then lists every folder it queued
            // through traverse. Every file and folder is marked deleted.
            // p_offsetForRootDirectoryEntry is the derived base offset of cluster 2, used to turn
            // start clusters into byte offsets without the FAT.
            bool moreEntries = true;
            bool longNamePending = false;


            uint readPtr = 0;//to point to the read ptr
            int BytePerSec = BitConverter.ToInt16(m_fat_boot_sector.BytePerSector, 0);
            // One cluster is read, for example 512 * 8 = 4096 bytes, and the loop below walks it
            // 0x20 bytes at a time.
            uint BufferSize = (uint)BytePerSec * ((uint)Convert.ToUInt16(m_fat_boot_sector.SectorPerCluster));

            byte[] ReadBuff = null;
            //to read the contents of the root directory
            if (ReadFileData(out ReadBuff, p_ulDIROffset, BufferSize))
            {
                // Read to see if the entry mentioned is a Directory if yes then goto that directory      

                //String which composes of multiple different entry for one file
                string longName = null;
                NodeData objCurrnode = null;
                TreeNode tnNode = null;
                DirectoryTable objSubDirectory = null;

                // moreEntries becomes false at the end mark, at a failed '.' and '..' check, or at
                // an entry that matches no branch, and that ends the loop.
                for (; readPtr < BufferSize && (moreEntries && !m_threadFlag); readPtr += 0x20)
                {

                    fixed (byte* p = ReadBuff)
                    {
                        //to read 32 bytes from the buffer
                        IntPtr ptrtobuff = new IntPtr(p);
                        Marshal.Copy(ReadBuff, (int)readPtr, ptrtobuff, 0x20);
                        FATShortEntry objstructFATShortEntry = new FATShortEntry();

                        //to read 32 bytes from the buffer
                        objstructFATShortEntry = (FATShortEntry)Marshal.PtrToStructure(ptrtobuff, typeof(FATShortEntry));

                        // An entry starting with '.' is taken as the '.' entry: the next entry
                        // must start with two '.' bytes, and the one after it is the first entry
                        // listed, with readPtr left at its offset.
                        if (objstructFATShortEntry.FileName[0] == 0x2E)
                        {
                            readPtr += 0x20;
                            ptrtobuff = new IntPtr(p);

                            //to read 32 bytes from the buffer
                            Marshal.Copy(ReadBuff, (int)readPtr, ptrtobuff, 0x20);

                            objstructFATShortEntry = new FATShortEntry();

                            //to read 32 bytes from the buffer
                            objstructFATShortEntry = (FATShortEntry)Marshal.PtrToStructure(ptrtobuff, typeof(FATShortEntry));
                            readPtr += 0x20;
                            if (objstructFATShortEntry.FileName[0] != 0x2E || objstructFATShortEntry.FileName[1] != 0x2E)
                            {
                                moreEntries = false;
                            }
                            else
                            {
                                ptrtobuff = new IntPtr(p);

                                //to read 32 bytes from the buffer
                                Marshal.Copy(ReadBuff, (int)readPtr, ptrtobuff, 0x20);

                                objstructFATShortEntry = new FATShortEntry();

                                //to read 32 bytes from the buffer
                                objstructFATShortEntry = (FATShortEntry)Marshal.PtrToStructure(ptrtobuff, typeof(FATShortEntry));
                            }
                        }

                        if ((readPtr > m_objThreadParam.sizeofPartition) || ((objstructFATShortEntry.FileName[0] == 0 && objstructFATShortEntry.FileAttributes == 0)))
                        {
                            moreEntries = false;
                        }
                        else if (moreEntries)
                        {


                            #region SUB-DIRECTORY FOR REMOVABLE DRIVE
                            // A volume label becomes a node under the orphan node with the deleted
                            // image 7, and the parent of folders found after it; files here still
                            // go under p_rootNode.
                            if (((objstructFATShortEntry.FileAttributes & 0x08) == 0x08) && (objstructFATShortEntry.FileAttributes != 0x0F))
                            {
                                //change main table
                                objSubDirectory = new DirectoryTable();
                                string removableStorageNmae = System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileName, 0, 8).Replace("-", "") + BitConverter.ToString(objstructFATShortEntry.FileExtension, 0, 3).Replace("-", ""))) + "(" + m_objThreadParam.partitionName + ":)";
                                removableStorageNmae = removeInvalidChar(removableStorageNmae);

                                //for treeview
                                tnNode = new TreeNode(removableStorageNmae);
                                tnNode.ImageIndex = 7;
                                tnNode.SelectedImageIndex = 7;
                                objCurrnode = new NodeData();
                                objCurrnode.setNodeData(m_SequenceNo.ToString(), m_objdtFiles.TableName, true);
                                tnNode.Tag = objCurrnode;
                                m_objMediater.SetTreeView(tnNode, p_rootNode, m_objThreadParam.objPdata);
                                m_objMediater.fileorfld = false;
                                m_objMediater.filefldname = removableStorageNmae;
                                m_objMediater.deletedchk = false;
                                if (folderFound != null)
                                    if (!m_threadFlag)
                                        folderFound();

                                objSubDirectory.m_SequenceNo = m_SequenceNo;
                                objSubDirectory.m_ParentNode = tnNode;
                                m_SequenceNo++;
                            }
                            #endregion
                            #region FOLDER
                            else if (((objstructFATShortEntry.FileAttributes & 0x10) == 0x10)
                                && (objstructFATShortEntry.FileAttributes != 0x0F) && (objstructFATShortEntry.Location != 0))
                            {
                                // In a formatted scan every folder is shown deleted, with image 7
                                // and m_isDeleted set.
                                objSubDirectory = new DirectoryTable();
                                string strFolderName = null;
                                if (longNamePending)
                                {
                                    if (!string.IsNullOrEmpty(longName))
                                        strFolderName = longName;
                                    else
                                    {
                                        strFolderName = System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileName, 0, 8).Replace("-", "")));
                                        strFolderName += System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileExtension, 0, 3).Replace("-", "")));
                                    }

                                    longName = null;
                                    longNamePending = false;
                                }
                                else if (objstructFATShortEntry.FileExtension[0] != 0x20 || objstructFATShortEntry.FileExtension[1] != 0x20 || objstructFATShortEntry.FileExtension[2] != 0x20)
                                {
                                    strFolderName = System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileName, 0, 8).Replace("-", ""))) + "." + System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileExtension, 0, 3).Replace("-", "")));
                                }
                                else
                                {
                                    strFolderName = System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileName, 0, 8).Replace("-", "")));
                                    strFolderName += System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileExtension, 0, 3).Replace("-", "")));
                                }


                                TreeNode Dirnode = null;
                                strFolderName = removeInvalidChar(strFolderName);
                                Dirnode = new TreeNode(strFolderName);

                                //mark as deleted
                                Dirnode.ImageIndex = 7;
                                Dirnode.SelectedImageIndex = 7;
                                objSubDirectory.m_isDeleted = true;

                                objCurrnode = new NodeData();
                                objCurrnode.setNodeData(m_SequenceNo.ToString(), m_objdtFiles.TableName, true);
                                Dirnode.Tag = objCurrnode;
                                if (tnNode != null)
                                    m_objMediater.SetTreeView(Dirnode, tnNode, m_objThreadParam.objPdata);
                                else
                                    m_objMediater.SetTreeView(Dirnode, p_rootNode, m_objThreadParam.objPdata);
                                m_objMediater.fileorfld = false;
                                m_objMediater.filefldname = strFolderName;
                                m_objMediater.deletedchk = objSubDirectory.m_isDeleted;
                                if (folderFound != null)
                                    if (!m_threadFlag)
                                        folderFound();

                                objSubDirectory.m_SequenceNo = m_SequenceNo;
                                objSubDirectory.m_ParentNode = Dirnode;
                                uint ClsNo = 0;
                                if (objstructFATShortEntry.HighBit[0] != 0 || objstructFATShortEntry.HighBit[1] != 0)
                                {
                                    ClsNo = addHigherByteToStartCluster(objstructFATShortEntry.HighBit, objstructFATShortEntry.Location);
                                }
                                else
                                    ClsNo = Convert.ToUInt32(objstructFATShortEntry.Location);
                                // The start cluster and the base offset are stored instead of a
                                // cluster chain; traverse finds the folder from these two values.
                                objSubDirectory.m_StartCluster = ClsNo;

                                //to calculate the offset
                                ulong offset = getOffsetFromClusterNo(ClsNo, p_offsetForRootDirectoryEntry);
                                // The folder's own cluster offset, where its '.' entry lies, is
                                // recorded so the sector sweep skips it when it gets there.
                                // Example: base 1040384, cluster 5, 8 sectors of 512 bytes give
                                // 1040384 + 3 * 4096 = 1052672.
                                m_allDIRMarkers.Add(offset);
                                // Convert.ToUInt64 parses the decimal text the caller built from
                                // the base offset.
                                objSubDirectory.m_RootDirectoryOffset = Convert.ToUInt64(p_offsetForRootDirectoryEntry);


                                //to traverse all contents of sub dir
                                m_objSubDirectories.Enqueue(objSubDirectory);
                                m_SequenceNo++;

                            }
                            #endregion
                            #region LONG NAME ENTRY
                            else if (objstructFATShortEntry.FileAttributes == 0x0F)
                            {
                                longNamePending = true;
                                longName = GetFileName(ptrtobuff) + longName;
                            }
                            #endregion
                            #region NO LONG NAME ENTRY
                            else if ((objstructFATShortEntry.FileAttributes & 0x01) == 0x01
                                   || (objstructFATShortEntry.FileAttributes & 0x02) == 0x02
                                   || (objstructFATShortEntry.FileAttributes & 0x04) == 0x04
                                   || (objstructFATShortEntry.FileAttributes & 0x20) == 0x20)
                            {
                                // Files get a row with the deleted flag true in either branch; the
                                // orphan's sequence number fills both sequence columns and its
                                // path is the parent path.
                                FileMetaData fileMetaData = new FileMetaData();
                                if ((objstructFATShortEntry.FileAttributes & 0x08) != 0x08
                                    && (objstructFATShortEntry.FileAttributes & 0x10) != 0x10
                                    && (objstructFATShortEntry.FileAttributes != 0x0F))
                                {
                                    //to get the file attributes 
                                    if (longNamePending)
                                    {
                                        if (!string.IsNullOrEmpty(longName))
                                            fileMetaData.m_Name = longName;
                                        else
                                        {
                                            fileMetaData.m_Name = System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileName, 0, 8).Replace("-", "")));
                                            fileMetaData.m_Name += System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileExtension, 0, 3).Replace("-", "")));
                                        }

                                        longName = null;
                                        longNamePending = false;
                                    }
                                    else
                                    {
                                        fileMetaData.m_Name = System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileName, 0, 8).Replace("-", "")));
                                        fileMetaData.m_Name = fileMetaData.m_Name + "." + System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileExtension, 0, 3).Replace("-", "")));
                                    }
                                    fileMetaData.m_Size = objstructFATShortEntry.SizeOfFile;
                                    fileMetaData.m_Name = removeInvalidChar(fileMetaData.m_Name);
                                    fileMetaData.m_CreateDateTime = GetDateTime(objstructFATShortEntry.CreateDate, objstructFATShortEntry.CreateTime);
                                    fileMetaData.m_LastModifiedDateTime = GetDateTime(objstructFATShortEntry.ModifyDate, objstructFATShortEntry.ModifyTime);
                                    int index = fileMetaData.m_Name.LastIndexOf('.');
                                    if (index != -1)
                                        fileMetaData.m_Type = fileMetaData.m_Name.Substring((index + 1), (fileMetaData.m_Name.Length - index - 1));

                                    uint clsNo = 0;
                                    if (objstructFATShortEntry.HighBit[0] != 0 || objstructFATShortEntry.HighBit[1] != 0)
                                    {
                                        clsNo = addHigherByteToStartCluster(objstructFATShortEntry.HighBit, objstructFATShortEntry.Location);
                                    }
                                    else
                                        clsNo = Convert.ToUInt32(objstructFATShortEntry.Location);

                                    try
                                    {
                                        //to add the file details to the datatable
                                        if (m_objPartitionData.readasFormatted == true)
                                        {
                                            // The cluster column is written as "base:cluster",
                                            // which GetRootDirectoryOffset and
                                            // GetFileEntryClusterNo split apart again; for example
                                            // "1040384:7".
                                            m_objdtFiles.Rows.Add(new object[13] { null, /*icon*/
                                        fileMetaData.m_Name, 
                                        fileMetaData.m_Size, 
                                        fileMetaData.m_Type,
                                        fileMetaData.m_CreateDateTime,
                                        p_rootNodeSeqNo, 
                                        fileMetaData.m_LastModifiedDateTime, 
                                        p_rootNodeSeqNo, 
                                        p_rootNode.FullPath, 
                                        true,p_offsetForRootDirectoryEntry +":" + clsNo.ToString(), m_objThreadParam.drive1,
                                        false });
                                            m_objMediater.deletedchk = true;
                                        }
                                        else
                                        {
                                            // Without the formatted flag the cluster column holds
                                            // only the cluster number.
                                            m_objdtFiles.Rows.Add(new object[13] { null, /*icon*/
                                        fileMetaData.m_Name, 
                                        fileMetaData.m_Size, 
                                        fileMetaData.m_Type,
                                        fileMetaData.m_CreateDateTime,
                                        p_rootNodeSeqNo, 
                                        fileMetaData.m_LastModifiedDateTime, 
                                        p_rootNodeSeqNo, 
                                        p_rootNode.FullPath, 
                                        true, clsNo.ToString(),m_objThreadParam.drive1,
                                        false });
                                            m_objMediater.deletedchk = true;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        m_objLogFile.Error("FATFileManager -> getDirectoryEntries()" + ex.Message);
                                    }

                                    m_objMediater.fileorfld = true;
                                    m_objMediater.filefldname = fileMetaData.m_Name;
                                    // fileFound is raised for each file entry even when adding the
                                    // row threw and was logged.
                                    if (fileFound != null)
                                        fileFound();
                                }
                                else
                                {
                                    //mark end of entry
                                    moreEntries = false;
                                }
                            }
                            else
                            {
                                //mark end of entry
                                moreEntries = false;
                            }
                            #endregion
                            try
                            {
                                System.Windows.Forms.Application.DoEvents();
                            }
                            catch (System.Exception ex)
                            {
                                m_objLogFile.Error("Application.DoEvent() -> " + ex.Message);
                            }
                        }
                    }
                }//for end
                //traverse the queue, one sub-directory for each call
                while (traverse()) { }
            }
            else
            {
                m_objLogFile.Error("FAT File Manager -> getDirectoryEntries()-> read error.");
            }
            //dump memory
            m_objSubDirectories.Clear();
            // Always returns true; a failed read is only logged, and the queue is emptied either
            // way.
            return true;
        }

        /// <summary>
        /// to traverse the directory entry
        /// </summary>
        /// <returns></returns>
        private unsafe bool traverse()
        {
            // Lists one folder queued by getDirectoryEntries or by an earlier call, reading only
            // its first cluster at the base offset plus (start cluster - 2) times the cluster
            // size. It returns false, ending the caller's loop, when the queue is empty or the
            // folder's start cluster is 0; a read error is logged and still returns true, so the
            // next folder is tried.
            byte[] m_ReadBuff = null;
            bool READNEXTSECTOR = true;
            bool longNamePending = false;
            string longName = null;
            NodeData objCurrnode = new NodeData();

            DirectoryTable objSubDirectory = null;
            DirectoryTable objdirectoryChild = null;
            if (m_objSubDirectories.Count == 0)
                return false;

            objSubDirectory = (DirectoryTable)m_objSubDirectories.Dequeue();

            if (objSubDirectory == null)
                return false;
            // A start cluster of 0 stops the whole traversal; folders still queued are dropped by
            // the caller's Clear.
            if (objSubDirectory.m_StartCluster == 0)
                return false;
            //Get the relcitve for the root directory
            ulong offset = getOffsetFromClusterNo(objSubDirectory.m_StartCluster, objSubDirectory.m_RootDirectoryOffset.ToString());
            int BytePerSec = BitConverter.ToInt16(m_fat_boot_sector.BytePerSector, 0);
            uint BufferSize = (uint)BytePerSec * (uint)(Convert.ToUInt16(m_fat_boot_sector.SectorPerCluster));
            if (ReadFileData(out m_ReadBuff, offset, BufferSize))
            {
                // The same '.' and '..' check as in traverseSubDirectories guards the first entry;
                // later entries are copied to the front of the pinned buffer and read from there.
                for (uint readPtr = 0; readPtr < BufferSize && !m_threadFlag; readPtr += 0x20)
                {
                    fixed (byte* p = m_ReadBuff)
                    {

                        FATShortEntry objstructFATShortEntry = new FATShortEntry();
                        IntPtr ptrtobuff;
                        //to read 32 bytes from the buffer
                        if (readPtr == 0)
                        {
                            ptrtobuff = new IntPtr(p);

                            //to read 32 bytes from the buffer
                            Marshal.Copy(m_ReadBuff, (int)readPtr, ptrtobuff, 0x20);

                            //to read 32 bytes from the buffer
                            objstructFATShortEntry = (FATShortEntry)Marshal.PtrToStructure(ptrtobuff, typeof(FATShortEntry));
                            readPtr += 0x20;
                            if (objstructFATShortEntry.FileName[0] == 0x2E)
                            {
                                ptrtobuff = new IntPtr(p);

                                //to read 32 bytes from the buffer
                                Marshal.Copy(m_ReadBuff, (int)readPtr, ptrtobuff, 0x20);

                                objstructFATShortEntry = new FATShortEntry();

                                //to read 32 bytes from the buffer
                                objstructFATShortEntry = (FATShortEntry)Marshal.PtrToStructure(ptrtobuff, typeof(FATShortEntry));
                                readPtr += 0x20;
                                if (objstructFATShortEntry.FileName[0] != 0x2E || objstructFATShortEntry.FileName[1] != 0x2E)
                                {
                                    READNEXTSECTOR = false;
                                }
                                else
                                {
                                    ptrtobuff = new IntPtr(p);

                                    //to read 32 bytes from the buffer
                                    Marshal.Copy(m_ReadBuff, (int)readPtr, ptrtobuff, 0x20);

                                    objstructFATShortEntry = new FATShortEntry();

                                    //to read 32 bytes from the buffer
                                    objstructFATShortEntry = (FATShortEntry)Marshal.PtrToStructure(ptrtobuff, typeof(FATShortEntry));
                                }
                            }
                            else
                                READNEXTSECTOR = false;
                        }
                        else
                        {
                            ptrtobuff = new IntPtr(p);

                            //to read 32 bytes from the buffer
                            Marshal.Copy(m_ReadBuff, (int)readPtr, ptrtobuff, 0x20);

                            
                            //to read 32 bytes from the buffer
                            objstructFATShortEntry = (FATShortEntry)Marshal.PtrToStructure(ptrtobuff, typeof(FATShortEntry));
                        }
                        // Passing the partition size, or a zero name byte with zero attributes,
                        // ends the listing.
                        if ((readPtr > m_objThreadParam.sizeofPartition) || ((objstructFATShortEntry.FileName[0] == 0 && objstructFATShortEntry.FileAttributes == 0)))
                        {
                            READNEXTSECTOR = false;
                        }
                        else if (READNEXTSECTOR)
                        {
                            #region FOLDER
                            //to add the directory entry in to the queue
                            if (((objstructFATShortEntry.FileAttributes & 0x10) == 0x10) && (objstructFATShortEntry.FileAttributes != 0x0F) && (objstructFATShortEntry.Location != 0))
                            {
                                // Child folders are shown deleted, placed under the folder being
                                // listed and queued with the same base offset, which every folder
                                // of one orphan tree shares.
                                objdirectoryChild = new DirectoryTable();
                                string strFolderName = null;
                                if (longNamePending)
                                {
                                    if (!string.IsNullOrEmpty(longName))
                                        strFolderName = longName;
                                    else
                                    {
                                        strFolderName = System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileName, 0, 8).Replace("-", "")));
                                        strFolderName += System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileExtension, 0, 3).Replace("-", "")));
                                    }

                                    longName = null;
                                    longNamePending = false;
                                }
                                else if (objstructFATShortEntry.FileExtension[0] != 0x20 || objstructFATShortEntry.FileExtension[1] != 0x20 || objstructFATShortEntry.FileExtension[2] != 0x20)
                                {
                                    strFolderName = System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileName, 0, 8).Replace("-", ""))) + "." + System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileExtension, 0, 3).Replace("-", "")));
                                }
                                else
                                {
                                    strFolderName = System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileName, 0, 8).Replace("-", "")));
                                    strFolderName += System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileExtension, 0, 3).Replace("-", "")));
                                }

                                TreeNode Dirnode = null;
                                strFolderName = removeInvalidChar(strFolderName);
                                Dirnode = new TreeNode(strFolderName);
                                Dirnode.ImageIndex = 7;
                                Dirnode.SelectedImageIndex = 7;

                                objCurrnode = new NodeData();
                                objCurrnode.setNodeData(m_SequenceNo.ToString(), m_objdtFiles.TableName, true);
                                Dirnode.Tag = objCurrnode;
                                m_objMediater.SetTreeView(Dirnode, objSubDirectory.m_ParentNode, m_objThreadParam.objPdata);
                                m_objMediater.fileorfld = false;
                                m_objMediater.filefldname = strFolderName;
                                if (folderFound != null)
                                    if (!m_threadFlag)
                                        folderFound();

                                objdirectoryChild.m_SequenceNo = m_SequenceNo;
                                objdirectoryChild.m_ParentNode = Dirnode;
                                uint ClsNo = 0;
                                if (objstructFATShortEntry.HighBit[0] != 0 || objstructFATShortEntry.HighBit[1] != 0)
                                {
                                    ClsNo = addHigherByteToStartCluster(objstructFATShortEntry.HighBit, objstructFATShortEntry.Location);
                                }
                                else
                                    ClsNo = Convert.ToUInt32(objstructFATShortEntry.Location);
                                objdirectoryChild.m_StartCluster = ClsNo;
                                ulong offsetforstartcluster = getOffsetFromClusterNo(ClsNo, objSubDirectory.m_RootDirectoryOffset.ToString());
                                // Recording the child's cluster offset keeps the sector sweep from
                                // listing it again as a new orphan.
                                m_allDIRMarkers.Add(offsetforstartcluster);
                                objdirectoryChild.m_RootDirectoryOffset = objSubDirectory.m_RootDirectoryOffset;

                                //to traverse all contents of sub dir
                                m_objSubDirectories.Enqueue(objdirectoryChild);
                                m_SequenceNo++;
                            }

                            #endregion

                            #region LONGNAME ENTRY
                            //to check if it is file with longfilename
                            else if (objstructFATShortEntry.FileAttributes == 0x0F)
                            {
                                longNamePending = true;
                                longName = GetFileName(ptrtobuff) + longName;
                            }
                            #endregion
                            #region NO LONG NAME ENTRY
                            else if ((objstructFATShortEntry.FileAttributes & 0x01) == 0x01
                                   || (objstructFATShortEntry.FileAttributes & 0x02) == 0x02
                                   || (objstructFATShortEntry.FileAttributes & 0x04) == 0x04
                                   || (objstructFATShortEntry.FileAttributes & 0x20) == 0x20)
                            {
                                FileMetaData fileMetaData = new FileMetaData();
                                if ((objstructFATShortEntry.FileAttributes & 0x08) != 0x08
                                    && (objstructFATShortEntry.FileAttributes & 0x10) != 0x10
                                    && (objstructFATShortEntry.FileAttributes != 0x0F))
                                {
                                    //to get the file attributes 
                                    if (longNamePending)
                                    {
                                        if (!string.IsNullOrEmpty(longName))
                                            fileMetaData.m_Name = longName;
                                        else
                                        {
                                            fileMetaData.m_Name = System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileName, 0, 8).Replace("-", "")));
                                            fileMetaData.m_Name += System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileExtension, 0, 3).Replace("-", "")));
                                        }

                                        longName = null;
                                        longNamePending = false;
                                    }
                                    else
                                    {
                                        fileMetaData.m_Name = System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileName, 0, 8).Replace("-", "")));
                                        fileMetaData.m_Name = fileMetaData.m_Name + "." + System.Text.Encoding.ASCII.GetString(DllImportClass.StringToByteArray(BitConverter.ToString(objstructFATShortEntry.FileExtension, 0, 3).Replace("-", "")));
                                    }
                                    fileMetaData.m_Size = objstructFATShortEntry.SizeOfFile;
                                    fileMetaData.m_Name = removeInvalidChar(fileMetaData.m_Name);
                                    fileMetaData.m_CreateDateTime = GetDateTime(objstructFATShortEntry.CreateDate, objstructFATShortEntry.CreateTime);
                                    fileMetaData.m_LastModifiedDateTime = GetDateTime(objstructFATShortEntry.ModifyDate, objstructFATShortEntry.ModifyTime);
                                    int index = fileMetaData.m_Name.LastIndexOf('.');
                                    if (index != -1)
                                        fileMetaData.m_Type = fileMetaData.m_Name.Substring((index + 1), (fileMetaData.m_Name.Length - index - 1));

                                    m_objMediater.fileorfld = true;
                                    m_objMediater.filefldname = fileMetaData.m_Name;
                                    uint clsNo = 0;
                                    if (objstructFATShortEntry.HighBit[0] != 0 || objstructFATShortEntry.HighBit[1] != 0)
                                    {
                                        clsNo = addHigherByteToStartCluster(objstructFATShortEntry.HighBit, objstructFATShortEntry.Location);
                                    }
                                    else
                                        clsNo = Convert.ToUInt32(objstructFATShortEntry.Location);

                                    // Rows here always carry the deleted flag, "base:cluster" in
                                    // the cluster column, and the listing folder's sequence number
                                    // in both sequence columns.
                                    m_objdtFiles.Rows.Add(new object[13] { null,
                                    fileMetaData.m_Name, 
                                    fileMetaData.m_Size, 
                                    fileMetaData.m_Type,
                                    fileMetaData.m_CreateDateTime,
                                    objSubDirectory.m_SequenceNo.ToString(), 
                                    fileMetaData.m_LastModifiedDateTime, 
                                    objSubDirectory.m_SequenceNo.ToString(), 
                                    objSubDirectory.m_ParentNode.FullPath, 
                                    true,objSubDirectory.m_RootDirectoryOffset +":"+ clsNo.ToString(), m_objThreadParam.drive1,
                                    false});

                                    m_objMediater.filefldname = fileMetaData.m_Name;
                                    m_objMediater.deletedchk = true;
                                    if (fileFound != null)
                                        fileFound();

                                }
                                else
                                {
                                    //mark end of entry
                                    READNEXTSECTOR = false;
                                }
                            }
                            else
                            {
                                //mark end of entry
                                READNEXTSECTOR = false;
                            }
                            #endregion
                            try
                            {
                                System.Windows.Forms.Application.DoEvents();
                            }
                            catch (System.Exception ex)
                            {
                                m_objLogFile.Error("Application.DoEvent() -> " + ex.Message);
                            }
                        }
                    }
                }

            }
            else
            {
                m_objLogFile.Error("FATFileManager -> traverse() -> Read error");
            }

            return true;
        }

        /// <summary>
        /// to get the root directory offset
        /// </summary>
        /// <param name="p_clusterno"></param>
        /// <returns></returns>
        public string GetRootDirectoryOffset(string p_clusterno)
        {

            // Returns the text before the first ':' of a "base:cluster" value, so "1040384:7"
            // gives "1040384". A value without a colon makes IndexOf return -1, and Substring then
            // throws.
            int posOfColon = p_clusterno.IndexOf(":");

            return p_clusterno.Substring(0, posOfColon);
        }

        /// <summary>
        /// to get the file entry cluster no
        /// </summary>
        /// <param name="p_clusterno"></param>
        /// <returns></returns>
        public string GetFileEntryClusterNo(string p_clusterno)
        {

            // Returns the text after the first ':', so "1040384:7" gives "7"; without a colon
            // posOfColon is -1 and the whole string comes back.
            int posOfColon = p_clusterno.IndexOf(":");

            return p_clusterno.Substring(posOfColon + 1, p_clusterno.Length - posOfColon - 1);
        }
        /// <summary>
        /// to get the offset for the root directory
        /// </summary>
        /// <param name="p_offsetOfDotEntry"></param>
        /// <param name="p_clusterNoOfDotEntry"></param>
        /// <returns></returns>
        public ulong OffsetForRootDirectory(ulong p_offsetOfDotEntry, string p_clusterNoOfDotEntry)
        {
            // if the cluster no is zero then 
            ulong BytePerSec = BitConverter.ToUInt16(m_fat_boot_sector.BytePerSector, 0);

            // Works back from a '.' entry, which lies at the start of its own cluster, to where
            // cluster 2 would start: base = offset - (cluster - 2) * bytes per cluster. Example: a
            // '.' entry at 10485760 with cluster 12, 8 sectors per cluster and 512 bytes per
            // sector gives 10485760 - 10 * 4096 = 10444800.
            ulong SectorPerCluster = Convert.ToUInt16(m_fat_boot_sector.SectorPerCluster);
            ulong offsetForRootDirectory;
            // Cluster "0" returns the entry's own offset as the base; the test compares the exact
            // text "0".
            if (p_clusterNoOfDotEntry.Equals("0"))
            {
                 offsetForRootDirectory = p_offsetOfDotEntry;

             }

            else
                 offsetForRootDirectory = p_offsetOfDotEntry - (Convert.ToUInt64(p_clusterNoOfDotEntry) - 2) * BytePerSec * SectorPerCluster;

            return offsetForRootDirectory;
        }

        /// <summary>
        /// to read the contents of the fat table when read option is of formatted type
        /// </summary>
        /// <param name="p_objThreadParam"></param>
        private unsafe void ReadFomattedFATCompletely(object p_objThreadParam)
        {
            // Formatted scan, run on the worker thread: it ignores the FAT and sweeps the
            // partition from the data region offset in 64 KiB blocks, testing each 512-byte sector
            // for the start of a directory cluster or a FILE record. Each new directory becomes an
            // orphan folder listed through getDirectoryEntries, and FILE records go through
            // readmftinFAT under one shared orphan node.
            bool READNEXTSECTOR = true;
            bool m_ReadCount = true;
            // ReadBufferSize is the position inside the current block; starting it equal to
            // BufferSize forces a read on the first pass.
            uint ReadBufferSize = 65536;//buffer to read data every time
            uint BufferSize = 65536;
            byte[] ReadBuff = null;
            ulong bufferoffset = 0;
            // bytesread counts the sectors tested, 512 bytes each; together with bufferoffset, the
            // data region's distance from the partition start, it stops the sweep at the partition
            // size.
            ulong bytesread = 0;
            ulong ReadOffset = 0;
            short parentNode = 0;
            NodeData objCurrnode = null;


            TreeNode orphanNode = null;
            TreeNode tnNode = null;
            // The marker list is made here, before any listing, because getDirectoryEntries and
            // traverse add to it.
            m_allDIRMarkers = new ArrayList();
            m_TotalBytesRead = ReadBufferSize;


            m_objThreadParam = (ThreadData)p_objThreadParam;
            m_objMediater.objcurrPData = m_objThreadParam.objPdata;
            m_objMediater.threadFlag = false;
            m_objdtFiles = m_objThreadParam.datab;
            ReadOffset = m_objThreadParam.offset1;
            m_objThreadParam.objPdata.SizeofPartition = m_objThreadParam.sizeofPartition.ToString();
            // Example: a data region 1040384 bytes into a partition that starts at 1048576 gives
            // offset1 2088960 and bufferoffset 1040384.
            bufferoffset = m_objThreadParam.offset1 - Convert.ToUInt64(m_objPartitionData.partoffset);

            if (m_ReadCount)
            {
                startProgressBar();
                m_ReadCount = false;
            }
            //store the root node of file structure
            TreeNode rootNode = m_objThreadParam.rootNode;
            objCurrnode = new NodeData();
            objCurrnode.setNodeData("root", m_objdtFiles.TableName, true);
            rootNode.Tag = objCurrnode;

            objCurrnode = new NodeData();
            // The shared orphan node takes the next sequence number; the cast keeps it as a short
            // in parentNode, which readmftinFAT writes into its rows.
            objCurrnode.setNodeData((parentNode = (short)m_SequenceNo++).ToString(), m_objdtFiles.TableName, true);
            orphanNode = new TreeNode("orphan" + parentNode);
            orphanNode.ImageIndex = 7;
            orphanNode.SelectedImageIndex = 7;
            orphanNode.Tag = objCurrnode;
            m_objMediater.SetTreeView(orphanNode, rootNode, m_objThreadParam.objPdata);
            if (folderFound != null)
                if (!m_threadFlag)
                    folderFound();
            try
            {
                //begin traversal
                do
                {

                    // When the position reaches the block end, the next 64 KiB block is read and
                    // ReadOffset moves past it, so ReadOffset - BufferSize is the start of the
                    // block in memory.
                    if (ReadBufferSize == BufferSize)
                    {
                        //read 64 kb data
                        ReadFileData(out ReadBuff, ReadOffset, BufferSize);
                        // If the drive cannot be opened, ReadFileData still supplies a zero-filled
                        // buffer, which matches none of the tests below.
                        ReadBufferSize = 0;
                        ReadOffset += BufferSize;
                        if (!m_threadFlag)
                            m_objThreadParam.objPdata.pgCtrl.Invoke(new Progress.TotalBytesReadFAT(m_objThreadParam.objPdata.pgCtrl.TotalRead), this);
                    }

                    // Looser test: the first two entries both have a non-zero first byte and
                    // attribute byte (offset 0x0B). READNEXTSECTOR is never set back to true, so
                    // only the first sector of the sweep that passes this test is handled here.
                    // ReadBufferSize is at most 65024 at this point, so the highest index read,
                    // +43, stays inside the block.
                    if ((ReadBuff[ReadBufferSize] != 0 && ReadBuff[ReadBufferSize + 0xb] != 0 && ReadBuff[ReadBufferSize + 32] != 0 && ReadBuff[ReadBufferSize + 33] != 0 && ReadBuff[ReadBufferSize + 32 + 0xb] != 0))
                    {
                        if (READNEXTSECTOR == true)
                        {
                            READNEXTSECTOR = false;

                            // Byte offset of this sector on the drive, for example block start
                            // 2154496 plus position 1024 gives 2155520.
                            ulong Offsetofdotentry = ((ReadOffset - BufferSize) + ReadBufferSize);

                            fixed (byte* p = ReadBuff)
                            {
                                IntPtr ptrtobuff = new IntPtr(p);

                                //to read 32 bytes from the buffer
                                Marshal.Copy(ReadBuff, (int)ReadBufferSize, ptrtobuff, 32);


                                FATShortEntry objstructFATShortEntry = new FATShortEntry();

                                //to read 32 bytes from the buffer
                                objstructFATShortEntry = (FATShortEntry)Marshal.PtrToStructure(ptrtobuff, typeof(FATShortEntry));
                                if (objstructFATShortEntry.HighBit[0] != 0 || objstructFATShortEntry.HighBit[1] != 0)
                                {
                                    m_DotEntryClusterNoInFormatedsScan = addHigherByteToStartCluster(objstructFATShortEntry.HighBit, objstructFATShortEntry.Location).ToString();
                                }
                                else
                                    m_DotEntryClusterNoInFormatedsScan = Convert.ToUInt32(objstructFATShortEntry.Location).ToString();

                            }


                            // The base offset of cluster 2 is derived from this entry's offset and
                            // cluster number, and getDirectoryEntries uses it for every start
                            // cluster in this directory tree.
                            ulong offsetforrootdirectoryentry = OffsetForRootDirectory(Offsetofdotentry, m_DotEntryClusterNoInFormatedsScan);

                            // An offset already in the marker list was listed before, as a
                            // parent's sub-folder or earlier in the sweep, so it is not listed
                            // again.
                            if (!m_allDIRMarkers.Contains(Offsetofdotentry) && !m_threadFlag)
                            {
                                m_allDIRMarkers.Add(Offsetofdotentry);
                                TreeNode dirOrphanNode = CreateNewOrphanFolder(rootNode);

                                // CreateNewOrphanFolder has already moved m_SequenceNo on, so
                                // m_SequenceNo - 1 is the orphan's own number.
                                getDirectoryEntries(Offsetofdotentry, dirOrphanNode, (m_SequenceNo - 1).ToString(), offsetforrootdirectoryentry.ToString());
                            }
                        }
                    }


                    // Strict test: a '.' entry with the folder attribute 0x10 followed by a '..'
                    // entry with the same attribute. Every sector that starts this way is taken as
                    // the first sector of a directory cluster.
                    if (ReadBuff[ReadBufferSize] == 0x2e && ReadBuff[ReadBufferSize + 0xb] == 0x10 && ReadBuff[ReadBufferSize + 32] == 0x2e && ReadBuff[ReadBufferSize + 33] == 0x2e && ReadBuff[ReadBufferSize + 32 + 0xb] == 0x10)
                    {
                        ulong Offsetofdotentry = ((ReadOffset - BufferSize) + ReadBufferSize);
                        fixed (byte* p = ReadBuff)
                        {
                            IntPtr ptrtobuff = new IntPtr(p);

                            //to read 32 bytes from the buffer
                            Marshal.Copy(ReadBuff, (int)ReadBufferSize, ptrtobuff, 32);


                            FATShortEntry objstructFATShortEntry = new FATShortEntry();

                            //to read 32 bytes from the buffer
                            objstructFATShortEntry = (FATShortEntry)Marshal.PtrToStructure(ptrtobuff, typeof(FATShortEntry));
                            if (objstructFATShortEntry.HighBit[0] != 0 || objstructFATShortEntry.HighBit[1] != 0)
                            {
                                m_DotEntryClusterNoInFormatedsScan = addHigherByteToStartCluster(objstructFATShortEntry.HighBit, objstructFATShortEntry.Location).ToString();
                            }
                            else
                                m_DotEntryClusterNoInFormatedsScan = Convert.ToUInt32(objstructFATShortEntry.Location).ToString();
                        }


                        ulong offsetforrootdirectoryentry = OffsetForRootDirectory(Offsetofdotentry, m_DotEntryClusterNoInFormatedsScan);

                        if (!m_allDIRMarkers.Contains(Offsetofdotentry) && !m_threadFlag)
                        {
                            m_allDIRMarkers.Add(Offsetofdotentry);
                            TreeNode dirOrphanNode = CreateNewOrphanFolder(rootNode);

                            getDirectoryEntries(Offsetofdotentry, dirOrphanNode, (m_SequenceNo - 1).ToString(), offsetforrootdirectoryentry.ToString());
                        }
                    }
                    // A sector starting with the text FILE is passed to readmftinFAT, which reads
                    // the 1024 bytes there as one record and places what it finds under the shared
                    // orphan node.
                    if (ReadBuff[ReadBufferSize] == (byte)'F' && ReadBuff[ReadBufferSize + 1] == (byte)'I' && ReadBuff[ReadBufferSize + 2] == (byte)'L' && ReadBuff[ReadBufferSize + 3] == (byte)'E')
                    {

                        ulong mftoffset = ((ReadOffset - BufferSize) + ReadBufferSize);
                        readmftinFAT(mftoffset, m_objThreadParam.sizeofPartition, 8, m_objThreadParam, parentNode, orphanNode);
                    }

                    // Every sector is tested, 128 per block.
                    bytesread += 0x200;
                    ReadBufferSize += 512;//increment buffer by 512 bytes

                } while ((bytesread + bufferoffset) < m_objThreadParam.sizeofPartition && !m_threadFlag);

                m_objMediater.SetTreeView(orphanNode, rootNode, m_objThreadParam.objPdata);
            }
            catch (Exception ex)
            {
                m_objLogFile.Error("FATFileManager -> ReadFomattedFATCompletely() -> " + ex.Message);
            }

            // Cleanup runs whether the sweep ended, was stopped or threw: the progress bar stops,
            // the marker list and queue are emptied, and the counters are reset.
            stopProgresBar();
            //dump memory
            m_allDIRMarkers.Clear();
            m_objSubDirectories.Clear();

            m_SequenceNo = 1;//first record
            m_TotalBytesRead = 0;

        }
        /// <summary>
        /// Reads the 1024 bytes at p_offset as an NTFS FILE record and walks its attributes. The
        /// file-name attribute (0x30) gives the name, parent record number and times, and the data
        /// attribute (0x80) gives the size. Folders become tree nodes, and files become rows placed
        /// under p_rootNode with p_sSeqNo as their sequence number.
        /// </summary>
        private unsafe ulong readmftinFAT(ulong p_offset, ulong p_n64Len, byte p_clustersize, ThreadData p_objParam, short p_sSeqNo, TreeNode p_rootNode)
        {
            ThreadData objPart = p_objParam;
            ulong pos = p_offset;

            // A separate handle on objPart.drive1 is opened for this one record and closed at the
            // end.
            IntPtr imageh = DllImportClass.CreateFile(objPart.drive1, GENERIC_READ, FILE_SHARE_READ, IntPtr.Zero, OPEN_EXISTING, 0x20000000, IntPtr.Zero);

            NodeData objCurrnode = null;
            moveptrfrombegin(imageh, pos);
            byte[] buf = new byte[1024];
            ulong dwlen = 0;
            bool flag = false;
            RowObject objRow = null;
            TreeObject objtree = null;
            ulong RecordRead = 0;
            int dwreadbuff = 0;
            fixed (byte* p = buf)
            {
                int ptr = 0;
                //to read the contents of the file in buf

                ReadFile(imageh, p, 1024, &dwreadbuff, 0);
                NTFS_MFT_FILE objmft = new NTFS_MFT_FILE();

                // Only a buffer starting with FILE is parsed; otherwise nothing is added.
                if ((buf[ptr] == 'F') && (buf[ptr + 1] == 'I') && (buf[ptr + 2] == 'L') && (buf[ptr + 3] == 'E'))
                {
                    string filename = string.Empty;
                    IntPtr ptrtobuff = new IntPtr(p);
                    Marshal.Copy(buf, ptr, ptrtobuff, 84);

                    //copy all the data from the buff to mftrecord
                    objmft = (NTFS_MFT_FILE)Marshal.PtrToStructure(ptrtobuff, typeof(NTFS_MFT_FILE));

                    // isDeleted holds bit 0 of the record's wFlags.
                    bool isDeleted = Convert.ToBoolean(objmft.wFlags & 1);
                    ATTR_FILENAME objfilename = new ATTR_FILENAME();
                    // recordcount is the cursor into the record; it starts at the header's
                    // attribute offset.
                    uint recordcount = 0;
                    int counter = 0;
                    //to get the record pointer
                    recordcount = objmft.wAttribOffset;
                    objRow = null;
                    do
                    {

                        flag = false;
                        NTFS_ATTRIBUTE objNtfsAttribute = new NTFS_ATTRIBUTE();
                        // When bit 0 is clear and deleted items are not shown, the walk stops at
                        // once and the record adds nothing.
                        if (isDeleted == false
                            && (objPart.ShowDeletedItems == false))
                        {
                            break;
                        }
                        //copy bytes from buffer object NTFS_ATTRIBUTES
                        try
                        {
                            // The 64 bytes at the cursor are copied to the front of the pinned
                            // buffer for PtrToStructure; a cursor past the buffer makes the copy
                            // throw, which ends the walk.
                            Marshal.Copy(buf, ptr + Convert.ToInt16(recordcount), ptrtobuff, 64);
                        }
                        catch (Exception)
                        {
                            break;
                        }
                        objNtfsAttribute = (NTFS_ATTRIBUTE)Marshal.PtrToStructure(ptrtobuff, typeof(NTFS_ATTRIBUTE));

                        // For these types the 8 added here cancel the 8 taken off in the common
                        // step at the bottom, so the cursor moves by exactly dwFullLength.
                        if (objNtfsAttribute.dwType == 0x10)
                        {
                            recordcount += 8;
                        }
                        else if (objNtfsAttribute.dwType == 0x20)
                        {
                            recordcount += 8;
                        }
                        else if (objNtfsAttribute.dwType == 0x30)
                        {
                            // For the file-name attribute the cursor moves 24 bytes to the
                            // attribute body. The name length is the byte at body offset 0x40, and
                            // the copy takes the 0x42-byte body header plus two bytes per
                            // character, so 0x42 + 16 = 82 bytes for an 8-character name. Moving
                            // back by 0x10 afterwards leaves a net 8, which the common step
                            // cancels.
                            recordcount += 24;
                            objfilename = new ATTR_FILENAME();
                            byte filenamelength = buf[ptr + (long)(ulong)recordcount + 0x40];
                            try
                            {
                                Marshal.Copy(buf, ptr + Convert.ToInt16(recordcount), ptrtobuff, 0x42 + (filenamelength * 2));
                            }
                            catch (Exception)
                            {
                                break;
                            }

                            recordcount -= 0x10;
                            //copy bytes from buffer object ATTR_FILENAME
                            objfilename = (ATTR_FILENAME)Marshal.PtrToStructure(ptrtobuff, typeof(ATTR_FILENAME));

                            // unicode2ascii turns the UTF-16 name into a string, using
                            // chFileNameLength * 2 bytes.
                            filename = unicode2ascii(objfilename.wFilename, (objfilename.chFileNameLength * 2));

                            int index = filename.LastIndexOf('.');
                            string type = "";
                            string Parentdirno = objfilename.dwMftParentDir.ToString();
                            // When dwFlags shares a bit with GENERIC_ALL, the entry is handled as
                            // a folder; otherwise as a file.
                            if (Convert.ToBoolean(objfilename.dwFlags & GENERIC_ALL))
                            {
                                TreeNode mftnode;
                                DirectoryTable objSubDir = new DirectoryTable();
                                // Names containing '~' are skipped, for folders and files alike.
                                if (!filename.Contains("~"))
                                {
                                    if (filename.Equals("."))
                                    {
                                        mftnode = new TreeNode(m_partitionName);
                                    }
                                    else
                                    {
                                        mftnode = new TreeNode(filename);
                                    }
                                    // Node icons: with deleted items shown, a set bit 0 gives
                                    // folder images and a clear bit 0 gives red text and image 7;
                                    // with them hidden, a set bit 0 gives folder images.
                                    if (objPart.objPdata.showDeletedItems == true)
                                    {
                                        if (isDeleted == true)
                                        {
                                            if (filename.Equals("."))
                                            {
                                                mftnode.ImageIndex = 1;
                                                mftnode.SelectedImageIndex = 1;
                                            }
                                            else
                                            {
                                                mftnode.ImageIndex = 2;
                                                mftnode.SelectedImageIndex = 3;
                                            }
                                        }
                                        else
                                        {
                                            System.Drawing.Font Italic = new System.Drawing.Font("Verdana", 10, System.Drawing.FontStyle.Strikeout);
                                            mftnode.ForeColor = System.Drawing.Color.Red;
                                            mftnode.ImageIndex = 7;
                                            mftnode.SelectedImageIndex = 7;
                                        }
                                    }

                                    if ((isDeleted == true) && (objPart.objPdata.showDeletedItems == false))
                                    {
                                        if (filename.Equals("."))
                                        {
                                            mftnode.ImageIndex = 1;
                                            mftnode.SelectedImageIndex = 1;
                                        }
                                        else
                                        {
                                            mftnode.ImageIndex = 2;
                                            mftnode.SelectedImageIndex = 3;
                                        }

                                    }
                                    objCurrnode = new NodeData();
                                    // The node is tagged with the record's own number, which
                                    // MapSeqToPath later uses as the key for its children.
                                    objCurrnode.setNodeData(objmft.dwMFTRecNumber.ToString(), m_objdtFiles.TableName, true);
                                    mftnode.Tag = objCurrnode;
                                    objtree = new TreeObject(objfilename.dwMftParentDir.ToString(), mftnode);
                                    // A folder whose parent record is not yet mapped is only
                                    // buffered in BufferedFileFld as a TreeObject and gets no node
                                    // now.
                                    if (!MapSeqToPath.Contains(objfilename.dwMftParentDir.ToString()))
                                    {
                                        BufferedFileFld.Enqueue(objtree);
                                    }
                                    else
                                    {
                                        TreeNode p_ParentNode = (TreeNode)MapSeqToPath[objfilename.dwMftParentDir.ToString()];
                                        // A folder with a mapped parent is added under p_rootNode,
                                        // the orphan node, queued as a DirectoryTable, and mapped
                                        // by its own record number, so its children count as
                                        // placed.
                                        m_objMdter.SetTreeView(mftnode, p_rootNode, objPart.objPdata);
                                        m_objMdter.filefldname = filename;
                                        m_objMdter.fileorfld = false;
                                        objSubDir.m_SequenceNo = m_SequenceNo;
                                        objSubDir.m_ParentNode = p_rootNode;

                                        //to traverse all contents of sub dir


                                        m_objSubDirectories.Enqueue(objSubDir);
                                        if (isDeleted == true)
                                        {
                                            m_objMdter.deletedchk = !isDeleted;
                                        }

                                        if (!MapSeqToPath.Contains(objmft.dwMFTRecNumber.ToString()))
                                        {
                                            MapSeqToPath.Add(objmft.dwMFTRecNumber.ToString(), mftnode);
                                        }
                                        else if (objmft.dwMFTRecNumber.ToString() == "5")
                                        {

                                            // Record number 5 replaces an earlier mapping instead
                                            // of keeping the first one.
                                            MapSeqToPath[objmft.dwMFTRecNumber.ToString()] = mftnode;
                                        }
                                    }
                                }
                            }

                            //for file
                            else
                            {
                                try
                                {
                                    if (!filename.Contains("~"))
                                    {
                                        m_objMdter.fileorfld = true;
                                        m_objMdter.filefldname = filename;

                                        // Names starting with '$' get the type "System File";
                                        // others take the text after the last dot.
                                        if (filename.StartsWith("$"))
                                        {
                                            type = "System File";
                                        }
                                        else if (index != -1)
                                        {
                                            int nlen = filename.Length - index - 1;
                                            type = filename.Substring((index + 1), (nlen));
                                        }

                                        // The creation and modification times are Windows FILETIME
                                        // values, turned into local time by DateTime.FromFileTime.
                                        DateTime dtCreate = DateTime.FromFileTime((long)objfilename.n64Create);
                                        DateTime dtmodify = DateTime.FromFileTime((long)objfilename.n64Modify);

                                        // A resident attribute takes the size from dwLength; a
                                        // non-resident one takes it from n64RealSize.
                                        if (objNtfsAttribute.uchNonResFlag == 0)
                                        {
                                            //reading $mft
                                            if (filename == "$MFT" && mftread == false)
                                            {
                                                // The first three $MFT sightings set pgcount to the
                                                // number of 1024-byte records and map the $MFT's
                                                // parent record number to p_rootNode, so entries
                                                // with that parent count as placed. Hashtable.Add
                                                // throws on a repeated key, and the catch below logs
                                                // it.
                                                mftreadcnt++;
                                                if (mftreadcnt < 4)
                                                {
                                                    dwlen = Convert.ToUInt64(objNtfsAttribute.attr.resident.dwLength);
                                                    m_objMdter.pgcount = dwlen / 1024;
                                                    m_objMdter.objcurrPData = objPart.objPdata;
                                                    string Parentseqno = objfilename.dwMftParentDir.ToString();
                                                    MapSeqToPath.Add(Parentseqno, p_rootNode);
                                                }
                                            }
                                            if ((Convert.ToUInt64(objNtfsAttribute.attr.resident.dwLength) > 53687091200))
                                            {
                                                dwlen = Convert.ToUInt64(objNtfsAttribute.attr.resident.dwLength);
                                            }

                                            if (objPart.objPdata.showDeletedItems == true)
                                            {
                                                // Both branches build the same RowObject, passing
                                                // p_offset + RecordRead as the record's position.
                                                objRow = new RowObject(null, filename, Convert.ToUInt64(objNtfsAttribute.attr.resident.dwLength), type, dtCreate, objfilename.dwMftParentDir.ToString(), dtmodify, p_offset + RecordRead, Parentdirno, !isDeleted, objPart.ofset, objPart.drive1, true);
                                            }
                                            if (objPart.objPdata.showDeletedItems == false)
                                            {
                                                objRow = new RowObject(null, filename, Convert.ToUInt64(objNtfsAttribute.attr.resident.dwLength), type, dtCreate, objfilename.dwMftParentDir.ToString(), dtmodify, p_offset + RecordRead, Parentdirno, !isDeleted, objPart.ofset, objPart.drive1, true);
                                            }
                                        }
                                        else
                                        {
                                            if ((Convert.ToUInt64(objNtfsAttribute.attr.non_resident.n64AllocSize) > 53687091200))
                                            {
                                                dwlen = Convert.ToUInt64(objNtfsAttribute.attr.non_resident.n64AllocSize);
                                            }

                                            if (objPart.objPdata.showDeletedItems == true)
                                            {
                                                objRow = new RowObject(null, filename, Convert.ToUInt64(objNtfsAttribute.attr.non_resident.n64RealSize), type, dtCreate, objfilename.dwMftParentDir.ToString(), dtmodify, p_offset + RecordRead, Parentdirno, !isDeleted, objPart.ofset, objPart.drive1, true);
                                            }
                                            if (objPart.objPdata.showDeletedItems == false)
                                            {
                                                objRow = new RowObject(null, filename, Convert.ToUInt64(objNtfsAttribute.attr.non_resident.n64RealSize), type, dtCreate, objfilename.dwMftParentDir.ToString(), dtmodify, p_offset + RecordRead, Parentdirno, !isDeleted, objPart.ofset, objPart.drive1, true);
                                            }
                                            // For non-resident attributes every file met here adds
                                            // to mftreadcnt, not only $MFT.
                                            if (mftread == false)
                                            {
                                                mftreadcnt++;

                                                if (mftreadcnt < 4)
                                                {
                                                    if (filename == "$MFT")
                                                    {
                                                        dwlen = Convert.ToUInt64(objNtfsAttribute.attr.non_resident.n64AllocSize);
                                                        m_objMdter.pgcount = dwlen / 1024;
                                                        m_objMdter.objcurrPData = objPart.objPdata;
                                                        string Parentseqno = objfilename.dwMftParentDir.ToString();
                                                        MapSeqToPath.Add(Parentseqno, p_rootNode);
                                                    }
                                                }
                                            }//mftreadcnt
                                        }//non resident
                                        // flag marks that objRow holds a file to add after the
                                        // walk.
                                        flag = true;
                                        f_updateFolderEntry = false;
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    m_objLogFile.Error("Error Adding file " + filename + " -> " + ex.Message);
                                }
                            }//else file
                        }
                        else if (objNtfsAttribute.dwType == 0x40)
                        {
                            recordcount += 8;
                        }
                        else if (objNtfsAttribute.dwType == 0x50)
                        {
                            recordcount += 8;
                        }
                        else if (objNtfsAttribute.dwType == 0x60)
                        {
                            recordcount += 8;
                        }
                        else if (objNtfsAttribute.dwType == 0x70)
                        {
                            recordcount += 8;
                        }
                        else if ((objNtfsAttribute.dwType == 0x80) && (objfilename.wFilename != null))
                        {
                            try
                            {
                                // The data attribute runs only after a file-name attribute set
                                // wFilename; it rebuilds the row with the data attribute's size,
                                // taking the name from the earlier row when there is one.
                                filename = unicode2ascii(objfilename.wFilename, (objfilename.chFileNameLength * 2));
                                if (objRow != null)
                                {
                                    filename = objRow.file;
                                }
                                int index = filename.LastIndexOf('.');
                                string type = "";
                                string Parentdirno = objfilename.dwMftParentDir.ToString();

                                m_objMdter.fileorfld = true;
                                m_objMdter.filefldname = filename;
                                if (filename.StartsWith("$"))
                                {
                                    type = "System File";
                                }
                                else if (index != -1)
                                {
                                    int nlen = filename.Length - index - 1;
                                    type = filename.Substring((index + 1), (nlen));
                                }


                                DateTime dtCreate = DateTime.FromFileTime((long)objfilename.n64Create);
                                DateTime dtmodify = DateTime.FromFileTime((long)objfilename.n64Modify);
                                if (objNtfsAttribute.uchNonResFlag == 0)
                                {
                                    if (filename == "$MFT" && mftread == false)
                                    {
                                        mftreadcnt++;
                                        if (mftreadcnt < 4)
                                        {
                                            dwlen = Convert.ToUInt64(objNtfsAttribute.attr.resident.dwLength);
                                            m_objMdter.pgcount = dwlen / 1024;
                                            m_objMdter.objcurrPData = objPart.objPdata;
                                            string Parentseqno = objfilename.dwMftParentDir.ToString();
                                        }
                                    }
                                    if (objPart.objPdata.showDeletedItems == true)
                                    {
                                        if (isDeleted == true)
                                        {
                                            objRow = new RowObject(null, filename, Convert.ToUInt64(objNtfsAttribute.attr.resident.dwLength), type, dtCreate, objfilename.dwMftParentDir.ToString(), dtmodify, p_offset + RecordRead, Parentdirno, !isDeleted, objPart.ofset, objPart.drive1, true);
                                        }
                                        else
                                        {
                                            objRow = new RowObject(null, filename, Convert.ToUInt64(objNtfsAttribute.attr.resident.dwLength), type, dtCreate, objfilename.dwMftParentDir.ToString(), dtmodify, p_offset + RecordRead, Parentdirno, !isDeleted, objPart.ofset, objPart.drive1, true);
                                        }
                                    }
                                    if (objPart.objPdata.showDeletedItems == false)
                                    {
                                        if (isDeleted == true)
                                        {
                                            objRow = new RowObject(null, filename, Convert.ToUInt64(objNtfsAttribute.attr.resident.dwLength), type, dtCreate, objfilename.dwMftParentDir.ToString(), dtmodify, p_offset + RecordRead, Parentdirno, !isDeleted, objPart.ofset, objPart.drive1, true);
                                        }
                                        else
                                        {
                                            objRow = new RowObject(null, filename, Convert.ToUInt64(objNtfsAttribute.attr.resident.dwLength), type, dtCreate, objfilename.dwMftParentDir.ToString(), dtmodify, p_offset + RecordRead, Parentdirno, !isDeleted, objPart.ofset, objPart.drive1, true);
                                        }
                                    }

                                }
                                else
                                {
                                    if (objPart.objPdata.showDeletedItems == true)
                                    {
                                        if (isDeleted == true)
                                        {
                                            objRow = new RowObject(null, filename, Convert.ToUInt64(objNtfsAttribute.attr.non_resident.n64RealSize), type, dtCreate, objfilename.dwMftParentDir.ToString(), dtmodify, p_offset + RecordRead, Parentdirno, !isDeleted, objPart.ofset, objPart.drive1, true);
                                        }
                                        else
                                        {
                                            objRow = new RowObject(null, filename, Convert.ToUInt64(objNtfsAttribute.attr.non_resident.n64RealSize), type, dtCreate, objfilename.dwMftParentDir.ToString(), dtmodify, p_offset + RecordRead, Parentdirno, isDeleted, objPart.ofset, objPart.drive1, true);
                                        }
                                    }
                                    if (objPart.objPdata.showDeletedItems == false)
                                    {
                                        if (isDeleted == true)
                                        {
                                            objRow = new RowObject(null, filename, Convert.ToUInt64(objNtfsAttribute.attr.non_resident.n64RealSize), type, dtCreate, objfilename.dwMftParentDir.ToString(), dtmodify, p_offset + RecordRead, Parentdirno, !isDeleted, objPart.ofset, objPart.drive1, true);
                                        }
                                        else
                                        {
                                            objRow = new RowObject(null, filename, Convert.ToUInt64(objNtfsAttribute.attr.non_resident.n64RealSize), type, dtCreate, objfilename.dwMftParentDir.ToString(), dtmodify, p_offset + RecordRead, Parentdirno, isDeleted, objPart.ofset, objPart.drive1, true);
                                        }
                                    }
                                    if (filename == "$MFT" && mftread == false)//only for scanning the file.
                                    {
                                        mftreadcnt++;
                                        if (mftreadcnt < 4)
                                        {
                                            dwlen = Convert.ToUInt64(objNtfsAttribute.attr.non_resident.n64AllocSize);
                                            m_objMdter.pgcount = dwlen / 1024;
                                            m_objMdter.objcurrPData = objPart.objPdata;
                                            string Parentseqno = objfilename.dwMftParentDir.ToString();
                                        }
                                    }


                                }//end ndfflag
                                flag = true;
                                // After the data attribute the walk ends, so only the first data
                                // attribute is used.
                                break;
                            }
                            catch (Exception ex)
                            {
                                m_objLogFile.Error("NFTSFileManager -> readMFT()1 -> " + ex.StackTrace);
                            }
                        }
                        try
                        {
                            System.Windows.Forms.Application.DoEvents();
                        }
                        catch (System.Exception ex)
                        {
                            m_objLogFile.Error("Application.DoEvent() -> " + ex.Message);
                        }

                        // Common step: the cursor moves by the attribute's full length less 8,
                        // which the per-type additions above make up.
                        recordcount += objNtfsAttribute.dwFullLength - 0x08;

                        // The walk also ends after 15 attributes, or when the type or the cursor
                        // passes the bounds tested here.
                        if (objNtfsAttribute.dwType > 0x400 || recordcount > 0x384)
                        {

                            break;
                        }
                        counter++;
                    } while (counter < 15);

                    if (flag)
                    {

                        // A Hashtable indexer returns null for a missing key, so the else branch
                        // covers files whose parent record is unknown. Both branches add the same
                        // row under p_rootNode, and the unknown-parent case also queues the row in
                        // BufferedFileFld.
                        if (MapSeqToPath[objRow.Parentseqno] != null)
                        {

                            try
                            {
                                // every file whose folder is known, system file or not
                                m_objdtFiles.Rows.Add(new object[13] 
                                                    { 
                                                        null, /*icon*/
                                                        objRow.file, 
                                                        objRow.size, 
                                                        objRow.type,
                                                        objRow.cdate,
                                                        p_sSeqNo, 
                                                        objRow.mdate, 
                                                        objRow.fileindex, 
                                                        p_rootNode.FullPath,
                                                        objRow.deleted, 
                                                        objRow.offset, 
                                                        objRow.drive1, 
                                                        objRow.ntfsfat 
                                                    });
                                m_objMediater.fileorfld = true;
                                m_objMediater.filefldname = objRow.file;
                                m_objMediater.deletedchk = objRow.deleted;
                                if (fileFound != null)
                                    fileFound();
                            }
                            catch (Exception)
                            {
                                // If adding the row throws, the same row is tried once more and is
                                // also queued in BufferedFileFld.
                                m_objdtFiles.Rows.Add(new object[13] 
                                                        { 
                                                            null, /*icon*/
                                                            objRow.file,
                                                            objRow.size, 
                                                            objRow.type,
                                                            objRow.cdate, 
                                                            p_sSeqNo, 
                                                            objRow.mdate, 
                                                            objRow.fileindex, 
                                                            p_rootNode.FullPath,
                                                            objRow.deleted,
                                                            objRow.offset,
                                                            objRow.drive1,
                                                            objRow.ntfsfat
                                                        });
                                m_objMediater.fileorfld = true;
                                m_objMediater.filefldname = objRow.file;
                                m_objMediater.deletedchk = objRow.deleted;
                                if (fileFound != null)
                                    fileFound();
                                BufferedFileFld.Enqueue(objRow);
                            }
                        }
                        else
                        {
                            try
                            {
                                m_objdtFiles.Rows.Add(new object[13] 
                                                        { 
                                                            null, /*icon*/
                                                            objRow.file, 
                                                            objRow.size, 
                                                            objRow.type,
                                                            objRow.cdate, p_sSeqNo, 
                                                            objRow.mdate, 
                                                            objRow.fileindex,
                                                            p_rootNode.FullPath,
                                                            objRow.deleted,
                                                            objRow.offset, 
                                                            objRow.drive1,
                                                            objRow.ntfsfat 
                                                        });
                                m_objMediater.fileorfld = true;
                                m_objMediater.filefldname = objRow.file;
                                m_objMediater.deletedchk = objRow.deleted;
                                if (fileFound != null)
                                    fileFound();
                                BufferedFileFld.Enqueue(objRow);
                            }
                            catch (System.Exception ex)
                            {
                                m_objLogFile.Error("ntfsfilemanager -> readmft() -> " + ex.Message);
                            }
                        }
                    }//flag
                }//end imageptr
            }
            //close the file handle
            CloseHandle(imageh);
            return RecordRead;
        }
        /// <summary>
        /// method to create new orphan folder
        /// </summary>
        /// <returns>creates(returns) the orphan folder where the selected file/folder would be placed
        ///so that the browsing would be faster and there shouldnt be any problem as far as the 
        ///recovery is concerned
        ///</returns>
        private TreeNode CreateNewOrphanFolder(TreeNode p_ParentNode)
        {

            // Names the node "orphan" plus the current sequence number, adds it under p_ParentNode
            // with image 7, raises folderFound, and only then advances m_SequenceNo, so the caller
            // finds the orphan's number at m_SequenceNo - 1. Example: with m_SequenceNo 14 the
            // node is "orphan14", tagged 14, and m_SequenceNo becomes 15.
            string orpNodeName = "orphan" + m_SequenceNo;
            TreeNode orpNode = new TreeNode(orpNodeName);
            NodeData objNodeData = new NodeData();
            orpNode.ImageIndex = 7;
            orpNode.SelectedImageIndex = 7;

            objNodeData.setNodeData(m_SequenceNo.ToString(), m_objdtFiles.TableName, true);
            orpNode.Tag = objNodeData;

            m_objMediater.SetTreeView(orpNode, p_ParentNode, m_objThreadParam.objPdata);
            m_objMediater.fileorfld = false;
            if (folderFound != null)
                if (!m_threadFlag)
                    folderFound();
            m_SequenceNo++;
            return orpNode;
        }

        #region API Functions

        /// <summary>
        /// ReadFileData
        /// Function for Reading data from the location specified offset of the drive
        /// </summary>
        /// <param name="p_buffer"></param>
        /// <param name="p_offset"></param>
        /// <param name="p_readbytes"></param>
        /// <returns></returns>
        public unsafe bool ReadFileData(out byte[] p_buffer, ulong p_offset, ulong p_readbytes)
        {
            // The buffer is allocated before the drive is opened, so on any failure the caller
            // still gets p_readbytes zero bytes. Each call opens, positions, reads and closes its
            // own handle, so calls from different threads share no file position.
            p_buffer = new byte[p_readbytes];

            IntPtr drive = DllImportClass.CreateFile(m_driveName, GENERIC_READ, FILE_SHARE_READ, IntPtr.Zero, OPEN_EXISTING, 0x20000000, IntPtr.Zero);
            // Only a failed open returns false; after the read is attempted the method returns
            // true, whatever ReadFile transferred.
            if (drive.ToInt32() == (-1))
            {
                string strErr = new Win32Exception(Marshal.GetLastWin32Error()).Message;
                m_objLogFile.Error(" FATFileManager -> ReadFileData()-> " + strErr);
                return false;
            }

            int dwBytesRead = 0;

            try
            {
                //Move file pointer to the specified offset
               
                    moveptrfrombegin(drive, p_offset);
                
            }
            catch (System.Exception)
            {
                m_objLogFile.Error("FATFileManager -> ReadFileData -> Error while moving pointer to desired location");
            }
          
            // p_readbytes is cast to int for ReadFile.
            fixed (byte* p = p_buffer)
            {
                //reading file 
                ReadFile(drive, p, (int)p_readbytes, &dwBytesRead, 0);
            }
       
            //Close the file handle
            CloseHandle(drive);

            return true;
        }



        /// <summary>
        /// readFATTable
        /// for reading entire FAT tbale
        /// </summary>
        /// <param name="p_StartClusterNo"></param>
        /// <param name="p_ClusterChain"></param>
        /// <returns></returns>
        private bool readFATTable(uint p_StartClusterNo, out ArrayList p_ClusterChain)
        {
            // Follows a FAT32 cluster chain through m_FATbuffer, four bytes per cluster, starting
            // from p_StartClusterNo, which is always the first item. Example: FAT[5] = 6 and
            // FAT[6] = 0x0FFFFFFF give [5, 6].
            uint ptr = 0;
            p_ClusterChain = null;
            if (m_objPartitionData != null)
            {
                p_ClusterChain = new ArrayList();
                p_ClusterChain.Add(p_StartClusterNo);

                while (true)
                {
                    byte[] arr = new byte[4];
                    ptr = p_StartClusterNo * 4;

                    // Running past the FAT buffer returns false, but the chain built so far is
                    // still handed back, and the callers here use it either way.
                    if (ptr >= m_FATbuffer.Length)
                        return false; //ready

                    arr[0] = m_FATbuffer[ptr];
                    arr[1] = m_FATbuffer[ptr + 1];
                    arr[2] = m_FATbuffer[ptr + 2];
                    arr[3] = m_FATbuffer[ptr + 3];

                    // The 0x0FFFFFFF mask keeps the 28 bits that FAT32 uses for a cluster number.
                    uint value = BitConverter.ToUInt32(arr, 0) & 0x0FFFFFFF;
                    // an end-of-chain or bad-cluster mark ends the chain, and so does a cluster it already holds
                    if (value >= 0x0FFFFFF7 || p_ClusterChain.Contains(value))
                        break;

                    // A free entry (0) adds nothing and moves on to the entry of the next cluster
                    // number, so FAT[5] = 0, FAT[6] = 9 and an end mark in FAT[9] give [5, 9].
                    if (value != 0)
                    {
                        p_ClusterChain.Add(value);
                        p_StartClusterNo = value;
                    }
                    else
                    {
                        p_StartClusterNo++;
                    }
                }
            }
            else
            {
                // Without partition data the chain stays null, which ReadFATCompletely treats as
                // an empty root.
                return false;
            }
            return true;
        }

        /// <summary>
        /// get file offset in bytes from cluster no
        /// </summary>
        /// <param name="p_ClusterNo"></param>
        /// <param name="p_offsetForRootDirectoryEntry"></param>
        /// <returns></returns>
        private ulong getOffsetFromClusterNo(uint p_ClusterNo, string p_offsetForRootDirectoryEntry)
        {
            // Turns a cluster number into a byte offset on the drive. Clusters are numbered from 2
            // and the subtraction is unsigned, so callers pass 2 or more.
            ulong offset = 0;
            ulong BytePerSec = BitConverter.ToUInt16(m_fat_boot_sector.BytePerSector, 0);
            ulong SectorPerCluster = Convert.ToUInt16(m_fat_boot_sector.SectorPerCluster);


            if (m_objPartitionData.readasFormatted)
            {
                // Formatted: the base offset of cluster 2 comes as decimal text from the caller,
                // so base 1040384, cluster 7 and 8 sectors of 512 bytes give 1040384 + 5 * 4096 =
                // 1060864.
                offset = Convert.ToUInt64(p_offsetForRootDirectoryEntry) + ((p_ClusterNo - 0x0002) * SectorPerCluster * BytePerSec);
            }
            else
            {

                ulong ReservedSectorCount = Convert.ToUInt32(m_fat_boot_sector.ReservedSectorCount);
                ulong SectorPerFat = m_fat_boot_sector.SectorPerFAT;
                ulong NoOfFats = m_fat_boot_sector.NumberOfFATS;

                // Normal: partition offset plus reserved sectors, all FAT copies and the clusters
                // before this one, counted in sectors and multiplied by bytes per sector. Example:
                // 32 reserved, 1000 sectors per FAT, 2 FATs, 8 sectors per cluster, 512 bytes per
                // sector and cluster 5 give (32 + 2000 + 24) * 512 = 1052672 bytes past the
                // partition start.
                offset = Convert.ToUInt64(m_objPartitionData.m_PartitionInfo.partitionOffset) + ((ReservedSectorCount + (SectorPerFat * NoOfFats) + ((p_ClusterNo - 0x0002) * SectorPerCluster)) * BytePerSec);

            }//ends if formatted read

            return offset;
        }
       
        /// <summary>
        /// Handler for startProgressBar: passes the mediator's pgcount to StartPgBar on the
        /// partition data set at the start of the scan.
        /// </summary>
        public void StartProgressBar()
        {
            m_objMediater.objcurrPData.StartPgBar(m_objMediater.pgcount);
        }
        public void StopProgressBar()
        {
            try
            {
                // If closing the progress form throws, the dialog is enabled again instead.
                m_objMediater.objcurrPData.pgCtrl.closefrm(m_objMediater.objcurrPData);
            }
            catch (Exception)
            {
                m_objMediater.objcurrPData.enabledlg();
            }
        }

        public void updateDataTable()
        {
            // Handler for folderFound: refreshes the tree view from the mediator's root and
            // current nodes, then runs updatePgBar on the progress control's thread with the
            // fileorfld, filefldname and deletedchk values set just before the event.
            // Control.Invoke waits for it, so the scan thread cannot change those values during
            // the update.
            m_objMediater.objcurrPData.updateTreeView(m_objMediater.rootNode, m_objMediater.currentNode);
            m_objMediater.objcurrPData.pgCtrl.objFAT = this;
            m_objMediater.objcurrPData.pgCtrl.Invoke(new Progress.UpdatePgBar(m_objMediater.objcurrPData.pgCtrl.updatePgBar), new object[] { m_objMediater.fileorfld, m_objMediater.filefldname, m_objMediater.deletedchk, ShowDeletedItems });

        }

        public void updateCount()
        {
            try
            {
                // Handler for fileFound: the same progress update without refreshing the tree;
                // failures are logged so one bad update does not end the scan.
                m_objMediater.objcurrPData.pgCtrl.objFAT = this;
                m_objMediater.objcurrPData.pgCtrl.Invoke(new Progress.UpdatePgBar(m_objMediater.objcurrPData.pgCtrl.updatePgBar), new object[] { m_objMediater.fileorfld, m_objMediater.filefldname, m_objMediater.deletedchk, ShowDeletedItems });
            }
            catch (Exception ex)
            {
                m_objLogFile.Error("NTFSFileManager -> updateCount() -> " + ex.Message);
            }
        }

        public static void WorkerThreadHandler(object sender, UnhandledExceptionEventArgs args)
        {
            // ThreadAbortException is not logged; any other unhandled exception in the process is
            // logged with its message.
            if(!(args.ExceptionObject is System.Threading.ThreadAbortException))
            {
                Exception e = args.ExceptionObject as Exception;
                m_objLogFile.Error("Default Crash " + e.Message);
            }
        }

        #endregion

        public bool Stop(bool p_Flag)
        {
            if (p_Flag == true)
            {
                // With p_Flag true the user is asked first; only Yes sets m_threadFlag and stops
                // the progress bar, and the return value tells whether the scan was stopped. The
                // worker loops see the flag at their next entry or sector check.
                if (PrinoVex.Gadgets.Util.ShowAlert(DIALOGCAPTION, "Are you sure you want to stop the Recovery Process?", Choice.YESNO) == DialogResult.Yes)
                {
                    m_threadFlag = p_Flag;
                    stopProgresBar();
                    return true;
                }
                else
                    return false;
            }
            else
            {
                // With p_Flag false the scan is stopped without asking.
                m_threadFlag = true;
                stopProgresBar();
                return true;
            }

        }

        #endregion

    }
}
