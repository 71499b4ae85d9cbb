/*
 * Checks the rows that DriveList.loadPartitions puts into its grid for disk images built by
 * DiskImages, without showing any form. Each test starts a fresh folder whose disk 0 is a blank 1
 * MiB image, and compares rows as pipe-joined strings built by row and readPartitions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Xunit;
using P = PrinoVex.Recovery.NTFSPartition.Tests.DiskImages.Partition;

namespace PrinoVex.Recovery.NTFSPartition.Tests
{
    public class PartitionListTests : IDisposable
    {
        public PartitionListTests()
        {
            DiskImages.NewFolder();
            File.WriteAllBytes(DiskImages.ImagePath(0), new byte[1 << 20]);
        }

        public void Dispose()
        {
            DiskImages.DeleteFolder();
        }

        [Fact]
        public void ListsTheNtfsAndFat32PartitionsOfAPartitionedDiskWithItsLogicalOnes()
        {
            string ntfs = DiskImages.MakeNtfs("ntfs.part");
            string fat = DiskImages.MakeFat32("fat.part");
            string linux = Path.Combine(DiskImages.Folder, "linux.part");
            File.WriteAllBytes(linux, new byte[1 << 20]);
            // Three primary partitions and three logical ones marked true; the linux.part
            // partitions must be left out, and FAT32 is accepted with either type 0x0C or 0x0B.
            P[] parts = DiskImages.MakeDisk(1, new P(ntfs, 0x07), new P(fat, 0x0C), new P(linux, 0x83),
                new P(ntfs, 0x07, true), new P(linux, 0x83, true), new P(fat, 0x0B, true));

            // Every partition of a USB disk is named by its last drive letter (E: to H:).
            Assert.Equal(new[]
            {
                row("Disk 1", "H", "NTFS Partition", parts[0].Start - 512, parts[0].Size, "disk1"),
                row("Disk 1", "H", "FAT32 Partition", parts[1].Start, parts[1].Size, "disk1"),
                row("Disk 1", "H", "NTFS Partition", parts[3].Start - 512, parts[3].Size, "disk1"),
                row("Disk 1", "H", "FAT32 Partition", parts[5].Start, parts[5].Size, "disk1"),
            }, readPartitions());
        }

        [Fact]
        public void ListsAWholeDiskFat32VolumeAfterAPartitionedDisk()
        {
            DiskImages.MakeDisk(1, new P(DiskImages.MakeNtfs("ntfs.part"), 0x07), new P(DiskImages.MakeFat32("fat.part"), 0x0C));
            string whole = DiskImages.MakeWholeDisk(2, DiskImages.MakeFat32("whole.part"));
            byte[] boot = new byte[512];
            using (FileStream stream = File.OpenRead(whole))
            {
                stream.Read(boot, 0, 512);
            }
            // The size is the 32-bit total sector count at offset 0x20 of the FAT boot sector,
            // times 512 bytes per sector.
            long size = BitConverter.ToUInt32(boot, 0x20) * 512L;

            List<string> rows = readPartitions();
            Assert.Equal(3, rows.Count);
            // Disk 1's two partitions take E: and F:, so the whole-disk volume is G: at offset 0.
            Assert.Equal(row("Disk 2", "G", "FAT32 Partition", 0, size, "disk2"), rows[2]);
        }

        [Fact]
        public void AnInternalDiskThatMountedDevicesDoesNotNameListsNothingAndLaterDisksStillList()
        {
            DiskImages.MakeDisk(1, new P(DiskImages.MakeNtfs("ntfs.part"), 0x07), new P(DiskImages.MakeFat32("fat.part"), 0x0C));
            // The -ide suffix makes disk 1 internal, so it contributes no rows.
            File.Move(DiskImages.ImagePath(1), Path.Combine(DiskImages.Folder, "disk1-ide.img"));
            P[] parts = DiskImages.MakeDisk(2, new P(DiskImages.MakeNtfs("usb.part"), 0x07));

            // Disk 1's partitions take E: and F:.
            Assert.Equal(new[] { row("Disk 2", "G", "NTFS Partition", parts[0].Start - 512, parts[0].Size, "disk2") }, readPartitions());
        }

        private static string row(string disk, string volume, string type, long offset, long size, string model)
        {
            // The size also appears in whole GiB by shifting out 30 bits, so any partition under 1
            // GiB shows 0 in that column.
            return string.Join("|", disk, volume, type, size >> 30, offset, size, model);
        }

        private static List<string> readPartitions()
        {
            DriveList list = new DriveList();
            // loadPartitions is called directly on a DriveList that is never shown, and the grid's
            // DataSource is read back as a DataTable.
            list.loadPartitions();
            List<string> rows = new List<string>();
            foreach (DataRow row in ((DataTable)list.partitionGrid.DataSource).Rows)
            {
                rows.Add(string.Join("|", row.ItemArray));
            }
            return rows;
        }
    }
}
