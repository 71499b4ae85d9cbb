/*
 * Builds disk image 1 from three FAT32 partitions shaped to probe the scanner, then checks that
 * recoveries of them list and save the right files. ScannerImages creates the images once for the
 * class and deletes them on Dispose. While building them, it patches one partition's FATs so that
 * two chains loop, and copies NTFS file records into another partition's free space. The tests
 * recover each partition by its row constant through RecoveryImages, then inspect the tree and the
 * file rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Xunit;
using P = PrinoVex.Recovery.NTFSPartition.Tests.DiskImages.Partition;

namespace PrinoVex.Recovery.NTFSPartition.Tests
{
    /// <summary>
    /// Disk 1 holds a FAT32 partition without a volume label whose root holds FIRST.TXT, the folder
    /// DIR with INNER.TXT and LATER.TXT (the FAT gives the one cluster of DIR and of LATER.TXT as its
    /// own next cluster); a FAT32 partition whose free space holds the file records of an earlier NTFS,
    /// old.txt among them; and a FAT32 partition of 4 KB clusters whose folder T holds A1 to A126, each
    /// holding B1 to B126.
    /// </summary>
    public class ScannerImages : IDisposable
    {
        /// <summary>
        /// Rows of the three partitions, in the order they are placed on disk 1.
        /// </summary>
        public const int Plain = 0;
        public const int OverNtfs = 1;
        public const int ManyFolders = 2;

        public ScannerImages()
        {
            DiskImages.NewFolder();
            // Disk 0 is a 1 MiB image of zero bytes; all test partitions go on disk 1.
            File.WriteAllBytes(DiskImages.ImagePath(0), new byte[1 << 20]);
            string plain = DiskImages.MakeFat32("plain.part", 40, null);
            DiskImages.FatAdd(plain, "FIRST.TXT", DiskImages.TextBytes());
            DiskImages.FatMkdir(plain, "DIR");
            DiskImages.FatAdd(plain, "DIR/INNER.TXT", DiskImages.TextBytes());
            DiskImages.FatAdd(plain, "LATER.TXT", DiskImages.TextBytes());
            // The loops are made after all files are written. The 11-character names are 8.3
            // directory entries, with name and extension padded with spaces, because loopChain
            // compares them byte for byte.
            loopChain(plain, "DIR        ");
            loopChain(plain, "LATER   TXT");
            string ntfs = DiskImages.MakeNtfs("old.part");
            DiskImages.NtfsAdd(ntfs, "old.txt", DiskImages.TextBytes());
            string overNtfs = DiskImages.MakeFat32("over.part");
            // The records are placed 30 MiB into the FAT32 partition.
            copyFileRecords(ntfs, overNtfs, 30 << 20);
            string manyFolders = Path.Combine(DiskImages.Folder, "many.part");
            string tree = Path.Combine(DiskImages.Folder, "T");
            // A shell script builds tree T with folders A1 to A126, each holding B1 to B126, which
            // is 16,002 folders in all. It then makes a 300 MB FAT32 image with 8 sectors per
            // cluster and copies the tree into its root with mcopy.
            DiskImages.Run("mkdir " + DiskImages.Q(tree) + " && cd " + DiskImages.Q(tree) + " && for a in $(seq 126); do mkdir A$a && (cd A$a && mkdir $(seq -f B%g 126)); done\n"
                + "truncate -s 300M " + DiskImages.Q(manyFolders) + " && mkfs.vfat -F 32 -s 8 " + DiskImages.Q(manyFolders) + " >/dev/null && mcopy -s -i " + DiskImages.Q(manyFolders) + " " + DiskImages.Q(tree) + " ::/");
            DiskImages.MakeDisk(1, new P(plain, 0xC), new P(overNtfs, 0xC), new P(manyFolders, 0xC));
        }

        /// <summary>Points the FAT entries of the root entry p_name (8.3, padded) at its own first cluster.</summary>
        private static void loopChain(string p_part, string p_name)
        {
            using (FileStream stream = new FileStream(p_part, FileMode.Open, FileAccess.ReadWrite))
            {
                byte[] boot = new byte[512];
                stream.Read(boot, 0, 512);
                // Reads FAT32 boot sector fields, taking sectors as 512 bytes: reserved sectors at
                // 0x0E, sectors per FAT at 0x24, and the number of FATs at 0x10.
                long reserved = BitConverter.ToUInt16(boot, 0x0E) * 512L;
                long fatSize = BitConverter.ToUInt32(boot, 0x24) * 512L;
                byte[] root = new byte[512];
                // The first sector after all FATs is read as the root directory. Only its first 16
                // entries of 32 bytes are searched, so a name beyond them reaches the throw below.
                stream.Position = reserved + boot[0x10] * fatSize;
                stream.Read(root, 0, 512);
                for (int entry = 0; entry < 512; entry += 32)
                {
                    if (System.Text.Encoding.ASCII.GetString(root, entry, 11) == p_name)
                    {
                        // The first cluster is the high word at 0x14 shifted above the low word at
                        // 0x1A.
                        uint cluster = (uint)BitConverter.ToUInt16(root, entry + 0x14) << 16 | BitConverter.ToUInt16(root, entry + 0x1A);
                        for (int fat = 0; fat < boot[0x10]; fat++)
                        {
                            // FAT32 entries are 4 bytes each, so cluster 5 sits at offset 20 in
                            // each FAT copy. Writing 5 there makes the cluster its own next
                            // cluster in every copy.
                            stream.Position = reserved + fat * fatSize + cluster * 4;
                            stream.Write(BitConverter.GetBytes(cluster), 0, 4);
                        }
                        return;
                    }
                }
            }
            throw new InvalidOperationException("No entry " + p_name);
        }

        /// <summary>Copies the first 100 file records of the NTFS partition p_ntfs into p_part at p_offset.</summary>
        private static void copyFileRecords(string p_ntfs, string p_part, long p_offset)
        {
            byte[] records = new byte[100 * 1024];
            using (FileStream stream = File.OpenRead(p_ntfs))
            {
                byte[] boot = new byte[512];
                stream.Read(boot, 0, 512);
                // The MFT starts at the cluster number at 0x30 of the NTFS boot sector, times
                // bytes per sector (0x0B), times sectors per cluster (0x0D). The 100 KB read from
                // there holds 100 records of 1 KB.
                stream.Position = BitConverter.ToInt64(boot, 0x30) * BitConverter.ToUInt16(boot, 0x0B) * boot[0x0D];
                stream.Read(records, 0, records.Length);
            }
            using (FileStream stream = new FileStream(p_part, FileMode.Open, FileAccess.Write))
            {
                stream.Position = p_offset;
                stream.Write(records, 0, records.Length);
            }
        }

        public void Dispose()
        {
            DiskImages.DeleteFolder();
        }
    }

    public class ScannerTests : IClassFixture<ScannerImages>
    {
        [Fact]
        public void AFat32RootListsItsFilesAroundAFolderAndSavesThemWhenTheirChainsLoop()
        {
            Ui.Run(() =>
            {
                PartitionData partition = RecoveryImages.Recover(RecoveryImages.MainForm(), ScannerImages.Plain, Message.WITHOUTDEL);
                // Nodes[0].Nodes[0] is the partition's root folder. Rows are sorted before
                // comparing because the scan order is not asserted.
                string root = partition.DirStruct.Nodes[0].Nodes[0].FullPath;
                string folder = RecoveryImages.Folder(partition.DirStruct.Nodes, "DIR").FullPath;
                List<string> rows = new List<string>();
                foreach (DataRow row in partition.FileInfoDataSet.Tables[0].Rows)
                {
                    rows.Add(row["File Name"] + " in " + row["FullPath"]);
                }
                rows.Sort();
                Assert.Equal(new[] { "FIRST.TXT in " + root, "INNER.TXT in " + folder, "LATER.TXT in " + root }, rows);

                string saved = RecoveryImages.NewOutputFolder();
                // The chain of LATER.TXT points back at its own cluster, so saving must still end
                // and write exactly its text bytes.
                partition.saveFiles(new List<DataRow> { RecoveryImages.File(partition, "LATER.TXT") }, saved);
                Assert.Equal(DiskImages.TextBytes(), File.ReadAllBytes(saved + "LATER.TXT"));
            });
        }

        [Fact]
        public void ScansOfAFat32WithSixteenThousandFoldersListThemAll()
        {
            Ui.Run(() =>
            {
                FrmPartition form = RecoveryImages.MainForm();
                // Recovers the partition twice on one form, once per mode; both scans must list
                // all 126 subfolders of A126.
                foreach (string mode in new[] { Message.WITHOUTDEL, Message.FORMAT })
                {
                    PartitionData partition = RecoveryImages.Recover(form, ScannerImages.ManyFolders, mode);
                    Assert.Equal(126, RecoveryImages.Folder(partition.DirStruct.Nodes, "A126").Nodes.Count);
                }
            });
        }

        [Fact]
        public void AFormattedFat32ScanListsTheFilesOfAnEarlierNtfs()
        {
            Ui.Run(() =>
            {
                // old.txt has no FAT directory entry, so it can only come from the NTFS records
                // copied into free space.
                PartitionData partition = RecoveryImages.Recover(RecoveryImages.MainForm(), ScannerImages.OverNtfs, Message.FORMAT);
                Assert.NotNull(RecoveryImages.File(partition, "old.txt"));
            });
        }

        [Fact]
        public void AStoppedFormattedFat32ScanReadsNoFurther()
        {
            Ui.Run(() =>
            {
                // The stop ends the scan UI once, and the scanner again when its loop ends.
                int ends = 0;
                PartitionData partition = RecoveryImages.Recover(RecoveryImages.MainForm(), ScannerImages.OverNtfs, Message.FORMAT, p_started: p_partition =>
                {
                    // Waits for the progress control to show, so the stop arrives while the scan
                    // is running.
                    Ui.WaitFor(() => p_partition.pgCtrl.Visible);
                    Progress.EnableCloseButton += () => ends++;
                    p_partition.m_objFAT.Stop(false);
                });
                Ui.WaitFor(() => ends == 2);
                // With both ends counted the scan is over, and the records at 30 MiB must not have
                // been listed.
                Assert.Null(RecoveryImages.File(partition, "old.txt"));
            });
        }
    }
}
