/*
 * Lists the partitions of the machine's physical disks into a caller's DataTable by combining WMI
 * disk data, the registry's mounted-device records and the raw first sector of each disk.
 * PopulatePartitions first calls readRegistry to fill driveletter. It then asks WMI for disk
 * models and, for USB disks, their logical drive names, then opens each \\.\PhysicalDriveN and
 * reads sector 0. A sector matching a fixed FAT boot signature gives one FAT32 row; any other
 * sector is parsed as an MBR, and each used entry is named by matching its disk signature and
 * offset against driveletter, or else by the USB drive name for the disk's model. Extended entries
 * go to addebr, and the partition count per disk is stored in MapDriveNametoNoPartiton.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Management;
using System.Collections;
using PrinoVex.Recovery.NTFSPartition.Core;
using log4net.Layout;
using log4net.Appender;
using log4net.Core;
using log4net.Config;
using log4net;

namespace PrinoVex.Recovery.NTFSPartition
{
    public partial class NTFSPartitionManager : DllImportClass
    {
        /// <summary>
        /// PopulatePartitions uses this field as its disk loop index, so after a call it holds the
        /// number of disk models found.
        /// </summary>
        private int count;
        public DataTable partitionTable;
        /// <summary>
        /// Key is the lowercased raw disk path, such as "\\.\physicaldrive1"; the value is that
        /// disk's partition count as a string.
        /// </summary>
        public Hashtable MapDriveNametoNoPartiton = new Hashtable();
        /// <summary>
        /// Mounted-device value name to its registry value; PopulatePartitions removes an entry
        /// once it has been matched to a partition, so it cannot name a second one.
        /// </summary>
        public Hashtable driveletter = new Hashtable();
        /// <summary>
        /// Maps the model of each USB disk to its logical drive name; addebr reads it too.
        /// </summary>
        private Hashtable usbDriveByModel = new Hashtable();
        /// <summary>
        /// Shared by all instances; errors are logged here rather than thrown.
        /// </summary>
        public static ILog m_objLogFile = LogManager.GetLogger(" class");
        /// <summary>
        /// Copies every value under HKLM\SYSTEM\MountedDevices into driveletter and does nothing if
        /// the key cannot be opened.
        /// </summary>
        public void readRegistry()
        {
            string keyName = "SYSTEM\\MountedDevices";
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyName);
            if (key == null)
            {
                return;
            }
            try
            {
                string[] keyvaluenames = key.GetValueNames();
                foreach (string namevalue in keyvaluenames)
                {
                    // driveletter is not cleared first, so on a repeat call Add throws for the
                    // first name already present and the catch below ends the load.
                    driveletter.Add(namevalue, key.GetValue(namevalue));
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Error("NTFSPartitionManager -> readRegistry() : " + ex.Message);
            }
        }

        /// <summary>
        /// Appends rows to the given table and returns that same table; PopulatePartitions relies
        /// on driveletter having been filled by readRegistry before the disk loop.
        /// </summary>
        public DataTable PopulatePartitions(DataTable partitionTable)
        {
            int counter = 0;
            string model = null;
            ImageList list1 = new ImageList();
            string[] HDDpath = new string[50];
            ArrayList diskModels = new ArrayList();
            Hashtable modelByDeviceId = new Hashtable();
            // Must run before the disk loop, because that loop matches partitions against
            // driveletter.
            readRegistry();
            ManagementObjectSearcher searcher;
            // A WMI failure is only logged, so the model tables may be partly filled when the disk
            // loop starts.
            try
            {
                searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
                foreach (ManagementObject wmi in searcher.Get())
                {
                    diskModels.Add(wmi["Model"].ToString());
                    // The key is WMI's DeviceID, such as "\\.\PHYSICALDRIVE0", which is the form
                    // the lookup in the disk loop builds.
                    modelByDeviceId[wmi["DeviceID"]] = wmi["Model"].ToString();
                }
                // For USB disks only, maps model to logical drive name through the disk, partition
                // and logical disk associations. A model seen twice keeps its last drive name.
                ManagementObjectSearcher searcher1 = new ManagementObjectSearcher("select * from Win32_DiskDrive where InterfaceType='USB'");
                foreach (ManagementObject wmi in searcher1.Get())
                {
                    ManagementObjectSearcher searcherobj = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + wmi["DeviceID"] + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition");
                    foreach (ManagementObject partition in searcherobj.Get())
                    {

                        ManagementObjectSearcher searcher2 = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partition["DeviceID"] + "'} WHERE AssocClass = Win32_LogicalDiskToPartition");
                        foreach (ManagementObject wmi2 in searcher2.Get())
                        {
                            usbDriveByModel[wmi["Model"].ToString()] = wmi2["Name"].ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Error("NTFSPartitionManager -> PopulatePartitions() ->  " + ex.Message);
            }
            // Assumes disks are numbered 0 to diskModels.Count-1 with no gaps; a missing index makes the
            // modelByDeviceId lookup null and throws.
            for (count = 0; count < diskModels.Count; count++)
            {
                model = modelByDeviceId[@"\\.\PHYSICALDRIVE" + count].ToString();
                // Opens the raw disk read-only; the handle is closed in the finally below.
                IntPtr MBRHandle = DllImportClass.CreateFile(@"\\.\PhysicalDrive" + count, GENERIC_READ, FILE_SHARE_READ, IntPtr.Zero, OPEN_EXISTING, 0x20000000, IntPtr.Zero);
                int partitionCounter = 1;
                try
                {
                    // -1 is the Win32 invalid handle value; when it is returned, HDDpath[count]
                    // stays null and the disk gets no entry in MapDriveNametoNoPartiton.
                    if (MBRHandle.ToInt32() != -1)
                    {
                        int dwrd_ReadCount = 0;
                        byte[] MBRByteArray = new byte[512];
                        HDDpath[count] = @"\\.\PhysicalDrive" + count;
                        // Partition counter; starts at 1, so partitionCounter-1 is the number of partitions recorded.
                        partitionCounter = 1;
                        unsafe
                        {
                            fixed (byte* ptr_SectorData = MBRByteArray)
                            {
                                MBR_STRUTURE_VOLUME_NO VolumeNum = new MBR_STRUTURE_VOLUME_NO();
                                MBR_STRUCTURE_PARTITION_TBL partiontable = new MBR_STRUCTURE_PARTITION_TBL();
                                UInt64 partitionOffset = 0, partitionSize = 0;
                                string volname = "";
                                // Reads sector 0 into the pinned buffer; the byte count returned
                                // is not checked before parsing.
                                DllImportClass.ReadFile(MBRHandle, ptr_SectorData, 512, &dwrd_ReadCount, 0);
                                IntPtr ptrtoMBRByteArray = new IntPtr(ptr_SectorData);
                                // When the first eleven bytes and the bytes at 510 and 511 match
                                // this fixed pattern, the disk has no partition table and sector 0
                                // is read as a FAT boot sector.
                                if (MBRByteArray[0] == 0xEB && MBRByteArray[1] == 0x58 && MBRByteArray[2] == 0x90 && MBRByteArray[3] == 0x4D && MBRByteArray[4] == 0x53 && MBRByteArray[5] == 0x44 && MBRByteArray[6] == 0x4F && MBRByteArray[7] == 0x53 && MBRByteArray[8] == 0x35 && MBRByteArray[9] == 0x2E && MBRByteArray[10] == 0x30 && MBRByteArray[510] == 0x55 && MBRByteArray[511] == 0xAA)
                                {
                                    PrinoVex.Recovery.NTFSPartition.Core.FATBootSector FATBS = new PrinoVex.Recovery.NTFSPartition.Core.FATBootSector();
                                    Marshal.Copy(MBRByteArray, 0, ptrtoMBRByteArray, 90);
                                    FATBS = (PrinoVex.Recovery.NTFSPartition.Core.FATBootSector)Marshal.PtrToStructure(ptrtoMBRByteArray, typeof(PrinoVex.Recovery.NTFSPartition.Core.FATBootSector));
                                    // Size assumes 512-byte sectors, and the offset stays 0
                                    // because the volume starts at sector 0.
                                    partitionSize = (UInt64)FATBS.TotalSectors * 512;
                                    volname += usbDriveByModel[model].ToString();
                                    // Drops the colon and anything after the last one, so "E:"
                                    // becomes "E"; the same trim is used for every drive name
                                    // below.
                                    volname = volname.Remove(volname.LastIndexOf(':'));
                                    // Columns are disk label, volume name, type, whole gigabytes
                                    // (integer division), start offset as a string, size in bytes
                                    // and model.
                                    partitionTable.Rows.Add("Disk " + count, volname, "FAT32 Partition", partitionSize / (1024 * 1024 * 1024), partitionOffset.ToString(), partitionSize, model);
                                    partitionCounter++;
                                }
                                else
                                {
                                    // Each piece is moved to the buffer's start because
                                    // PtrToStructure reads from there; since the destination is
                                    // the same array, the later copies must read offsets (440,
                                    // 446) that earlier copies have not overwritten.
                                    Marshal.Copy(MBRByteArray, 0, ptrtoMBRByteArray, 439);
                                    MBR_STRUCTURE_EXE_CODE ExeCode = (MBR_STRUCTURE_EXE_CODE)Marshal.PtrToStructure(ptrtoMBRByteArray, typeof(MBR_STRUCTURE_EXE_CODE));
                                    Marshal.Copy(MBRByteArray, 440, ptrtoMBRByteArray, 4);
                                    VolumeNum = (MBR_STRUTURE_VOLUME_NO)Marshal.PtrToStructure(ptrtoMBRByteArray, typeof(MBR_STRUTURE_VOLUME_NO));
                                    // 64 bytes is four 16-byte partition entries, starting at byte
                                    // 446.
                                    Marshal.Copy(MBRByteArray, 446, ptrtoMBRByteArray, 16 * 4);
                                    partiontable = (MBR_STRUCTURE_PARTITION_TBL)Marshal.PtrToStructure(ptrtoMBRByteArray, typeof(MBR_STRUCTURE_PARTITION_TBL));
                                    foreach (PARTITIONENTRY pEntry in partiontable.partition)
                                    {
                                        // The signature is the four bytes taken from offset 440,
                                        // in hex with dashes; the same value is used for every
                                        // entry.
                                        string diskSignature = BitConverter.ToString(VolumeNum.dwd_VolumeNo);
                                        // Entry fields are in sectors and are turned into bytes;
                                        // for example, 2048 sectors gives 1,048,576.
                                        partitionOffset = Convert.ToUInt64(pEntry.dwd_PartitionOffest) * 512;
                                        partitionSize = Convert.ToUInt64(pEntry.dwd_PartitionSize) * 512;
                                        // Type 0 marks an unused entry, which gives no row.
                                        if (pEntry.by_PartitionType != 0)
                                        {
                                            volname = "USB Drive";
                                            foreach (string drivename in driveletter.Keys)
                                            {
                                                // Reset on each key so that a non-matching key
                                                // leaves the default name.
                                                volname = "USB Drive";
                                                if (drivename.StartsWith(@"\Dos"))
                                                {
                                                    byte[] mountedValue = (byte[])driveletter[drivename];
                                                    string mountedHex = BitConverter.ToString(mountedValue);
                                                    if (mountedHex.StartsWith(diskSignature))
                                                    {
                                                        // Prefixing one zero byte to the little-endian hex
                                                        // multiplies by 256, so offset times 2 becomes the
                                                        // byte offset (times 512): 2048 sectors gives "00-"
                                                        // + "00-10-...", the start of 1,048,576 as
                                                        // little-endian bytes.
                                                        byte[] bOffest = BitConverter.GetBytes(pEntry.dwd_PartitionOffest * 2);
                                                        string offsetHex = BitConverter.ToString(bOffest);
                                                        if (mountedHex.StartsWith(diskSignature + "-00-" + offsetHex))
                                                        {
                                                            // The drive name follows the last backslash, so
                                                            // "\DosDevices\D:" gives "D:", which is then trimmed
                                                            // to "D".
                                                            volname = drivename.Substring(drivename.LastIndexOf('\\') + 1);
                                                            volname = volname.Remove(volname.LastIndexOf(':'));
                                                            driveletter.Remove(drivename);
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            if (pEntry.by_PartitionType == 7)
                                            {
                                                // An unmatched partition on a USB disk is named
                                                // from the USB logical drive found for this model;
                                                // on an internal disk it is not listed.
                                                if (string.Compare(volname, "USB Drive") == 0 && count != 0 && usbDriveByModel[model] != null)
                                                {
                                                    volname = usbDriveByModel[model].ToString();
                                                    volname = volname.Remove(volname.LastIndexOf(':'));
                                                    // NTFS rows record an offset one sector before the
                                                    // partition start; for 2048 sectors, that is
                                                    // 1,048,064.
                                                    partitionTable.Rows.Add("Disk " + count, volname, "NTFS Partition", partitionSize / (1024 * 1024 * 1024), (partitionOffset - 512).ToString(), partitionSize, model);
                                                    partitionCounter++;
                                                    continue;
                                                }
                                                // A matched drive letter marks the partition as a
                                                // hard-drive volume, whatever the disk's interface.
                                                if (string.Compare(volname, "USB Drive") != 0)
                                                {
                                                    partitionCounter++;
                                                    partitionTable.Rows.Add("Hard-Drive Disk " + count, volname, "NTFS Partition", partitionSize / (1024 * 1024 * 1024), (partitionOffset - 512).ToString(), partitionSize, model);
                                                    continue;
                                                }

                                            }
                                            else if (pEntry.by_PartitionType == 0xE)
                                            {
                                            }
                                            else if (pEntry.by_PartitionType == 0xB || pEntry.by_PartitionType == 0xC)
                                            {
                                                // Same naming rule as the NTFS case, but FAT32 rows
                                                // keep the partition start offset unchanged.
                                                if (string.Compare(volname, "USB Drive") == 0 && count != 0 && usbDriveByModel[model] != null)
                                                {
                                                    volname = usbDriveByModel[model].ToString();
                                                    volname = volname.Remove(volname.LastIndexOf(':'));
                                                    partitionCounter++;
                                                    partitionTable.Rows.Add("Disk " + count, volname, "FAT32 Partition", partitionSize / (1024 * 1024 * 1024), (partitionOffset).ToString(), partitionSize, model);
                                                    continue;
                                                }
                                                else if (string.Compare(volname, "USB Drive") != 0)
                                                {
                                                    partitionCounter++;
                                                    partitionTable.Rows.Add("Hard-Drive Disk " + count, volname, "FAT32 Partition", partitionSize / (1024 * 1024 * 1024), (partitionOffset).ToString(), partitionSize, model);
                                                }
                                            }
                                            else if (pEntry.by_PartitionType == 0x83)    //Linux file system. Will not be used when present
                                            {
                                            }
                                            else if (pEntry.by_PartitionType == 0x82)
                                            {
                                            }
                                            else if (pEntry.by_PartitionType == 0xF)
                                            {
                                                // The entry's offset is in sectors and is converted
                                                // to bytes before being passed on.
                                                UInt64 EBR_offset = pEntry.dwd_PartitionOffest;
                                                EBR_offset = EBR_offset * 512;
                                                // addebr gets the disk path, the byte offset less
                                                // one sector (twice), the disk signature and the
                                                // model, and its return value replaces the running
                                                // partition count.
                                                partitionCounter = addebr(partitionTable, MBRHandle, HDDpath[count], EBR_offset - 512, EBR_offset - 512, partitionCounter++, 0, diskSignature, EBR_offset, count, model);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // HDDpath is set only when the disk was opened, so unopened disks are not
                    // mapped; partitionCounter starts at 1, hence the minus one.
                    if (count < 50 && HDDpath[count] != null)
                        this.MapDriveNametoNoPartiton.Add(HDDpath[count].ToLower(), (partitionCounter - 1).ToString());
                }
                finally
                {
                    // Runs even when CreateFile failed or the sector could not be parsed, so the
                    // handle is always closed.
                    DllImportClass.CloseHandle(MBRHandle);
                }
            }
            // This is the same table that was passed in, now with the new rows added.
            return partitionTable;
        }

    }
}
