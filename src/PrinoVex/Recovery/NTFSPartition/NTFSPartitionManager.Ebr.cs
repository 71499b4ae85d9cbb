using System;
using System.Data;
using System.Runtime.InteropServices;

namespace PrinoVex.Recovery.NTFSPartition
{
    public partial class NTFSPartitionManager
    {
        /// <summary>
        /// Follows the chain of extended boot records and adds one row per logical NTFS or FAT32
        /// partition, in the form and with the naming rules of the primary rows. Returns the
        /// partition counter plus the rows added.
        /// </summary>
        /// <remarks>
        /// ebrBase and extendedBase are the byte offsets of this EBR and of the extended partition
        /// less one sector (the form NTFS rows give offsets in); ebrOffset is this EBR's offset in
        /// bytes, where it is read. A logical partition starts relative to its EBR, the next EBR
        /// relative to the extended partition. depth counts the EBRs followed, so a chain that
        /// loops ends. device names the disk the handle reads and is only passed along.
        /// </remarks>
        private unsafe int addebr(DataTable partitionTable, IntPtr handle, string device, ulong ebrBase, ulong extendedBase, int counter, int depth, string diskSignature, ulong ebrOffset, int diskIndex, string model)
        {
            if (depth >= 128)
            {
                return counter;
            }
            byte[] sector = new byte[512];
            int bytesRead = 0;
            MBR_STRUCTURE_PARTITION_TBL table;
            fixed (byte* ptr = sector)
            {
                moveptrfrombegin(handle, ebrOffset);
                if (!ReadFile(handle, ptr, 512, &bytesRead, 0) || bytesRead != 512 || sector[510] != 0x55 || sector[511] != 0xAA)
                {
                    return counter;
                }
                table = (MBR_STRUCTURE_PARTITION_TBL)Marshal.PtrToStructure(new IntPtr(ptr + 446), typeof(MBR_STRUCTURE_PARTITION_TBL));
            }
            PARTITIONENTRY logical = table.partition[0];
            PARTITIONENTRY next = table.partition[1];
            ulong partitionOffset = ebrBase + 512 + Convert.ToUInt64(logical.dwd_PartitionOffest) * 512;
            ulong partitionSize = Convert.ToUInt64(logical.dwd_PartitionSize) * 512;
            byte type = logical.by_PartitionType;
            if (type == 7 || type == 0xB || type == 0xC)
            {
                // Same MountedDevices match as the primary entries, on the absolute start sector.
                string volname = "USB Drive";
                foreach (string drivename in driveletter.Keys)
                {
                    volname = "USB Drive";
                    if (drivename.StartsWith(@"\Dos"))
                    {
                        string mountedHex = BitConverter.ToString((byte[])driveletter[drivename]);
                        string offsetHex = BitConverter.ToString(BitConverter.GetBytes((uint)(partitionOffset / 512 * 2)));
                        if (mountedHex.StartsWith(diskSignature + "-00-" + offsetHex))
                        {
                            volname = drivename.Substring(drivename.LastIndexOf('\\') + 1);
                            volname = volname.Remove(volname.LastIndexOf(':'));
                            driveletter.Remove(drivename);
                            break;
                        }
                    }
                }
                string typeText = type == 7 ? "NTFS Partition" : "FAT32 Partition";
                string offsetText = type == 7 ? (partitionOffset - 512).ToString() : partitionOffset.ToString();
                if (string.Compare(volname, "USB Drive") == 0 && diskIndex != 0 && usbDriveByModel[model] != null)
                {
                    volname = usbDriveByModel[model].ToString();
                    volname = volname.Remove(volname.LastIndexOf(':'));
                    partitionTable.Rows.Add("Disk " + diskIndex, volname, typeText, partitionSize / (1024 * 1024 * 1024), offsetText, partitionSize, model);
                    counter++;
                }
                else if (string.Compare(volname, "USB Drive") != 0)
                {
                    partitionTable.Rows.Add("Hard-Drive Disk " + diskIndex, volname, typeText, partitionSize / (1024 * 1024 * 1024), offsetText, partitionSize, model);
                    counter++;
                }
            }
            if ((next.by_PartitionType == 0x5 || next.by_PartitionType == 0xF) && next.dwd_PartitionOffest != 0)
            {
                ulong nextOffset = extendedBase + 512 + Convert.ToUInt64(next.dwd_PartitionOffest) * 512;
                counter = addebr(partitionTable, handle, device, nextOffset - 512, extendedBase, counter, depth + 1, diskSignature, nextOffset, diskIndex, model);
            }
            return counter;
        }
    }
}
