using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace PrinoVex.Recovery.NTFSPartition.Tests
{
    /// <summary>
    /// Disk 1 holds an NTFS partition (big.bin over several clusters, frag.bin in three runs, hello.txt
    /// in its MFT record, deleted gone.txt) and a FAT32 one (hello.txt, deleted gone.txt, big.bin and
    /// another hello.txt in docs, empty folder Café); disk 0 lists nothing.
    /// </summary>
    public class RecoveryImages : IDisposable
    {
        public const int NTFS = 0;
        public const int FAT = 1;
        public readonly byte[] Big = DiskImages.RandomBytes(20000);
        public readonly byte[] Frag = DiskImages.RandomBytes(7000000, 2);
        public readonly byte[] Hello = DiskImages.TextBytes();
        public readonly byte[] DocsHello = DiskImages.TextBytes("In docs.\r\n");

        /// <summary>Where scans are saved: beside the program.</summary>
        public static readonly string SaveFiles = Path.Combine(Path.GetDirectoryName(typeof(PartitionData).Assembly.Location), "SaveFiles");

        public RecoveryImages()
        {
            DiskImages.NewFolder();
            string ntfs = DiskImages.MakeNtfs("ntfs.part");
            // frag.bin grows past big.bin, which took the clusters after its first two, up to the
            // partition's end (a middle run over 700 KiB) and on in free clusters before.
            DiskImages.NtfsAdd(ntfs, "frag.bin", DiskImages.RandomBytes(5000, 2));
            DiskImages.NtfsAdd(ntfs, "big.bin", Big);
            DiskImages.NtfsAdd(ntfs, "frag.bin", Frag);
            DiskImages.NtfsAdd(ntfs, "hello.txt", Hello);
            DiskImages.NtfsAdd(ntfs, "gone.txt", Hello);
            DiskImages.NtfsDelete(ntfs, "gone.txt");
            string fat = DiskImages.MakeFat32("fat.part");
            DiskImages.FatAdd(fat, "hello.txt", Hello);
            DiskImages.FatMkdir(fat, "docs");
            DiskImages.FatMkdir(fat, "Café");
            DiskImages.FatAdd(fat, "docs/big.bin", Big);
            DiskImages.FatAdd(fat, "docs/hello.txt", DocsHello);
            DiskImages.FatAdd(fat, "gone.txt", Hello);
            DiskImages.FatDelete(fat, "gone.txt");
            DiskImages.MakeDisk(0, new DiskImages.Partition(DiskImages.MakeFat32("dummy.part", 34), 0xC));
            DiskImages.MakeDisk(1, new DiskImages.Partition(ntfs, 7), new DiskImages.Partition(fat, 0xC));
        }

        /// <summary>
        /// Recovers partition row p_row in p_mode through the main window: its Scan button, its drive
        /// list's row and button; waits for the scan to end and returns the main window's partition view.
        /// Saved scans are removed first unless p_keepSaved; p_listed runs once the drive list shows,
        /// p_started once the scan has started, with the new partition view.
        /// </summary>
        public static PartitionData Recover(FrmPartition p_form, int p_row, string p_mode, bool p_keepSaved = false, Action p_listed = null, Action<PartitionData> p_started = null)
        {
            if (!p_keepSaved)
            {
                foreach (string file in Directory.GetFiles(SaveFiles))
                {
                    System.IO.File.Delete(file);
                }
            }
            p_form.scantoolStripButton.PerformClick();
            DriveList list = p_form.g_objDriveList;
            list.partitionGrid.CurrentCell = list.partitionGrid.Rows[p_row].Cells[0];
            if (p_listed != null)
            {
                p_listed();
            }
            Button button = p_mode == Message.WITHOUTDEL ? list.withoutDeletedButton : p_mode == Message.WITHDEL ? list.withDeletedButton : list.formatButton;
            PartitionData previous = p_form.g_PartitionCtrl;
            button.PerformClick();
            if (p_started != null)
            {
                p_started(p_form.g_PartitionCtrl);
            }
            Ui.WaitFor(() => p_form.g_PartitionCtrl != previous && p_form.g_mainToolStrip.Enabled);
            return p_form.g_PartitionCtrl;
        }

        /// <summary>A shown main window; its constructor shows the splash for five seconds.</summary>
        public static FrmPartition MainForm()
        {
            // The folders the main window makes at start-up.
            Directory.CreateDirectory(Path.Combine(Application.StartupPath, "temp", "sys_hdd_rec"));
            Directory.CreateDirectory(SaveFiles);
            FrmPartition form = new FrmPartition();
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// The row of the file whose name ends in p_name (FAT shows 8.3 names in capitals and a
        /// deleted name without its first letter), in a folder whose path ends in p_folderEnd.
        /// </summary>
        public static DataRow File(PartitionData p_partition, string p_name, string p_folderEnd = "")
        {
            foreach (DataRow row in p_partition.FileInfoDataSet.Tables[0].Rows)
            {
                if (row["File Name"].ToString().EndsWith(p_name, StringComparison.OrdinalIgnoreCase) && row["FullPath"].ToString().EndsWith(p_folderEnd))
                {
                    return row;
                }
            }
            return null;
        }

        public static TreeNode Folder(TreeNodeCollection p_nodes, string p_text)
        {
            foreach (TreeNode node in p_nodes)
            {
                TreeNode found = node.Text == p_text ? node : Folder(node.Nodes, p_text);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public static string NewOutputFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ntfsp-out-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            return folder;
        }

        public void Dispose()
        {
            DiskImages.DeleteFolder();
        }
    }
}
