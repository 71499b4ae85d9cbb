/*
 * Recovers files from FAT32 and NTFS partitions by reading the raw volume and writing the bytes
 * either to a temporary preview file or to an extraction path. For FAT, readFATTable fills
 * m_FATClusterList with the file's cluster chain. The previewUsingFATChain or saveUsingFATChain
 * methods then consume that list and clear it, and a contiguous read from the start cluster is
 * used when the chain is rejected. For NTFS, getEntry and getPreviewEntry read the boot sector to
 * set the cluster geometry, then call readmft, which decodes one record and either writes resident
 * bytes directly or fills m_NTFSDataRuns for ReadRaw. Each finished file raises the preview or
 * save event, and the shared static chthreadflag stops every loop that polls it.
 */
namespace PrinoVex.Recovery.NTFSPartition
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows.Forms;

    using log4net;
    using log4net.Config;

    using PrinoVex.Gadgets;

    internal class RecoverFileManager : DllImportClass
    {
        /// <summary>
        /// True only when the partition type string is exactly "FAT32 Partition". In getEntry it
        /// decides whether the boot sector is read at the partition offset itself or 512 bytes past
        /// it.
        /// </summary>
        private bool g_FATorNTFS;
        /// <summary>
        /// Set once readmft has seen a file name without "~". From then on, names containing "~" no
        /// longer overwrite fileName, and nothing in this class clears the flag again.
        /// </summary>
        private bool fileflag;
        /// <summary>
        /// When true, m_partName is opened directly and the boot sector is read without a seek.
        /// When false, m_driveName is opened and positioned using m_partoffset.
        /// </summary>
        private bool m_useWMI;
        /// <summary>
        /// Byte offset of the partition on the drive, parsed from the constructor's string. It
        /// stays 0 when parsing fails or when WMI mode skips parsing.
        /// </summary>
        private ulong m_partoffset;
        /// <summary>
        /// Sectors per cluster, taken from the NTFS boot sector by getEntry or getPreviewEntry.
        /// readmft uses it to turn data-run cluster counts into byte sizes and offsets.
        /// </summary>
        private byte m_clustersize;
        /// <summary>
        /// Bytes per sector from the same boot sector. It is used in DataRun sizes but not in their
        /// start offsets.
        /// </summary>
        private uint m_BytesPerSector;
        private string m_partName;
        private string m_driveName;
        private Thread m_ReadThread;
        private PartitionData m_partData;
        private MediaterClass m_objMediater;
        /// <summary>
        /// Boxed uint cluster numbers of the current FAT chain, whose first entry is always the
        /// requested start cluster. The ...UsingFATChain methods clear it after a successful write.
        /// </summary>
        private ArrayList m_FATClusterList;
        /// <summary>
        /// DataRun items decoded from the last non-resident data attribute. readmft clears it at
        /// the start of every call, and ReadRaw reads it.
        /// </summary>
        private ArrayList m_NTFSDataRuns;
        public string t_Path;
        public ulong fileindex;
        /// <summary>
        /// Process-wide stop flag shared by every instance. Once it is true, readmft does nothing,
        /// and the save loops and the attribute walk stop at their next check.
        /// </summary>
        public static bool chthreadflag;
        private FileFldFound previewHandler;
        private FileFldFound saveHandler;
        private FileFldFound checkThreadHandler;
        /// <summary>
        /// Static, so the single stopPrg event spans all instances. registerEvents adds one handler
        /// per constructed manager, and the delegate keeps each of those managers reachable.
        /// </summary>
        private static FileFldFound stopPrgHandler;
        /// <summary>
        /// Static log4net logger, created in the static constructor and used by every instance and
        /// by the static crash handler.
        /// </summary>
        public static ILog m_objLogFile;
        public delegate void FileFldFound();
        /// <summary>
        /// The custom accessors store handlers in the private previewHandler field, which lets the
        /// class invoke that field directly after writing a temp file.
        /// </summary>
        public event FileFldFound preview
        {
            add
            {
                this.previewHandler += value;
            }
            remove
            {
                this.previewHandler -= value;
            }
        }

        /// <summary>
        /// Backed by saveHandler. It is raised after each extracted file so the progress view can
        /// step forward.
        /// </summary>
        public event FileFldFound save
        {
            add
            {
                this.saveHandler += value;
            }
            remove
            {
                this.saveHandler -= value;
            }
        }

        /// <summary>
        /// Backed by checkThreadHandler. registerEvents subscribes checkThreadPool to it, and
        /// nothing in this class raises it.
        /// </summary>
        public event FileFldFound chckThreadEvent
        {
            add
            {
                this.checkThreadHandler += value;
            }
            remove
            {
                this.checkThreadHandler -= value;
            }
        }

        /// <summary>
        /// Static event backed by stopPrgHandler. checkThreadPool raises it once chthreadflag turns
        /// true, which calls every instance's RecoverFileManager_stopPrg.
        /// </summary>
        public static event FileFldFound stopPrg
        {
            add
            {
                stopPrgHandler += value;
            }
            remove
            {
                stopPrgHandler -= value;
            }
        }

        /// <summary>
        /// Parameterless constructor: it leaves the mediator, the partition data and m_NTFSDataRuns
        /// null. Only the static members, such as stopevent or the events, can be used on such an
        /// instance.
        /// </summary>
        public RecoverFileManager()
        {
        }
        
        /// <summary>
        /// p_obj must be either a PartitionData or a FrmSearch; the partition data is then taken
        /// directly or from the search form. p_ofset is the partition byte offset as text and is
        /// only parsed when p_useWMI is false.
        /// </summary>
        public RecoverFileManager(string p_partName, string p_driveName, ulong p_fileindex, bool p_useWMI, object p_obj, string p_ofset, bool p_chFat)
        {
            this.m_objMediater = new MediaterClass();
            // Loads the log4net configuration from the application configuration again each time a
            // manager is built.
            XmlConfigurator.Configure();
            // one handler for the process, however many managers are made
            AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(WorkerThreadHandler);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(WorkerThreadHandler);
            // Must run before any preview or save, because the write methods invoke previewHandler
            // and saveHandler, and readmft calls previewHandler without a null check.
            this.registerEvents();
            if (p_chFat)
            {
                this.fileindex = p_fileindex;
            }
            else
            {
                this.fileindex = p_fileindex;
            }
            this.m_partName = p_partName;
            this.m_driveName = p_driveName;
            this.m_useWMI = p_useWMI;
            if (!p_useWMI)
            {
                try
                {
                    // ulong.Parse throws on null, empty or non-numeric text. The catch then leaves
                    // the offset at 0, which getEntry treats as "read the boot sector at the very
                    // start".
                    this.m_partoffset = ulong.Parse(p_ofset);
                }
                catch (Exception)
                {
                    this.m_partoffset = 0;
                }
            }
            // The match is a substring test on the runtime type name. Any other object is cast to
            // FrmSearch, and that cast throws InvalidCastException if p_obj is not one.
            if (p_obj.GetType().ToString().Contains("PartitionData"))
            {
                this.m_partData = (PartitionData)p_obj;
                this.m_objMediater.objcurrPData = (PartitionData)p_obj;
            }
            else
            {
                this.m_objMediater.objSearch = (FrmSearch)p_obj;
                this.m_partData = this.m_objMediater.objSearch.m_objPartData;
            }
            // This is an exact string compare, so every other partition type string falls into the
            // NTFS handling.
            if (this.m_partData.m_PartitionInfo.partitionType.Equals("FAT32 Partition"))
            {
                this.g_FATorNTFS = true;
            }
            else
            {
                this.g_FATorNTFS = false;
            }
            // Allocated here so readmft can Clear it on the first call. The FAT cluster list, by
            // contrast, is created lazily in readFATTable.
            this.m_NTFSDataRuns = new ArrayList();
        }

        /// <summary>
        /// Wires the instance's own handlers to the events. Because stopPrgHandler is static, every
        /// new manager adds one more subscriber to it.
        /// </summary>
        private void registerEvents()
        {
            this.saveHandler += new FileFldFound(this.saveFile);
            this.previewHandler += new FileFldFound(this.previewFile);
            this.checkThreadHandler += new FileFldFound(this.checkThreadPool);
            stopPrgHandler += new FileFldFound(this.RecoverFileManager_stopPrg);
        }

        /// <summary>
        /// Process-wide last-chance logger for unhandled exceptions. Thread aborts are skipped, and
        /// every other exception object is logged by its message.
        /// </summary>
        private static void WorkerThreadHandler(object sender, UnhandledExceptionEventArgs args)
        {
            if (!(args.ExceptionObject is ThreadAbortException))
            {
                Exception p_objErr = args.ExceptionObject as Exception;
                m_objLogFile.Error("Default Crash " + p_objErr.Message);
            }
        }
        
        /// <summary>
        /// Walks the FAT32 chain from p_StartClusterNo in the in-memory m_FATClusterList. Example:
        /// start 5, the entry at bytes 20..23 holds 6, and 6's entry is an end marker, giving the
        /// list [5, 6]. It returns false only when there is no partition data, and true otherwise
        /// even if the chain is short.
        /// </summary>
        private bool readFATTable(uint p_StartClusterNo, ulong p_size)
        {
            uint offset = 0;
            if (this.m_FATClusterList != null)
            {
                this.m_FATClusterList.Clear();
            }
            if (this.m_partData != null)
            {
                this.m_FATClusterList = new ArrayList();
                this.m_FATClusterList.Add(p_StartClusterNo);
                
                // With no FAT buffer loaded the list holds only the start cluster. For a file
                // larger than one cluster the chain writers reject it, so the caller falls back to
                // a contiguous read.
                if (this.m_partData.m_objFAT.m_FATbuffer == null)
                {
                    return true;
                }
                // Example: a 512-byte sector with 8 sectors per cluster gives 4096 bytes per
                // cluster.
                ulong bytesPerCluster = (ulong)BitConverter.ToInt16(this.m_partData.m_objFAT.m_fat_boot_sector.BytePerSector, 0) * this.m_partData.m_objFAT.m_fat_boot_sector.SectorPerCluster;
                // Stops once the collected clusters cover p_size, or when the 4-byte entry would
                // run past the FAT buffer. Example: p_size 10000 with 4096-byte clusters loops
                // while count*4096 < 10000, so it ends at 3 clusters (12288 bytes).
                while (((ulong)this.m_FATClusterList.Count * bytesPerCluster < p_size) && ((ulong)p_StartClusterNo * 4 + 3 < (ulong)this.m_partData.m_objFAT.m_FATbuffer.Length))
                {
                    // Each FAT32 entry is 4 little-endian bytes, so cluster n's entry starts at
                    // byte n*4 of the table.
                    offset = p_StartClusterNo * 4;
                    byte[] fatEntry = new byte[4];
                    fatEntry[0] = this.m_partData.m_objFAT.m_FATbuffer[offset];
                    fatEntry[1] = this.m_partData.m_objFAT.m_FATbuffer[offset + 1];
                    fatEntry[2] = this.m_partData.m_objFAT.m_FATbuffer[offset + 2];
                    fatEntry[3] = this.m_partData.m_objFAT.m_FATbuffer[offset + 3];
                    // Ends the chain on an end-of-chain value (low byte at least 0xF8, middle
                    // bytes 0xFF, low nibble of the top byte 0xF) or on an all-zero free entry.
                    // Neither value is added to the list.
                    if ((((fatEntry[0] >= 0xf8) && (fatEntry[1] == 0xff)) && ((fatEntry[2] == 0xff) && ((fatEntry[3] & 0x0f) == 0x0f))) || ((((fatEntry[0] == 0) && (fatEntry[1] == 0)) && ((fatEntry[2] == 0) && (fatEntry[3] == 0)))))
                    {
                        break;
                    }
                    // The whole 32-bit value, including the top four bits, is stored as the next
                    // cluster number and used as the next table index.
                    uint nextCluster = BitConverter.ToUInt32(fatEntry, 0);
                    this.m_FATClusterList.Add(nextCluster);
                    p_StartClusterNo = nextCluster;
                }
            }
            else
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Writes the chain built by readFATTable into the temp preview file, then raises preview
        /// and clears the list. It returns false without creating a file when the list is empty,
        /// too short for p_size, or does not start at p_StartClusterNo, so previewFatFile can fall
        /// back to a contiguous read.
        /// </summary>
        unsafe private bool previewUsingFATChain(string p_FileName, uint p_StartClusterNo, ulong p_size)
        {
            IntPtr handle;
            string directoryName = Application.StartupPath.ToString() + @"\temp\sys_hdd_rec\tempery.prinovex.files.";
            int bytesPerSector = BitConverter.ToInt16(this.m_partData.m_objFAT.m_fat_boot_sector.BytePerSector, 0);
            uint bytesPerCluster = (uint)(bytesPerSector * Convert.ToInt32(this.m_partData.m_objFAT.m_fat_boot_sector.SectorPerCluster));
            if (this.m_FATClusterList.Count == 0)
            {
                return false;
            }
            // A single-cluster list for a file larger than one cluster means the chain could not
            // be followed; for example, the FAT buffer is missing or the first entry was free.
            if ((this.m_FATClusterList.Count == 1) && (p_size > bytesPerCluster))
            {
                return false;
            }
            if (((ulong)(this.m_FATClusterList.Count * bytesPerCluster)) < p_size)
            {
                return false;
            }
            if (((uint)this.m_FATClusterList[0]) != p_StartClusterNo)
            {
                return false;
            }
            if (this.m_partData.m_objFAT.m_FATbuffer == null)
            {
                return false;
            }
            byte[] p_buffer;
            int clusterIndex = 0;
            int p_nobytes = 0;
            ulong bytesThroughCluster = bytesPerCluster;
            // Creation disposition 2 creates or overwrites the file, so an earlier temp file with
            // the same name is replaced.
            handle = CreateFile(directoryName + p_FileName, GENERIC_WRITE, 2, IntPtr.Zero, 2, 0, IntPtr.Zero);
            // previewFile later opens the path stored here when previewHandler fires.
            this.m_objMediater.tempfilename = directoryName+p_FileName;
            uint cluster;
            
            uint reservedSectors = Convert.ToUInt32(this.m_partData.m_objFAT.m_fat_boot_sector.ReservedSectorCount);
            uint sectorsPerFat = this.m_partData.m_objFAT.m_fat_boot_sector.SectorPerFAT;
            uint numberOfFats = Convert.ToUInt32(this.m_partData.m_objFAT.m_fat_boot_sector.NumberOfFATS);
            for (; clusterIndex < this.m_FATClusterList.Count; clusterIndex++)
            {
                ulong diskOffset = 0;
                cluster = (uint)this.m_FATClusterList[clusterIndex];
                // Data cluster address: partition offset + (reserved + FATs*sectorsPerFAT +
                // (cluster-2)*sectorsPerCluster) * bytesPerSector. Example: 32 reserved, 2 FATs of
                // 1000 sectors, 8 sectors per cluster, 512-byte sectors and cluster 5 give (32 +
                // 2000 + 24) * 512 = 1052672 bytes past the partition start.
                diskOffset = Convert.ToUInt64(this.m_partData.m_PartitionInfo.partitionOffset) + (reservedSectors + (sectorsPerFat * numberOfFats) + (cluster - 2) * Convert.ToUInt64(this.m_partData.m_objFAT.m_fat_boot_sector.SectorPerCluster)) * ((ulong) bytesPerSector);
                // When a cluster read fails nothing is written for it and bytesThroughCluster does
                // not advance.
                if (this.ReadFileData(out p_buffer, diskOffset, bytesPerCluster))
                {
                    fixed (byte* numRef = p_buffer)
                    {
                        // bytesThroughCluster is the total after this cluster. Example: p_size
                        // 10000 with 4096-byte clusters writes 4096, then 4096, then at 12288 >
                        // 10000 writes 10000 - 8192 = 1808 bytes and stops.
                        if (bytesThroughCluster <= p_size)
                        {
                            WriteFile(handle, numRef, (int)bytesPerCluster, &p_nobytes, 0);
                            bytesThroughCluster += bytesPerCluster;
                        }
                        else
                        {
                            int remainingBytes = (int)(p_size - (bytesThroughCluster - bytesPerCluster));
                            WriteFile(handle, numRef, remainingBytes, &p_nobytes, 0);
                            break;
                        }
                    }
                }
            }
            CloseHandle(handle);
            if (this.previewHandler != null)
            {
                this.previewHandler();
            }
            // Cleared after use, so the next preview or save starts from an empty chain.
            this.m_FATClusterList.Clear();
            return true;
        }
        
        /// <summary>
        /// Opens m_driveName for reading on every call, seeks with moveptr, reads p_readbytes into
        /// a new buffer and closes the handle. On an open failure it logs, alerts and returns false
        /// with the zeroed buffer. On an exception it returns false with null. A short read still
        /// returns true, with the unread tail left zero.
        /// </summary>
        unsafe public bool ReadFileData(out byte[] p_buffer, ulong offset, uint p_readbytes)
        {
            try
            {
                p_buffer = new byte[p_readbytes];
                IntPtr handle = CreateFile(this.m_driveName, GENERIC_READ, FILE_SHARE_READ, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
                if (handle.ToInt32() == -1)
                {
                    string msg = new Win32Exception(Marshal.GetLastWin32Error()).Message;
                    m_objLogFile.Error(" RecoverFileManager -> previewFatFile()-> " + msg);
                    Util.ShowAlert(DIALOGCAPTION, msg + ".");
                    return false;
                }
                int p_nobytes = 0;
                moveptr(handle, offset);
                fixed (byte* numRef = p_buffer)
                {
                    ReadFile(handle, numRef, (int)p_readbytes, &p_nobytes, 0);
                }
                CloseHandle(handle);
            }
            catch (Exception e)
            {
                m_objLogFile.Error("RecoverFileManager -> ReadFileData" + e.Message);
                p_buffer = null;
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Returns the text after the first colon. Example: "1048576:5" gives "5". Without a colon
        /// IndexOf is -1, so the whole string is returned.
        /// </summary>
        public string GetFileEntryClusterNo(string p_clusterno)
        {
            int posOfColon = p_clusterno.IndexOf(":");
            return p_clusterno.Substring(posOfColon + 1, p_clusterno.Length - (posOfColon + 1));
        }
        
        /// <summary>
        /// Returns the text before the first colon. Example: "1048576:5" gives "1048576". Without a
        /// colon Substring(0, -1) throws ArgumentOutOfRangeException.
        /// </summary>
        public string GetRootDirectoryOffset(string p_clusterno)
        {
            int posOfColon = p_clusterno.IndexOf(":");
            return p_clusterno.Substring(0, posOfColon);
        }

        /// <summary>
        /// Builds a temp preview copy of a FAT file. The FAT chain is tried first. An existing temp
        /// file with the same name is reused next. Otherwise the file is read as consecutive
        /// clusters from its start cluster. It returns true without any file or event when p_size
        /// is 0.
        /// </summary>
        unsafe internal bool previewFatFile(string p_FileName, uint p_StartClusterNo, ulong p_size)
        {
            IntPtr handle;
            int bytesWritten = 0;
            ulong bytesThroughCluster = 0;
            byte[] clusterBuffer = null;
            // The replacement applies to ".EML" and ".eml" anywhere in the name, not only at the
            // end, and the same name is later used by previewFile.
            p_FileName = p_FileName.Replace(".EML", ".mht");
            p_FileName = p_FileName.Replace(".eml", ".mht");
            
            // Names ending in .cpp, .css or .log get ".txt" appended, so "main.cpp" becomes
            // "main.cpp.txt". Mixed-case endings such as ".Cpp" are left alone.
            if (p_FileName.EndsWith(".CPP") || p_FileName.EndsWith(".cpp"))
            {
                p_FileName = p_FileName + ".txt";
            }
            if (p_FileName.EndsWith(".CSS") || p_FileName.EndsWith(".css"))
            {
                p_FileName = p_FileName + ".txt";
            }
            if (p_FileName.EndsWith(".log") || p_FileName.EndsWith(".LOG"))
            {
                p_FileName = p_FileName + ".txt";
            }
            string path = Application.StartupPath.ToString() + @"\temp\sys_hdd_rec\tempery.prinovex.files.";
            this.m_objMediater.tempfilename = path + p_FileName;
            // Must run before previewUsingFATChain, which reads only m_FATClusterList and never
            // walks the FAT itself.
            if (!this.readFATTable(p_StartClusterNo, p_size))
            {
                return false;
            }
            if (p_size == 0)
            {
                return true;
            }
            if (this.previewUsingFATChain(p_FileName, p_StartClusterNo, p_size))
            {
                return true;
            }
            // Reached only when the chain was rejected, and previewUsingFATChain creates no file
            // in that case, so a file found here is left over from an earlier preview and is shown
            // without rereading the disk.
            if (File.Exists(path + p_FileName))
            {
                if (this.previewHandler != null)
                {
                    this.previewHandler();
                }
                return true;
            }
            handle = CreateFile(path + p_FileName, GENERIC_WRITE, 2, IntPtr.Zero, 2, 0, IntPtr.Zero);
            if (handle.ToInt32() == -1)
            {
                string msg = new Win32Exception(Marshal.GetLastWin32Error()).Message;
                m_objLogFile.Error(" RecoverFileManager -> previewFatFile()-> " + msg);
                Util.ShowAlert(DIALOGCAPTION, msg + ".");
                return false;
            }
            ulong diskOffset = 0;
            uint reservedSectors = Convert.ToUInt32(this.m_partData.m_objFAT.m_fat_boot_sector.ReservedSectorCount);
            uint sectorsPerFat = this.m_partData.m_objFAT.m_fat_boot_sector.SectorPerFAT;
            uint numberOfFats = Convert.ToUInt32(this.m_partData.m_objFAT.m_fat_boot_sector.NumberOfFATS);
            int bytesPerSector = BitConverter.ToInt16(this.m_partData.m_objFAT.m_fat_boot_sector.BytePerSector, 0);
            uint bytesPerCluster = (uint)(bytesPerSector * Convert.ToInt32(this.m_partData.m_objFAT.m_fat_boot_sector.SectorPerCluster));
            bytesThroughCluster = bytesPerCluster;
            // The fallback assumes the file occupies consecutive clusters starting at
            // p_StartClusterNo, and uses the same data-region formula as the chain writer.
            diskOffset = Convert.ToUInt64(this.m_partData.m_PartitionInfo.partitionOffset) + (reservedSectors + (sectorsPerFat * numberOfFats) + (p_StartClusterNo - 2) * Convert.ToUInt64(this.m_partData.m_objFAT.m_fat_boot_sector.SectorPerCluster)) * (ulong)bytesPerSector;
            // Full clusters are written while the running total stays within p_size, then one more
            // cluster is read for the tail. Example: p_size 8192 with 4096-byte clusters writes
            // two full clusters, and the tail write is 8192 - 8192 = 0 bytes.
            while (bytesThroughCluster <= p_size)
            {
                this.ReadFileData(out clusterBuffer, diskOffset, bytesPerCluster);
                fixed (byte* numRef = clusterBuffer)
                {
                    WriteFile(handle, numRef, (int)bytesPerCluster, &bytesWritten, 0);
                }
                diskOffset += bytesPerCluster;
                bytesThroughCluster += bytesPerCluster;
            }
            this.ReadFileData(out clusterBuffer, diskOffset, bytesPerCluster);
            fixed (byte* numRef2 = clusterBuffer)
            {
                int remainingBytes = (int)(p_size - (bytesThroughCluster - bytesPerCluster));
                WriteFile(handle, numRef2, remainingBytes, &bytesWritten, 0);
            }
            CloseHandle(handle);
            if (this.previewHandler != null)
            {
                this.previewHandler();
            }
            return true;
        }
        
        /// <summary>
        /// Same flow as previewFatFile for entries whose location comes as "baseOffset:cluster"
        /// text. The contiguous fallback adds (cluster-2) clusters to that base instead of to the
        /// FAT data region. The chain attempt still uses the boot sector geometry of m_partData.
        /// </summary>
        unsafe internal bool previewFormatedFatFile(string p_FileName, string p_StartClusterNo, ulong p_size)
        {
            IntPtr handle;
            int p_nobytes = 0;
            ulong bytesThroughCluster = 0;
            byte[] clusterBuffer = null;
            p_FileName = p_FileName.Replace(".EML", ".mht");
            p_FileName = p_FileName.Replace(".eml", ".mht");
            if (p_FileName.EndsWith(".CPP") || p_FileName.EndsWith(".cpp"))
            {
                p_FileName +=  ".txt";
            }
            if (p_FileName.EndsWith(".CSS") || p_FileName.EndsWith(".css"))
            {
                p_FileName += ".txt";
            }
            if (p_FileName.EndsWith(".log") || p_FileName.EndsWith(".LOG"))
            {
                p_FileName += ".txt";
            }
            string rootDirectoryOffset = this.GetRootDirectoryOffset(p_StartClusterNo);
            string startCluster = this.GetFileEntryClusterNo(p_StartClusterNo);
            string path = Application.StartupPath.ToString() + @"\temp\sys_hdd_rec\tempery.prinovex.files." + p_FileName;
            this.m_objMediater.tempfilename = path;
            if (!this.readFATTable(Convert.ToUInt32(startCluster), p_size))
            {
                return false;
            }
            if (p_size == 0)
            {
                return true;
            }
            if (this.previewUsingFATChain(p_FileName, Convert.ToUInt32(startCluster), p_size))
            {
                return true;
            }
            if (File.Exists(path))
            {
                if (this.previewHandler != null)
                {
                    this.previewHandler();
                }
                return true;
            }
            handle = CreateFile(path, GENERIC_WRITE, 2, IntPtr.Zero, 2, 0, IntPtr.Zero);
            if (handle.ToInt32() == -1)
            {
                string msg = new Win32Exception(Marshal.GetLastWin32Error()).Message;
                m_objLogFile.Error(" RecoverFileManager -> previewFatFile()-> " + msg);
                Util.ShowAlert(DIALOGCAPTION, msg + ".");
                return false;
            }
            ulong diskOffset = 0;
            uint reservedSectors = Convert.ToUInt32(this.m_partData.m_objFAT.m_fat_boot_sector.ReservedSectorCount);
            uint sectorsPerFat = this.m_partData.m_objFAT.m_fat_boot_sector.SectorPerFAT;
            uint numberOfFats = Convert.ToUInt32(this.m_partData.m_objFAT.m_fat_boot_sector.NumberOfFATS);
            int bytesPerSector = BitConverter.ToInt16(this.m_partData.m_objFAT.m_fat_boot_sector.BytePerSector, 0);
            uint bytesPerCluster = (uint)(bytesPerSector * Convert.ToInt32(this.m_partData.m_objFAT.m_fat_boot_sector.SectorPerCluster));
            bytesThroughCluster = bytesPerCluster;
            // Example: "1048576:5" with 8 sectors per cluster and 512-byte sectors gives 1048576 +
            // 3*8*512 = 1060864.
            diskOffset = Convert.ToUInt64(rootDirectoryOffset) + ((Convert.ToUInt64(startCluster) - 2) * Convert.ToUInt64(this.m_partData.m_objFAT.m_fat_boot_sector.SectorPerCluster)) * ((ulong)bytesPerSector);
            while (bytesThroughCluster <= p_size)
            {
                this.ReadFileData(out clusterBuffer, diskOffset, bytesPerCluster);
                fixed (byte* numRef = clusterBuffer)
                {
                    WriteFile(handle, numRef, (int)bytesPerCluster, &p_nobytes, 0);
                }
                diskOffset += bytesPerCluster;
                bytesThroughCluster += bytesPerCluster;
            }
            this.ReadFileData(out clusterBuffer, diskOffset, bytesPerCluster);
            fixed (byte* numRef2 = clusterBuffer)
            {
                int remainingBytes = (int)(p_size - (bytesThroughCluster - bytesPerCluster));
                WriteFile(handle, numRef2, remainingBytes, &p_nobytes, 0);
            }
            CloseHandle(handle);
            if (this.previewHandler != null)
            {
                this.previewHandler();
            }
            return true;
        }
        
        /// <summary>
        /// Subtracts (cluster-2) * 0x1000 from the offset of a dot entry to get a base offset.
        /// Example: offset 1060864 and cluster "5" give 1060864 - 3*4096 = 1048576.
        /// Convert.ToUInt32 throws on non-numeric text.
        /// </summary>
        public ulong OffsetForRootDirectory(ulong p_offsetOfDotEntry, string p_clusterNoOfDotEntry, string p_startClusternoOfFile)
        {
            uint num = Convert.ToUInt32(p_clusterNoOfDotEntry);
            uint num2 = Convert.ToUInt32(p_startClusternoOfFile);
            ulong num4 = p_offsetOfDotEntry - ((ulong)((num - 2) * 0x1000));
            return num4;
        }
        
        /// <summary>
        /// Handler for the static stopPrg event. It stops the progress bar only when this manager's
        /// mediator holds current partition data, so managers built from a search form do nothing
        /// here.
        /// </summary>
        public void RecoverFileManager_stopPrg()
        {
            if ((this.m_objMediater != null) && (this.m_objMediater.objcurrPData != null))
            {
                this.m_objMediater.objcurrPData.stopPgBar();
            }
        }

        /// <summary>
        /// Advances the progress view by the current file name held in the mediator, using the
        /// partition view when there is one and the search form's partition data otherwise. It
        /// locks on this, the same lock getEntry holds around readmft. Any exception, such as a
        /// missing search form, is swallowed.
        /// </summary>
        public void saveFile()
        {
            try
            {
                lock (this)
                {
                    if ((this.m_objMediater != null) && (this.m_objMediater.objcurrPData != null))
                    {
                        this.m_objMediater.objcurrPData.StepUp(this.m_objMediater.filefldname);
                    }
                    else if ((this.m_objMediater != null) && (this.m_objMediater.objcurrPData == null))
                    {
                        this.m_objMediater.objSearch.m_objPartData.StepUp(this.m_objMediater.filefldname);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Opens the temp file named in the mediator in whichever view created this manager. The
        /// .eml rename repeats the one in the FAT preview methods so that paths coming from readmft
        /// are converted as well.
        /// </summary>
        public void previewFile()
        {
            this.m_objMediater.tempfilename = this.m_objMediater.tempfilename.Replace(".EML", ".MHT");
            this.m_objMediater.tempfilename = this.m_objMediater.tempfilename.Replace(".eml", ".mht");
            if (this.m_objMediater.objcurrPData != null)
            {
                this.m_objMediater.objcurrPData.previewFile(this.m_objMediater.tempfilename);
            }
            else
            {
                this.m_objMediater.objSearch.funfilePreview(this.m_objMediater.tempfilename);
            }
        }

        /// <summary>
        /// Copies an NTFS file's non-resident data from m_NTFSDataRuns into tempP + filename, in
        /// chunks of 716800 bytes, up to dwLen1 bytes. The output name is cleaned and, if needed,
        /// shortened first. If the file cannot be created the directory path is rebuilt under a
        /// \\?\ prefix, and the last fallback is \\?\ plus the original path. It returns false only
        /// when an exception is caught.
        /// </summary>
        unsafe public bool ReadRaw(ulong n64LCN, ulong dwLen1, byte cluster_size, string drive_name, string tempP, string filename)
        {
            IntPtr handle = new IntPtr(-1);
            try
            {
                int p_nobytes = 0;
                uint chunkSize = 716800;
                string file = tempP + filename;
                // Collapses each "\.\" segment into a single backslash before the path is used.
                tempP = tempP.Replace("\\.\\", "\\");
                filename = this.checkfileExists(filename);
                string ext = "";
                int index = filename.LastIndexOf(".");
                if (index != -1)
                {
                    ext = filename.Substring(index);
                }
                string path = tempP + filename;
                // For a combined path over 255 characters the name is cut to its first 10
                // characters plus its extension. Example: "averyverylongname.docx" becomes
                // "averyveryl.docx".
                if (path.Length > 255)
                {
                    filename = filename.Substring(0, 10);
                    filename = filename + ext;
                }
                handle = CreateFile(tempP + filename, GENERIC_WRITE, 2, IntPtr.Zero, 2, 0, IntPtr.Zero);
                char[] invalidPath = Path.GetInvalidFileNameChars();
                if (handle.ToInt64() == -1)
                {
                    // Rebuild path: the fourth and fifth backslash-separated segments become the
                    // root under \\?\. Each later segment except "." and the empty one after the
                    // trailing backslash is cleaned and created as a directory. A path with fewer
                    // than five segments throws, and the outer catch returns false.
                    string[] directories = tempP.Split('\\');
                    
                    string newpath = @"\\?\" + directories[3] + @"\" + directories[4] + @"\";
                    for (int i = 5; i < directories.Length - 1; i++)
                    {
                        if (!directories[i].Equals("."))
                        {
                            // Builds a regex character class of every invalid file-name character
                            // and replaces each occurrence with "_".
                            string pattern = "[" + Regex.Escape(new string(invalidPath)) + "]";
                            directories[i] = Regex.Replace(directories[i], pattern, "_");

                            // Only the first character at or above 128 triggers the replacement,
                            // but Replace swaps all occurrences of that character. Example:
                            // "résumé" becomes "r-sum-", while a second, different non-ASCII
                            // character is kept.
                            foreach (Char c in directories[i].ToCharArray())
                            {
                                if (c >= 128)
                                {
                                    directories[i] = directories[i].Replace(c, '-');
                                    break;
                                }
                            }
                            newpath = newpath + directories[i] + @"\";
                            // The return value of CreateDirectory is not checked, so directories
                            // that already exist do not stop the rebuild.
                            CreateDirectory(newpath, IntPtr.Zero);
                        }
                    }
                    filename = this.checkfileExists(filename);
                    handle = CreateFile(newpath + filename, GENERIC_WRITE, 2, IntPtr.Zero, 2, 0, IntPtr.Zero);
                    tempP = newpath;
                }
                if (handle.ToInt64() == -1)
                {
                    handle = CreateFile(@"\\?\" + file, GENERIC_WRITE, 2, IntPtr.Zero, 2, 0, IntPtr.Zero);
                }
                if (handle.ToInt64() != -1)
                {
                    byte[] chunkBuffer = null;
                    ulong diskOffset = 0;
                    ulong bytesInEarlierRuns = 0;
                    ulong bytesRead = 0;

                    DataRun run = null;
                    // Single-run file. Example: dwLen1 1,000,000 reads one chunk (716800 ≤
                    // 1,000,000, so it is written), reads the next (1,433,600 > 1,000,000, so the
                    // loop ends), and the tail writes 1,000,000 % 716800 = 283200 bytes.
                    if (this.m_NTFSDataRuns.Count == 1)
                    {
                        run = (DataRun)this.m_NTFSDataRuns[0];
                        diskOffset = run.m_StartOffset;
                        chunkBuffer = null;
                        this.ReadFileData(out chunkBuffer, diskOffset, chunkSize);
                        bytesRead += chunkSize;
                        diskOffset += chunkSize;
                        // The loop writes the chunk read on the previous pass and then reads
                        // ahead, so one chunk beyond what is written as a full chunk is always
                        // read. When dwLen1 is an exact multiple of the chunk size, the tail write
                        // is 0 bytes.
                        while (bytesRead <= dwLen1)
                        {
                            fixed (byte* numRef = chunkBuffer)
                            {
                                WriteFile(handle, numRef, (int)chunkSize, &p_nobytes, 0);
                            }
                            chunkBuffer = null;
                            this.ReadFileData(out chunkBuffer, diskOffset, chunkSize);
                            bytesRead += chunkSize;
                            diskOffset += chunkSize;
                            Application.DoEvents();
                        }

                        if (bytesRead > dwLen1)
                        {
                            fixed (byte* numRef3 = chunkBuffer)
                            {
                                int remainingBytes = (int)(dwLen1 % ((ulong)chunkSize));
                                WriteFile(handle, numRef3, remainingBytes, &p_nobytes, 0);
                            }
                        }
                     }
                    else
                    {
                        bytesRead = 0;
                        bytesInEarlierRuns = 0;
                        // Every run except the last is copied up to its own m_SizeinBytes, and a
                        // zero remainder is skipped. bytesInEarlierRuns sums these sizes so the
                        // last run can be bounded by the total length.
                        for (int i = 0; i < this.m_NTFSDataRuns.Count - 1; i++)
                        {
                            run = (DataRun)this.m_NTFSDataRuns[i];
                            diskOffset = run.m_StartOffset;
                            bytesInEarlierRuns += run.m_SizeinBytes;
                            chunkBuffer = null;
                            this.ReadFileData(out chunkBuffer, diskOffset, chunkSize);
                            bytesRead = chunkSize;
                            diskOffset += chunkSize;
                            while (bytesRead <= run.m_SizeinBytes)
                            {
                                fixed (byte* numRef4 = chunkBuffer)
                                {
                                    WriteFile(handle, numRef4, (int)chunkSize, &p_nobytes, 0);
                                }
                                chunkBuffer = null;
                                this.ReadFileData(out chunkBuffer, diskOffset, chunkSize);
                                bytesRead += chunkSize;
                                diskOffset += chunkSize;
                                Application.DoEvents();
                            }
                            if (bytesRead > run.m_SizeinBytes)
                            {
                                fixed (byte* numRef5 = chunkBuffer)
                                {
                                    int remainingBytes = (int)(run.m_SizeinBytes % ((ulong)chunkSize));
                                    if (remainingBytes != 0)
                                    {
                                        WriteFile(handle, numRef5, remainingBytes, &p_nobytes, 0);
                                    }
                                }
                            }
                        }
                        // With no runs at all, Count - 1 is -1 and the indexer throws, which the
                        // outer catch logs before returning false.
                        bytesRead = bytesInEarlierRuns;
                        run = (DataRun)this.m_NTFSDataRuns[this.m_NTFSDataRuns.Count - 1];
                        diskOffset = run.m_StartOffset;
                        chunkBuffer = null;
                        this.ReadFileData(out chunkBuffer, diskOffset, chunkSize);
                        bytesRead += chunkSize;
                        diskOffset += chunkSize;
                        // The last run continues from the earlier total. Example: dwLen1 3,000,000
                        // after 1,000,000 bytes of earlier runs writes chunks at totals of
                        // 1,716,800 and 2,433,600, stops at 3,150,400, and the tail writes
                        // 2,000,000 % 716800 = 566400 bytes.
                        while (bytesRead <= dwLen1)
                        {
                            fixed (byte* numRef6 = chunkBuffer)
                            {
                                WriteFile(handle, numRef6, (int)chunkSize, &p_nobytes, 0);
                            }
                            chunkBuffer = null;
                            this.ReadFileData(out chunkBuffer, diskOffset, chunkSize);
                            bytesRead += chunkSize;
                            diskOffset += chunkSize;
                            Application.DoEvents();
                        }
                        if (bytesRead > dwLen1)
                        {
                            fixed (byte* numRef7 = chunkBuffer)
                            {
                                int remainingBytes = (int)((dwLen1 - bytesInEarlierRuns) % ((ulong)chunkSize));
                                if (remainingBytes != 0)
                                {
                                    WriteFile(handle, numRef7, remainingBytes, &p_nobytes, 0);
                                }
                            }
                        }
                    }
                }
                Application.DoEvents();
                CloseHandle(handle);
            }
            catch (Exception e)
            {
                m_objLogFile.Error(" RecoverFileManager -> ReadRaw() -> " + e.Message);
                CloseHandle(handle);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads a 512-byte boot sector from the drive or partition, where the seek depends on the
        /// partition offset and on FAT versus NTFS. It stores the cluster geometry, then runs
        /// readmft under lock with the path, file index, partition data and base offset. It returns
        /// false only when the volume cannot be opened, and true even after a logged exception.
        /// </summary>
        unsafe public bool getEntry( bool extractFlag)
        {
            try
            {
                IntPtr handle;
                if (!this.m_useWMI)
                {
                    handle = CreateFile(this.m_driveName, GENERIC_READ, FILE_SHARE_READ, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
                }
                else
                {
                    handle = CreateFile(this.m_partName, GENERIC_READ, FILE_SHARE_READ, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
                }
                if (handle.ToInt32() == -1)
                {
                    string msg = new Win32Exception(Marshal.GetLastWin32Error()).Message;
                    m_objLogFile.Error(" RecoverFileManager -> getEntry()-> " + msg);
                    Util.ShowAlert(DIALOGCAPTION, msg + ".");
                    return false;
                }
                byte[] bufBootRecord = new byte[512];
                int p_nobytes = 0;
                
                fixed(byte* numRef = bufBootRecord)
                {
                    if (!this.m_useWMI)
                    {
                        // With no seek configured the boot sector is read at byte 0. NTFS
                        // partitions are read 512 bytes past m_partoffset, and FAT32 partitions at
                        // m_partoffset itself. In WMI mode the partition handle is read from its
                        // current position without a seek.
                        if (Convert.ToUInt64(m_partoffset) == 0)
                        {
                            moveptr(handle, Convert.ToUInt64(m_partoffset));
                        }
                        else if (!g_FATorNTFS)
                        {
                            moveptr(handle, Convert.ToUInt64(m_partoffset + 512));
                        }
                        else
                        {
                            moveptr(handle, Convert.ToUInt64(m_partoffset));
                        }
                    }
                    BOOTSECTOR structure = new BOOTSECTOR();
                    ReadFile(handle, numRef, 512, &p_nobytes, 0);
                    IntPtr ptr = new IntPtr(numRef);
                    // The copy writes the buffer's first 84 bytes onto themselves, because ptr
                    // points into the same pinned array, and PtrToStructure then reads BOOTSECTOR
                    // from that memory.
                    Marshal.Copy(bufBootRecord, 0, ptr, 84);
                    structure = (BOOTSECTOR)Marshal.PtrToStructure(ptr, typeof(BOOTSECTOR));
                    ulong startindex = Convert.ToUInt64(structure.lng_MFTOffset);
                    // Both geometry fields are kept on the instance because readmft uses them to
                    // size the data runs.
                    m_clustersize = structure.by_ClusterSize;
                    m_BytesPerSector = BitConverter.ToUInt16(structure.wd_SectorSize,0);
                    startindex = startindex * m_BytesPerSector * structure.by_ClusterSize;
                    ReadByteData threadParam;
                    // Source path and base offset are chosen per mode. In WMI mode with offset 0
                    // the partition path is used with 0. WMI FAT uses the drive path with the
                    // offset. WMI NTFS uses the partition path with offset + 512. In non-WMI mode
                    // the drive path is always used, with offset + 512 only for NTFS.
                    if (this.m_useWMI)
                    {
                        if (Convert.ToUInt64(m_partoffset) == 0)
                        {
                            threadParam = new ReadByteData(this.m_partName, this.fileindex, this.m_partData, extractFlag, this.t_Path, Convert.ToUInt64(m_partoffset));
                        }
                        else if (g_FATorNTFS)
                        {
                            threadParam = new ReadByteData(this.m_driveName, this.fileindex, this.m_partData, extractFlag, this.t_Path, Convert.ToUInt64(m_partoffset));
                        }
                        else
                        {
                            threadParam = new ReadByteData(this.m_partName, this.fileindex, this.m_partData, extractFlag, this.t_Path, Convert.ToUInt64(m_partoffset) + 512);
                        }
                    }
                    else if (Convert.ToUInt64(m_partoffset) == 0)
                    {
                        threadParam = new ReadByteData(this.m_driveName,this.fileindex, this.m_partData, extractFlag, this.t_Path, Convert.ToUInt64(m_partoffset));
                    }
                    else if (g_FATorNTFS)
                    {
                        threadParam = new ReadByteData(this.m_driveName,this.fileindex, this.m_partData, extractFlag, this.t_Path, Convert.ToUInt64(m_partoffset));
                    }
                    else
                    {
                        threadParam = new ReadByteData(this.m_driveName, this.fileindex, this.m_partData, extractFlag, this.t_Path, Convert.ToUInt64(m_partoffset) + 512);
                    }
                    // The lock on this serializes readmft with saveFile, which locks the same
                    // object while stepping the progress view.
                    lock (this)
                    {
                        this.readmft(threadParam);
                    }
                    // Closed only after readmft returns. readmft opens and closes its own handle
                    // from the path passed in threadParam.
                    CloseHandle(handle);
                }
            }
            catch (Exception e)
            {
                m_objLogFile.Error(" RecoverFileManager -> getEntry()-> " + e.Message);
            }
            return true;
        }

        /// <summary>
        /// Copies p_length bytes from p_source starting at p_startIndex into p_destination, putting
        /// source bytes 50 and 51 where indexes 510 and 511 would be read. Example: start 300,
        /// length 250 copies 300..509, then source[50] and source[51], then 512..549. It returns
        /// false for ranges ending before 509, a start ≤ 0, a length ≤ 0 or an end past 1024.
        /// </summary>
        private bool copyData(byte[] p_source, int p_startIndex, byte[] p_destination, int p_length)
        {
            // no need to copy element at n-2(510), n-1(511) as those are just signature bytes and will be taken
            // from p_source[50], p_source[51]
            int index = p_startIndex;
            int end = p_startIndex + p_length;

            if (p_source == null ||
                p_startIndex + p_length < 509 ||
                p_startIndex <= 0 ||
                p_length <= 0 ||
                end > 1024)
            {
                return false;
            }

            int destIndex = 0;
            while (index < end)
            {
                if ((index) == 510)
                {
                    p_destination[destIndex++] = p_source[50];
                    p_destination[destIndex++] = p_source[51];

                    index += 2;
                    continue;
                }

                p_destination[destIndex++] = p_source[index++];
            }

            return true;
        }

        /// <summary>
        /// Decodes one 1024-byte record read at data.m_offset from data.m_partName, walking up to
        /// ten attributes. The file name comes from the name attribute. The data attribute is
        /// written either from the record bytes (resident) or by decoding runs and calling ReadRaw
        /// (non-resident). The file is then handed to preview, or to save when extracting. It does
        /// nothing when chthreadflag is set, and logs and steps progress on any exception.
        /// </summary>
        unsafe public void readmft(object objThreadParam)
        {
            string fileName = null;
            ulong mftRecordOffset = 0;
            try
            {
                this.m_NTFSDataRuns.Clear();
                if (!chthreadflag)
                {
                    ReadByteData data = (ReadByteData)objThreadParam;
                    IntPtr handle = CreateFile(data.m_partName, GENERIC_READ, FILE_SHARE_READ, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
                    mftRecordOffset = data.m_offset;
                    fileName = "";
                    // Previews go to the application's temp folder prefix. Extraction writes under
                    // m_tempfilename, which getEntry fills from t_Path.
                    string tempP = Application.StartupPath.ToString() + @"\temp\sys_hdd_rec\tempery.prinovex.files.";
                    if (data.m_extract)
                    {
                        tempP = data.m_tempfilename;
                    }
                    // Nothing checks that the handle opened. A failed open makes the read leave
                    // the buffer zeroed, so the attribute walk stops at its first check.
                    moveptr(handle, mftRecordOffset);
                    byte[] p_Buffer = new byte[1024];
                    byte[] sourceData = new byte[1024];
                    int p_nobytes = 0;
                    fixed (byte* numRef = p_Buffer)
                    {
                        NTFS_MFT_FILE structure = new NTFS_MFT_FILE();
                        ReadFile(handle, numRef, 0x400, &p_nobytes, 0);
                        // sourceData keeps the record as read. p_Buffer is overwritten at its
                        // start by each header and name copy below, because ptr points into
                        // p_Buffer itself.
                        p_Buffer.CopyTo(sourceData, 0);
                        CloseHandle(handle);
                        IntPtr ptr = new IntPtr(numRef);
                        Marshal.Copy(p_Buffer, 0, ptr, 84);
                        structure = (NTFS_MFT_FILE)Marshal.PtrToStructure(ptr, typeof(NTFS_MFT_FILE));
                        ATTR_FILENAME attr_filename = new ATTR_FILENAME();
                        uint wAttribOffset = 0;
                        int attributesRead = 0;
                        wAttribOffset = structure.wAttribOffset;
                        fileName = "";
                        do
                        {
                            NTFS_ATTRIBUTE attribute = new NTFS_ATTRIBUTE();
                            // Stops once the offset passes 0x3b6, which keeps the 0x40-byte header
                            // copy within the 1024-byte buffer, since 0x3b6 + 0x40 = 1014.
                            if (wAttribOffset > 0x3b6)
                            {
                                break;
                            }
                            Marshal.Copy(p_Buffer, Convert.ToInt16(wAttribOffset), ptr, 0x40);
                            attribute = (NTFS_ATTRIBUTE)Marshal.PtrToStructure(ptr, typeof(NTFS_ATTRIBUTE));
                            // An attribute type of 0 or a zero offset ends the walk, so an
                            // all-zero record produces no file.
                            if ((attribute.dwType == 0) || (wAttribOffset <= 0))
                            {
                                break;
                            }
                            string strincase;
                            if (attribute.dwType == 16)
                            {
                                // Branches that add 8 here reach exactly the next header once the
                                // common step adds dwFullLength - 8.
                                wAttribOffset += 8;
                            }
                            else if (attribute.dwType == 0x20)
                            {
                                wAttribOffset += 8;
                            }
                            else if (attribute.dwType == 0x30)
                            {
                                // Moves 0x18 bytes into the attribute to reach the ATTR_FILENAME
                                // content. The byte 0x40 into that content is the name length in
                                // characters, and 0x42 plus twice that length covers the fixed
                                // fields and the UTF-16 name.
                                wAttribOffset += 0x18;
                                attr_filename = new ATTR_FILENAME();
                                byte fileNameLength = p_Buffer[wAttribOffset + 0x40];
                                Marshal.Copy(p_Buffer, Convert.ToInt16(wAttribOffset), ptr, (0x42 + fileNameLength) + fileNameLength);
                                attr_filename = (ATTR_FILENAME)Marshal.PtrToStructure(ptr, typeof(ATTR_FILENAME));
                                strincase = this.unicode2ascii(attr_filename.wFilename, attr_filename.chFileNameLength * 2);
                                // A name without "~" always wins and sets fileflag. A name with
                                // "~" is used only while no such name has been seen. Example:
                                // "REPORT~1.DOC" followed by "Report final.doc" leaves the second
                                // name.
                                if (!strincase.Contains("~"))
                                {
                                    this.fileflag = true;
                                    fileName = this.unicode2ascii(attr_filename.wFilename, attr_filename.chFileNameLength * 2);
                                }
                                else if (!this.fileflag)
                                {
                                    fileName = strincase;
                                }
                                // +0x18 - 0x10 nets +8, so the common dwFullLength - 8 step still
                                // lands on the next header.
                                wAttribOffset -= 0x10;
                            }
                            else if (attribute.dwType == 0x40)
                            {
                                wAttribOffset += 8;
                            }
                            else if (attribute.dwType == 80)
                            {
                                wAttribOffset += 8;
                            }
                            else if (attribute.dwType == 0x60)
                            {
                                wAttribOffset += 8;
                            }
                            else if (attribute.dwType == 0x70)
                            {
                                wAttribOffset += 8;
                            }
                            else if (attribute.dwType == 0x80)
                            {
                                // Invalid file-name characters become "_". checkFileNameExists
                                // then renames a name that already exists under tempP, for example
                                // "b.doc" to "b(1).doc".
                                char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
                                foreach (char ch in invalidFileNameChars)
                                {
                                    fileName = fileName.Replace(ch, '_');
                                }
                                fileName = this.checkFileNameExists(tempP, fileName);
                                // Resident data: the file's bytes sit inside the record itself and
                                // are copied from it. Nothing is read from the cluster area.
                                if (attribute.uchNonResFlag == 0)
                                {
                                    try
                                    {
                                        byte[] buffer;
                                        IntPtr ptr2;
                                        buffer = new byte[1000];
                                        if (buffer.Length != 0)
                                        {
                                            fixed (byte* numRef2 = buffer)
                                            {
                                                ptr2 = new IntPtr(numRef2);
                                                attribute = (NTFS_ATTRIBUTE)Marshal.PtrToStructure(ptr, typeof(NTFS_ATTRIBUTE));
                                                // The copy starts at the attribute offset plus
                                                // wAttrOffset in the unmodified record. When
                                                // copyData rejects the range, a plain copy from
                                                // p_Buffer, capped at 1000 bytes, is used instead.
                                                if (!this.copyData(sourceData, (Convert.ToInt16(wAttribOffset) + attribute.attr.resident.wAttrOffset),
                                                    buffer, Convert.ToInt32(attribute.attr.resident.dwLength)))
                                                {
                                                    Marshal.Copy(p_Buffer, (Convert.ToInt16(wAttribOffset) + attribute.attr.resident.wAttrOffset), ptr2, Math.Min(Convert.ToInt32(attribute.attr.resident.dwLength), buffer.Length));
                                                }
                                                try
                                                {
                                                    tempP = tempP.Replace("\\.\\", "\\");
                                                    fileName = this.checkfileExists(fileName);
                                                    string path = tempP + fileName;
                                                    // A combined path over 255 characters keeps 10
                                                    // characters of the name plus the extension found by
                                                    // the last dot, as in ReadRaw.
                                                    if (path.Length > 255)
                                                    {
                                                        int myIndex = 3;
                                                        myIndex = fileName.LastIndexOf(".");
                                                        string ext = fileName.Substring(myIndex);
                                                        fileName = fileName.Substring(0, 10);
                                                        fileName = fileName + ext;
                                                    }
                                                    handle = CreateFile(tempP + fileName,
                                                        GENERIC_WRITE, 2, IntPtr.Zero, 2, 0, IntPtr.Zero);
                                                    char[] invalidPath = Path.GetInvalidFileNameChars();
                                                    // Same directory rebuild as in ReadRaw, except that
                                                    // the first non-ASCII character in a segment is
                                                    // replaced with "_" instead of "-".
                                                    if (handle.ToInt64() == -1)
                                                    {
                                                        string[] directories = tempP.Split('\\');

                                                        string newpath = @"\\?\" + directories[3] + @"\" + directories[4] + @"\";

                                                        for (int i = 5; i < directories.Length - 1; i++)
                                                        {
                                                            if (!directories[i].Equals("."))
                                                            {
                                                                string pattern = "[" + Regex.Escape(new string(invalidPath)) + "]";
                                                                directories[i] = Regex.Replace(directories[i], pattern, "_");

                                                                foreach (Char c in directories[i].ToCharArray())
                                                                {
                                                                    if (c >= 128)
                                                                    {
                                                                        directories[i] = directories[i].Replace(c, '_');
                                                                        break;
                                                                    }
                                                                }

                                                                newpath = newpath + directories[i] + @"\";
                                                                CreateDirectory(newpath, IntPtr.Zero);
                                                            }
                                                        }

                                                        fileName = this.checkfileExists(fileName);
                                                        handle = CreateFile(newpath + fileName, GENERIC_WRITE, 2, IntPtr.Zero, 2, 0, IntPtr.Zero);

                                                        tempP = newpath;
                                                    }

                                                    int numBytesWritten = 0;
                                                    // Writes at most 1000 bytes, the size of the local
                                                    // buffer, even when dwLength is larger.
                                                    WriteFile(handle, numRef2, Math.Min(Convert.ToInt32(attribute.attr.resident.dwLength), buffer.Length), &numBytesWritten, 0);
                                                    // Stamps the new file with the creation, access and
                                                    // modification times taken from the name attribute.
                                                    SetFileTime(handle, ref attr_filename.n64Create, ref attr_filename.n64Access, ref attr_filename.n64Modify);
                                                    CloseHandle(handle);
                                                }
                                                catch (Exception exception2)
                                                {
                                                    m_objLogFile.Error(" RecoverFileManager -> readMFT() -> setting attribute " + exception2.Message);
                                                    throw exception2;
                                                }
                                                // A fresh mediator replaces the one built in the
                                                // constructor. From here on, handlers see only what
                                                // setFileName stores from the partition view or the
                                                // search form.
                                                this.m_objMediater = new MediaterClass();
                                                if (data.m_objpartData != null)
                                                {
                                                    this.m_objMediater.setFileName(tempP + fileName, data.m_objpartData);
                                                }
                                                else
                                                {
                                                    this.m_objMediater.setFileName(tempP + fileName, data.m_objSerach);
                                                }
                                                // A preview fires previewHandler, which is
                                                // registered in the constructor. When extracting,
                                                // saveHandler fires only while the mediator's
                                                // eventFlag is set, and the break then ends the
                                                // attribute walk.
                                                if (!data.m_extract)
                                                {
                                                    this.previewHandler();
                                                }
                                                else
                                                {
                                                    this.m_objMediater.filefldname = fileName;
                                                    if ((this.m_objMediater != null) && this.m_objMediater.eventFlag)
                                                    {
                                                        this.saveHandler();
                                                        this.m_objMediater.eventFlag = false;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        try
                                        {
                                            Application.DoEvents();
                                        }
                                        catch (Exception exception3)
                                        {
                                            m_objLogFile.Error("Application.DoEvent() -> " + exception3.Message);
                                        }
                                        // Restores the decoded name, so the "_" cleaning and the
                                        // "(n)" rename above apply only to the file just written.
                                        fileName = this.unicode2ascii(attr_filename.wFilename, attr_filename.chFileNameLength * 2);
                                    }
                                    catch (Exception exception4)
                                    {
                                        m_objLogFile.Error(("RecoverFileManager -> readmft -> resident : (" + mftRecordOffset + ")") + exception4.Message);
                                        throw exception4;
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        ulong n64LCN = 0;
                                        ulong runLength = 0;
                                        ulong runStartCluster = 0;
                                        // Copies bytes 50 and 51 over 510 and 511 in place before
                                        // run decoding, the same substitution copyData makes, so
                                        // runs crossing that point read the stored values.
                                        sourceData = RemoveSequenceNoFromBuffer(sourceData);
                                        // The run list starts wDatarunOffset bytes into the
                                        // attribute. Each run is a header byte followed by a
                                        // length field and an offset field.
                                        wAttribOffset += attribute.attr.non_resident.wDatarunOffset;
                                        while (true)
                                        {
                                            byte runHeader = 0;
                                            runHeader = sourceData[wAttribOffset];
                                            wAttribOffset++;
                                            // Convert.ToBoolean on a byte is false only for 0, so
                                            // a zero header byte ends the run list.
                                            if (!(Convert.ToBoolean(runHeader) == true))
                                            {
                                                break;
                                            }
                                            // The low nibble is the byte count of the length field
                                            // and the high nibble that of the offset field.
                                            // Example: header 0x31 followed by 10 00 40 05 means
                                            // 0x10 clusters at relative cluster 0x054000.
                                            byte lengthFieldSize = (byte)(runHeader & 15);
                                            byte offsetFieldSize = (byte)((runHeader & 0xf0) >> 4);
                                            // Fields wider than 8 bytes would overrun the ulong
                                            // destination, so decoding stops there.
                                            if ((lengthFieldSize > sizeof(ulong)) || (offsetFieldSize > sizeof(ulong)))
                                            {
                                                break;
                                            }
                                            runLength = 0;
                                            IntPtr destination = new IntPtr(&runLength);
                                            // Copies the little-endian length bytes into the low
                                            // end of the zeroed ulong.
                                            Marshal.Copy(sourceData, Convert.ToInt16(wAttribOffset), destination, Convert.ToInt32(lengthFieldSize));
                                            wAttribOffset += lengthFieldSize;
                                            n64LCN = 0;
                                            destination = new IntPtr(&n64LCN);
                                            // A run with no offset field is skipped without adding
                                            // a DataRun, and runStartCluster is left unchanged.
                                            if (offsetFieldSize <= 0)
                                            {
                                                continue;
                                            }
                                            Marshal.Copy(sourceData, Convert.ToInt16(wAttribOffset), destination, Convert.ToInt32(offsetFieldSize));
                                            // A separate copy of the offset bytes is kept so the
                                            // sign of the top byte can be tested.
                                            byte[] offsetField = new byte[offsetFieldSize];
                                            fixed (byte* numRef3 = offsetField)
                                            {
                                                destination = new IntPtr(numRef3);
                                                Marshal.Copy(sourceData, Convert.ToInt16(wAttribOffset), destination, Convert.ToInt32(offsetFieldSize));
                                            }
                                            wAttribOffset += offsetFieldSize;
                                            // A set high bit in the last offset byte makes the
                                            // offset negative. Its magnitude is subtracted from
                                            // the running cluster, because each offset is relative
                                            // to the previous run's start.
                                            if (offsetField[offsetFieldSize - 1] > 0x7f)
                                            {
                                                n64LCN = this.calNegDataRunOffset(offsetField, n64LCN);
                                                runStartCluster -= n64LCN;
                                            }
                                            else
                                            {
                                                runStartCluster += n64LCN;
                                            }
                                            DataRun item = new DataRun();
                                            // Bytes = clusters * sectors per cluster * bytes per
                                            // sector. Example: 16 clusters * 8 * 512 = 65536.
                                            item.m_SizeinBytes = (uint)runLength * this.m_clustersize * m_BytesPerSector;
                                            // Start = cluster * 512 * sectors per cluster +
                                            // partition base. Example: cluster 0x054000 (344064)
                                            // with 8 sectors gives 1409286144 bytes past the base.
                                            item.m_StartOffset = (runStartCluster * 512 * this.m_clustersize) + data.m_partOffset;
                                            this.m_NTFSDataRuns.Add(item);
                                        }
                                        if ((attribute.attr.non_resident.n64RealSize != 0) || (attribute.attr.non_resident.n64AllocSize != 0) || (this.m_NTFSDataRuns.Count != 0))
                                        {
                                            // ReadRaw gets the stream size when the real size
                                            // exceeds the allocated size, and the real size
                                            // otherwise.
                                            if (attribute.attr.non_resident.n64RealSize > attribute.attr.non_resident.n64AllocSize)
                                            {
                                                this.ReadRaw(Convert.ToUInt64((ulong)((n64LCN * 512) * this.m_clustersize)) + data.m_partOffset,
                                                    attribute.attr.non_resident.n64StreamSize, (byte)this.m_clustersize, data.m_partName, tempP,fileName);
                                            }
                                            else
                                            {
                                                this.ReadRaw(Convert.ToUInt64((ulong)((n64LCN * 512) * this.m_clustersize)) + data.m_partOffset,
                                                    attribute.attr.non_resident.n64RealSize, (byte)this.m_clustersize, data.m_partName, tempP, fileName);
                                            }
                                        }
                                        this.m_objMediater = new MediaterClass();
                                        try
                                        {
                                            tempP = tempP.Replace("\\.\\", "\\");
                                            // Opens the file that ReadRaw wrote without creating
                                            // it, so that it can be time-stamped. A missing file
                                            // leaves the handle at -1 and is skipped.
                                            handle = CreateFile(tempP + fileName, GENERIC_WRITE, 2, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
                                            if (handle.ToInt32() != -1)
                                            {
                                                SetFileTime(handle, ref attr_filename.n64Create, ref attr_filename.n64Access, ref attr_filename.n64Modify);
                                            }
                                            CloseHandle(handle);
                                        }
                                        catch (Exception exception5)
                                        {
                                            m_objLogFile.Error(" RecoverFileManager -> readMFT() -> setting attribute " + exception5.Message);
                                        }
                                        if (data.m_objpartData != null)
                                        {
                                            this.m_objMediater.setFileName(tempP + fileName, data.m_objpartData);
                                        }
                                        else
                                        {
                                            this.m_objMediater.setFileName(tempP + fileName, data.m_objSerach);
                                        }
                                        if (!data.m_extract)
                                        {
                                            this.previewHandler();
                                        }
                                        else
                                        {
                                            this.m_objMediater.filefldname = fileName;
                                            if ((this.m_objMediater != null) && this.m_objMediater.eventFlag)
                                            {
                                                this.saveHandler();
                                                this.m_objMediater.eventFlag = false;
                                                break;
                                            }
                                        }
                                    }
                                    catch (Exception exception6)
                                    {
                                        m_objLogFile.Error((" RecoveryManager -> readMFT()->non resident : (" + mftRecordOffset + ")") + exception6.Message);
                                        throw exception6;
                                    }
                                }
                            }
                            else if (attribute.dwType == 0x90)
                            {
                                wAttribOffset += 8;
                            }
                            else if (attribute.dwType == 160)
                            {
                                wAttribOffset += 8;
                            }
                            else if (attribute.dwType == 0xb0)
                            {
                                wAttribOffset += 8;
                            }
                            else if (attribute.dwType == 0xc0)
                            {
                                wAttribOffset += 8;
                            }
                            try
                            {
                                Application.DoEvents();
                            }
                            catch (Exception exception7)
                            {
                                m_objLogFile.Error("Application.DoEvent() -> (" + mftRecordOffset + ")" + exception7.Message);
                            }
                            // Common advance to the next attribute header. For example, an
                            // attribute of length 0x60 in an 8-adding branch moves 8 + 0x58 bytes.
                            wAttribOffset += (uint)(attribute.dwFullLength - 8);
                            // Any type above 0x400 ends the walk. Otherwise the loop runs for at
                            // most 10 attributes, or until the stop flag is set.
                            if (attribute.dwType > 0x400)
                            {
                                break;
                            }
                            attributesRead++;
                        }
                        while ((attributesRead < 10) && !chthreadflag);
                    }
                }
            }
            catch (Exception exception8)
            {
                m_objLogFile.Error((" RecoverFileManager -> ReadMFT() -> (" + mftRecordOffset + ")") + exception8.Message);
                // A failed record still advances the progress view by the mediator's current file
                // name, when partition data is present.
                if ((this.m_objMediater != null) && (this.m_objMediater.objcurrPData != null))
                {
                    this.m_objMediater.objcurrPData.StepUp(this.m_objMediater.filefldname);
                }
            }
        }
        
        /// <summary>
        /// Returns the name unchanged if no file of that name exists under p_strFilePath. Otherwise
        /// it inserts "(n)" after the text before the first dot, trying n = 1, 2, 3 and so on.
        /// Example: "b.doc" becomes "b(1).doc", and "a.tar.gz" becomes "a(1).tar.gz". Each attempt
        /// splits the original name again.
        /// </summary>
        internal string checkFileNameExists(string p_strFilePath, string p_strFileName)
        {
            string str = null;
            if (!File.Exists(p_strFilePath + p_strFileName))
            {
                return p_strFileName;
            }
            int i = 1;
            string[] st = null;
            do
            {
                st = p_strFileName.Split('.');// rename file "b.doc" as b(1).doc
                if (st.Length <= 0)
                {
                    m_objLogFile.Error("RecverFileManager -> checkFileNameExists(): file name exists already.");
                    return p_strFileName;
                }
                str = "";
                st[0] = st[0] + "(" + (i++) + ")";
                for (int j = 0; j < st.Length; j++)
                {
                    if (j == st.Length - 1)
                        str = str + st[j];
                    else
                        str = str + st[j] + ".";
                }
            } while (File.Exists(p_strFilePath + str));
            return str;
        }

        /// <summary>
        /// Modifies the array in place and returns the same reference. It assumes the array holds
        /// at least 512 bytes.
        /// </summary>
        private byte[] RemoveSequenceNoFromBuffer(byte[] p_Buffer)
        {
            p_Buffer[510] = p_Buffer[50];
            p_Buffer[511] = p_Buffer[51];
            return p_Buffer;
        }

        /// <summary>
        /// Turns a sign-extended run offset into its positive magnitude by negating it in 64 bits
        /// and masking to the field width. Example: bytes F0 FF give 0xFFF0, the negation gives
        /// 0xFFFFFFFFFFFF0010, and the 0xFFFF mask leaves 16.
        /// </summary>
        private ulong calNegDataRunOffset(byte[] p_bOffset, ulong p_ulOffset)
        {
            byte[] buffer = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                buffer[i] = 0;
            }
            p_ulOffset = ~p_ulOffset + 1;
            for (int j = 0; j < p_bOffset.Length; j++)
            {
                buffer[j] = 0xff;
            }
            p_ulOffset &= BitConverter.ToUInt64(buffer, 0);
            return p_ulOffset;
        }

        /// <summary>
        /// Only replaces invalid file-name characters with "_" and does not look at the disk.
        /// Example: "a:b?.txt" becomes "a_b_.txt".
        /// </summary>
        private string checkfileExists(string p_file)
        {

            char[] invalidPath = Path.GetInvalidFileNameChars();
            foreach (Char c in invalidPath)
            {
                if (p_file.Contains(c + ""))
                {
                    p_file = p_file.Replace(c, '_');
                }
            }
            return p_file;
        }

        /// <summary>
        /// Starts a new foreground thread that waits for the stop flag, so the process does not
        /// exit while that thread is still spinning.
        /// </summary>
        public void checkThdPool()
        {
            Thread pool = new Thread(new ThreadStart(checkThreadPool));
            pool.Start();
        }

        /// <summary>
        /// Spins without sleeping until chthreadflag is true, then raises the static stopPrg event
        /// for every manager. If a handler throws, a fresh watcher thread is started.
        /// </summary>
        public void checkThreadPool()
        {
            try
            {
                do
                {
                } while (!chthreadflag);
                stopPrgHandler();
                chthreadflag = true;
            }
            catch (Exception)
            {
                Thread pool = new Thread(new ThreadStart(checkThreadPool));
                pool.Start();
            }
        }
        
        /// <summary>
        /// Sets the shared stop flag. All loops that check chthreadflag stop, and later readmft
        /// calls do nothing. Nothing in this class sets it back to false after the static
        /// constructor.
        /// </summary>
        static public void stopevent()
        {
            try
            {
                chthreadflag = true;
            }
            catch (Exception e)
            {
                m_objLogFile.Error(" RecoverFileManager -> stopEvent() -> " + e.Message);
            }
        }

        /// <summary>
        /// Preview-only variant of getEntry for a search form. It always reads the boot sector 512
        /// bytes past m_partoffset when not in WMI mode, and passes that same base offset to
        /// readmft with extraction off. Failures are logged or alerted, and nothing is returned.
        /// </summary>
        unsafe internal void getPreviewEntry(FrmSearch obj)//  extract = false
        {
            try
            {
                IntPtr handle;
                if (!this.m_useWMI)
                {
                    handle = CreateFile(this.m_driveName, GENERIC_READ, FILE_SHARE_READ, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
                }
                else
                {
                    handle = CreateFile(this.m_partName, GENERIC_READ, FILE_SHARE_READ, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
                }
                if (handle.ToInt32() == -1)
                {
                    string msg = new Win32Exception(Marshal.GetLastWin32Error()).Message;
                    m_objLogFile.Error(" RecoverFileManager -> getEntry()-> " + msg);
                    Util.ShowAlert(DIALOGCAPTION, msg + ".");
                }
                else
                {
                    byte[] bufBootRecord = new byte[512];
                    int p_nobytes = 0;
                    fixed (byte* numRef = bufBootRecord)
                    {
                        if (!m_useWMI)
                        {
                            moveptr(handle, Convert.ToUInt64(m_partoffset) + 512);
                        }
                        BOOTSECTOR structure = new BOOTSECTOR();
                        ReadFile(handle, numRef, 0x200, &p_nobytes, 0);
                        IntPtr ptr = new IntPtr(numRef);
                        Marshal.Copy(bufBootRecord, 0, ptr, 84);
                        structure = (BOOTSECTOR)Marshal.PtrToStructure(ptr, typeof(BOOTSECTOR));
                        ulong startindex = Convert.ToUInt64(structure.lng_MFTOffset);
                        m_clustersize = structure.by_ClusterSize;
                        m_BytesPerSector = BitConverter.ToUInt16(structure.wd_SectorSize,0);
                        // Unlike getEntry, this computes the start index with a fixed 512 instead
                        // of m_BytesPerSector.
                        startindex = startindex * 512 * structure.by_ClusterSize;
                        ReadByteData threadParam;
                        if (m_useWMI)
                        {
                            threadParam = new ReadByteData(this.m_partName, this.fileindex, obj, false, this.t_Path, Convert.ToUInt64(m_partoffset) + 512);
                        }
                        else
                        {
                            threadParam = new ReadByteData(this.m_driveName, this.fileindex, obj, false, this.t_Path, Convert.ToUInt64(m_partoffset) + 512);
                        }
                        lock (this)
                        {
                            readmft(threadParam);
                        }
                        CloseHandle(handle);
                    }
                }
            }
            catch (Exception e)
            {
                m_objLogFile.Error(" RecoverFileManager -> getEntry()-> " + e.Message);
            }
        }

        /// <summary>
        /// Stores the search form on the mediator before extracting, so saveFile can fall back to
        /// the form's partition data. It returns getEntry's result, which is false only when the
        /// volume cannot be opened.
        /// </summary>
        internal bool getSearchEntry(FrmSearch frmSearch)
        {
            this.m_objMediater.objSearch = frmSearch;
            if (!getEntry(true))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the chain from readFATTable to p_FileName and raises save. The same checks as
        /// previewUsingFATChain return false so getFatEntry can fall back to a contiguous read. It
        /// also returns false when the file cannot be created or a cluster read fails.
        /// </summary>
        unsafe private bool saveUsingFATChain(string p_FileName, uint p_StartClusterNo, ulong p_size)
        {
            IntPtr handle;
            int bytesPerSector = BitConverter.ToInt16(this.m_partData.m_objFAT.m_fat_boot_sector.BytePerSector, 0);
            uint bytesPerCluster = (uint)(bytesPerSector * Convert.ToInt32(this.m_partData.m_objFAT.m_fat_boot_sector.SectorPerCluster));
            if (this.m_FATClusterList.Count == 0)
            {
                return false;
            }
            if ((this.m_FATClusterList.Count == 1) && (p_size > bytesPerCluster))
            {
                return false;
            }
            if (((ulong)(this.m_FATClusterList.Count * bytesPerCluster)) < p_size)
            {
                return false;
            }
            if (((uint)this.m_FATClusterList[0]) != p_StartClusterNo)
            {
                return false;
            }
            if (this.m_partData.m_objFAT.m_FATbuffer == null)
            {
                return false;
            }
            byte[] p_buffer;
            int clusterIndex = 0;
            int p_nobytes = 0;
            ulong bytesThroughCluster = bytesPerCluster;
            // For paths over 255 characters it keeps the directory, ten characters starting at the
            // last backslash, and the extension from the last dot.
            if(p_FileName.Length > 255)
            {
                int myIndex = p_FileName.LastIndexOf("\\");
                string filename = p_FileName.Substring(myIndex, 10);
                string lennamefile = p_FileName.Substring(0, myIndex);
                int extendedIndex = p_FileName.LastIndexOf(".");
                string extended = p_FileName.Substring(extendedIndex);
                string f = filename + extended;
                p_FileName = lennamefile + "\\" + f;
            }
            handle = CreateFile(p_FileName, GENERIC_WRITE, 2, IntPtr.Zero, 2, 0, IntPtr.Zero);
            if(handle.ToInt32() == -1)   return false;
            this.m_objMediater.filefldname = p_FileName;
            Application.DoEvents();
            uint cluster;
            uint reservedSectors = Convert.ToUInt32(this.m_partData.m_objFAT.m_fat_boot_sector.ReservedSectorCount);
            uint sectorsPerFat = this.m_partData.m_objFAT.m_fat_boot_sector.SectorPerFAT;
            uint numberOfFats = Convert.ToUInt32(this.m_partData.m_objFAT.m_fat_boot_sector.NumberOfFATS);
            // When stopped midway, the partial file is still closed and saveHandler still fires,
            // and the method returns true.
            while (clusterIndex < this.m_FATClusterList.Count && !chthreadflag)
            {
                ulong diskOffset = 0;
                cluster = (uint)this.m_FATClusterList[clusterIndex];
                diskOffset = Convert.ToUInt64(this.m_partData.m_PartitionInfo.partitionOffset) + (reservedSectors + (sectorsPerFat * numberOfFats) + (cluster - 2) * Convert.ToUInt64(this.m_partData.m_objFAT.m_fat_boot_sector.SectorPerCluster)) * ((ulong)bytesPerSector);
                if (this.ReadFileData(out p_buffer, diskOffset, bytesPerCluster))
                {
                    fixed (byte* numRef = p_buffer)
                    {
                        if (bytesThroughCluster <= p_size)
                        {
                            WriteFile(handle, numRef, (int)bytesPerCluster, &p_nobytes, 0);
                            bytesThroughCluster += bytesPerCluster;
                        }
                        else
                        {
                            int remainingBytes = (int)(p_size - (bytesThroughCluster - bytesPerCluster));
                            WriteFile(handle, numRef, remainingBytes, &p_nobytes, 0);
                            break;
                        }
                    }
                }
                else
                {
                    // A failed cluster read ends the chain attempt. The fallback then recreates
                    // the file with disposition 2 and writes it contiguously.
                    CloseHandle(handle);
                    return false;
                }
                clusterIndex++;
                try
                {
                    Application.DoEvents();
                }
                catch (Exception)
                {
                }
            }
            // saveHandler runs before the handle is closed and the list is cleared.
            if (this.saveHandler != null)
            {
                this.saveHandler();
            }
            CloseHandle(handle);
            this.m_FATClusterList.Clear();
            return true;
        }

        /// <summary>
        /// Saves an entry located by "baseOffset:cluster" text as consecutive clusters from that
        /// base, with no chain lookup. A zero size or cluster 0 returns true without creating a
        /// file or raising save. If the plain path cannot be created, a \\?\ path is tried.
        /// </summary>
        unsafe internal bool getFormatedFatEntry(string p_FileName, string p_StartClusterNo, ulong p_size)
        {
            IntPtr handle;
            int p_nobytes = 0;
            ulong bytesThroughCluster = 0;
            byte[] p_buffer = null;
            this.m_objMediater.filefldname = p_FileName;
            string rootDirectoryOffset = this.GetRootDirectoryOffset(p_StartClusterNo);
            string startCluster = this.GetFileEntryClusterNo(p_StartClusterNo);
            if ((p_size == 0) || (Convert.ToUInt32(startCluster) == 0))
            {
                return true;
            }
            handle = CreateFile(p_FileName, GENERIC_WRITE, 2, IntPtr.Zero, 2, 0, IntPtr.Zero);
            if (handle.ToInt32() == -1)
            {
                handle = CreateFile(@"\\?\" + p_FileName, GENERIC_WRITE, 2, IntPtr.Zero, 2, 0, IntPtr.Zero);
                if (handle.ToInt32() == -1)
                {
                    string msg = new Win32Exception(Marshal.GetLastWin32Error()).Message;
                    m_objLogFile.Error(" RecoverFileManager -> previewFatFile()-> " + msg);
                    Util.ShowAlert(DIALOGCAPTION, msg + ".");
                    return false;
                }
            }
            if (handle.ToInt32() != -1)
            {
                ulong diskOffset = 0;
                int bytesPerSector = BitConverter.ToInt16(this.m_partData.m_objFAT.m_fat_boot_sector.BytePerSector, 0);
                diskOffset = Convert.ToUInt64(rootDirectoryOffset) + ((Convert.ToUInt64(startCluster) - 2) * Convert.ToUInt64(this.m_partData.m_objFAT.m_fat_boot_sector.SectorPerCluster)) * ((ulong)bytesPerSector);
                uint bytesPerCluster = (uint)(bytesPerSector * Convert.ToInt32(this.m_partData.m_objFAT.m_fat_boot_sector.SectorPerCluster));
                bytesThroughCluster = bytesPerCluster;
                // Stops on the shared flag as well as on size. After a stop, the tail cluster is
                // skipped but save still fires.
                while (bytesThroughCluster <= p_size && !chthreadflag)
                {
                    if (!this.ReadFileData(out p_buffer, diskOffset, bytesPerCluster))
                    {
                        return false;
                    }
                    fixed (byte* numRef = p_buffer)
                    {
                        WriteFile(handle, numRef, (int)bytesPerCluster, &p_nobytes, 0);
                    }
                    diskOffset += bytesPerCluster;
                    bytesThroughCluster += bytesPerCluster;
                    try
                    {
                        Application.DoEvents();
                    }
                    catch (Exception)
                    {
                    }
                }
                if (!chthreadflag)
                {
                    if (!this.ReadFileData(out p_buffer, diskOffset, bytesPerCluster))
                    {
                        return false;
                    }
                    fixed (byte* numRef2 = p_buffer)
                    {
                        int remainingBytes = (int)(p_size - (bytesThroughCluster - bytesPerCluster));
                        WriteFile(handle, numRef2, remainingBytes, &p_nobytes, 0);
                    }
                }
                CloseHandle(handle);
                if (this.saveHandler != null)
                {
                    this.saveHandler();
                }
            }
            return true;
        }

        /// <summary>
        /// Saves a FAT file by following its cluster chain first and falling back to consecutive
        /// clusters from the start cluster. A zero size or start cluster 0 returns true with no
        /// file and no save event. It returns false when the output cannot be created or a cluster
        /// read fails.
        /// </summary>
        unsafe internal bool getFatEntry(string p_FileName, uint p_StartClusterNo, ulong p_size)
        {
            IntPtr handle;
            int p_nobytes = 0;
            ulong bytesThroughCluster = 0;
            byte[] p_buffer = null;
            this.m_objMediater.filefldname = p_FileName;
            if ((p_size == 0) || (p_StartClusterNo == 0))
            {
                return true;
            }
            if (!this.readFATTable(p_StartClusterNo, p_size))
            {
                return false;
            }
            if (this.saveUsingFATChain(p_FileName, p_StartClusterNo, p_size))
            {
                return true;
            }
            handle = CreateFile(p_FileName, GENERIC_WRITE, 2, IntPtr.Zero, 2, 0, IntPtr.Zero);
            if (handle.ToInt32() == -1)
            {
                handle = CreateFile(@"\\?\" + p_FileName, GENERIC_WRITE, 2, IntPtr.Zero, 2, 0, IntPtr.Zero);
                if (handle.ToInt32() == -1)
                {
                    string msg = new Win32Exception(Marshal.GetLastWin32Error()).Message;
                    m_objLogFile.Error(" RecoverFileManager -> previewFatFile()-> " + msg);
                    Util.ShowAlert(DIALOGCAPTION, msg + ".");
                    return false;
                }
            }
            if (handle.ToInt32() != -1)
            {
                ulong diskOffset = 0;
                uint reservedSectors = Convert.ToUInt32(this.m_partData.m_objFAT.m_fat_boot_sector.ReservedSectorCount);
                uint sectorsPerFat = this.m_partData.m_objFAT.m_fat_boot_sector.SectorPerFAT;
                uint numberOfFats = Convert.ToUInt32(this.m_partData.m_objFAT.m_fat_boot_sector.NumberOfFATS);
                int bytesPerSector = BitConverter.ToInt16(this.m_partData.m_objFAT.m_fat_boot_sector.BytePerSector, 0);
                // Same data-region formula as in previewUsingFATChain, applied to the start
                // cluster only.
                diskOffset = Convert.ToUInt64(this.m_partData.m_PartitionInfo.partitionOffset) + (reservedSectors + (sectorsPerFat * numberOfFats) + (p_StartClusterNo - 2) * Convert.ToUInt64(this.m_partData.m_objFAT.m_fat_boot_sector.SectorPerCluster)) * ((ulong)bytesPerSector);
                uint bytesPerCluster = (uint)(bytesPerSector * Convert.ToInt32(this.m_partData.m_objFAT.m_fat_boot_sector.SectorPerCluster));
                bytesThroughCluster = bytesPerCluster;
                while (bytesThroughCluster <= p_size && !chthreadflag)
                {
                    if (!this.ReadFileData(out p_buffer, diskOffset, bytesPerCluster))
                    {
                        return false;
                    }
                    fixed (byte* numRef = p_buffer)
                    {
                        WriteFile(handle, numRef, (int)bytesPerCluster, &p_nobytes, 0);
                    }
                    diskOffset += bytesPerCluster;
                    bytesThroughCluster += bytesPerCluster;
                    try
                    {
                        Application.DoEvents();
                    }
                    catch (Exception)
                    {
                    }
                }
                if (!chthreadflag)
                {
                    if (!this.ReadFileData(out p_buffer, diskOffset, bytesPerCluster))
                    {
                        return false;
                    }
                    fixed (byte* numRef2 = p_buffer)
                    {
                        int remainingBytes = (int)(p_size - (bytesThroughCluster - bytesPerCluster));
                        WriteFile(handle, numRef2, remainingBytes, &p_nobytes, 0);
                    }
                }
                CloseHandle(handle);
                if (this.saveHandler != null)
                {
                    this.saveHandler();
                }
            }
            return true;
        }

        /// <summary>
        /// Sets the creation time from p_cdate and both the access and write times from p_mdate on
        /// an existing file. ToFileTime converts the local DateTime to a UTC file time. A
        /// non-DateTime argument throws on the cast, which is logged.
        /// </summary>
        internal void setFileTime(string p_file, object p_cdate, object p_mdate)
        {
            try
            {
                IntPtr handle = CreateFile(p_file, GENERIC_WRITE, 2, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
                DateTime p_Greg_CreateTime = (DateTime)p_cdate;
                DateTime p_Greg_ModifyTime = (DateTime)p_mdate;
                long p_CreateTime = p_Greg_CreateTime.ToFileTime();
                long p_ModifyTime = p_Greg_ModifyTime.ToFileTime();
                SetFileTime(handle, ref p_CreateTime, ref p_ModifyTime, ref p_ModifyTime);
                CloseHandle(handle);
            }
            catch (Exception exception)
            {
                m_objLogFile.Error(" RecoverFileManager -> readMFT() -> setting attribute " + exception.Message);
            }
        }

        /// <summary>
        /// Runs once per process, before any instance or static member is used. It clears the stop
        /// flag and creates the shared logger under the name " class".
        /// </summary>
        static RecoverFileManager()
        {
            chthreadflag = false;
            m_objLogFile = LogManager.GetLogger(" class");
        }
    }
}
