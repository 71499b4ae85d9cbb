/*
 * Drives full recoveries of the NTFS and FAT partitions that RecoveryImages provides, through the
 * main form. It checks what each scan mode lists, and what saving files, saving folders and
 * previewing write. It also checks that a repeated recovery reloads the saved scan, and that
 * declining to quit hides the save menu. Each test runs its body through Ui.Run, gets a
 * PartitionData from RecoveryImages.Recover, and compares written bytes with the contents the
 * shared fixture keeps. Tests that write output take a fresh folder from NewOutputFolder.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace PrinoVex.Recovery.NTFSPartition.Tests
{
    public class RecoveryTests : IClassFixture<RecoveryImages>
    {
        private readonly RecoveryImages m_images;

        public RecoveryTests(RecoveryImages p_images)
        {
            m_images = p_images;
        }

        /// <summary>
        /// Runs once for each image row, recovering the same partition on one form in all three
        /// modes in turn.
        /// </summary>
        [Theory]
        [InlineData(RecoveryImages.NTFS)]
        [InlineData(RecoveryImages.FAT)]
        public void ScansListLiveAndDeletedFilesByMode(int p_row)
        {
            Ui.Run(() =>
            {
                FrmPartition form = RecoveryImages.MainForm();
                PartitionData withDeleted = RecoveryImages.Recover(form, p_row, Message.WITHDEL);
                // File returns the row of the named file, or null when the scan did not list it,
                // which the WITHOUTDEL checks below rely on.
                Assert.False((bool)RecoveryImages.File(withDeleted, "hello.txt")["Deleted"]);
                Assert.True((bool)RecoveryImages.File(withDeleted, "one.txt")["Deleted"]);
                // Both sides are compared as object here, so the File Size cell must hold a ulong;
                // a cell of another numeric type fails even with the same value.
                Assert.Equal((ulong)m_images.Big.Length, RecoveryImages.File(withDeleted, "big.bin")["File Size"]);

                PartitionData withoutDeleted = RecoveryImages.Recover(form, p_row, Message.WITHOUTDEL);
                Assert.NotNull(RecoveryImages.File(withoutDeleted, "hello.txt"));
                // one.txt is listed as deleted above, so the mode that leaves deleted files out
                // must not list it at all.
                Assert.Null(RecoveryImages.File(withoutDeleted, "one.txt"));

                PartitionData formatted = RecoveryImages.Recover(form, p_row, Message.FORMAT);
                Assert.NotNull(RecoveryImages.File(formatted, "big.bin"));
            });
        }

        [Fact]
        public void SelectingAFolderListsItsFiles()
        {
            Ui.Run(() =>
            {
                PartitionData partition = RecoveryImages.Recover(RecoveryImages.MainForm(), RecoveryImages.FAT, Message.WITHOUTDEL);
                // Selecting the DOCS node fills the file grid, and its rows are read unsorted, so
                // the expected list fixes the order BIG.BIN then HELLO.TXT.
                partition.DirStruct.SelectedNode = RecoveryImages.Folder(partition.DirStruct.Nodes, "DOCS");
                List<string> listed = new List<string>();
                foreach (DataGridViewRow row in partition.m_filelistGrid.DataGrid.Rows)
                {
                    listed.Add(row.Cells["File Name"].Value + " " + row.Cells["File Size"].Value);
                }
                Assert.Equal(new[] { "BIG.BIN 20000", "HELLO.TXT " + m_images.DocsHello.Length }, listed);
            });
        }

        [Theory]
        [InlineData(RecoveryImages.NTFS)]
        [InlineData(RecoveryImages.FAT)]
        public void SavingAFileWritesTheBytesThePartitionHolds(int p_row)
        {
            Ui.Run(() =>
            {
                PartitionData partition = RecoveryImages.Recover(RecoveryImages.MainForm(), p_row, Message.WITHOUTDEL);
                string folder = RecoveryImages.NewOutputFolder();
                DataRow big = RecoveryImages.File(partition, "big.bin");
                if (p_row == RecoveryImages.NTFS)
                {
                    // A file held in its MFT record and a file in three runs.
                    partition.saveFiles(new List<DataRow> { RecoveryImages.File(partition, "hello.txt"), RecoveryImages.File(partition, "frag.bin") }, folder);
                    // Paths are joined by concatenation, so NewOutputFolder must return a folder
                    // path that ends in a separator.
                    Assert.Equal(m_images.Hello, File.ReadAllBytes(folder + "hello.txt"));
                    Assert.Equal(m_images.Frag, File.ReadAllBytes(folder + "frag.bin"));
                }
                partition.saveFiles(new List<DataRow> { big }, folder);
                // The saved name is read back from the row, because the FAT scan lists the file in
                // upper case.
                Assert.Equal(m_images.Big, File.ReadAllBytes(folder + big["File Name"]));
            });
        }

        [Fact]
        public void SavingAFolderWritesItsFilesInAFolderOfItsName()
        {
            Ui.Run(() =>
            {
                PartitionData partition = RecoveryImages.Recover(RecoveryImages.MainForm(), RecoveryImages.FAT, Message.WITHOUTDEL);
                string folder = RecoveryImages.NewOutputFolder();
                partition.saveFolder(RecoveryImages.Folder(partition.DirStruct.Nodes, "DOCS"), folder);
                Assert.Equal(m_images.Big, File.ReadAllBytes(Path.Combine(folder, "DOCS", "BIG.BIN")));
                Assert.Equal(m_images.DocsHello, File.ReadAllBytes(Path.Combine(folder, "DOCS", "HELLO.TXT")));
            });
        }

        [Theory]
        [InlineData(RecoveryImages.NTFS)]
        [InlineData(RecoveryImages.FAT)]
        public void PreviewWritesTheTemporaryCopy(int p_row)
        {
            Ui.Run(() =>
            {
                PartitionData partition = RecoveryImages.Recover(RecoveryImages.MainForm(), p_row, Message.WITHOUTDEL);
                DataRow big = RecoveryImages.File(partition, "big.bin");
                // previewRow writes its copy under the application's temp folder with this fixed
                // prefix. The old copy is deleted first so that a copy from an earlier run cannot
                // pass the check; File.Delete does nothing when the file is absent.
                string copy = Path.Combine(Application.StartupPath, "temp", "sys_hdd_rec", "tempery.prinovex.files." + big["File Name"]);
                File.Delete(copy);
                partition.previewRow(big, partition);
                Assert.Equal(m_images.Big, File.ReadAllBytes(copy));
            });
        }

        [Theory]
        [InlineData(RecoveryImages.NTFS)]
        [InlineData(RecoveryImages.FAT)]
        public void ASecondRecoveryReloadsTheSavedScan(int p_row)
        {
            Ui.Run(() =>
            {
                FrmPartition form = RecoveryImages.MainForm();
                PartitionData first = RecoveryImages.Recover(form, p_row, Message.WITHDEL);
                string image = DiskImages.ImagePath(1);
                PartitionData second;
                try
                {
                    // The callback moves the disk image away during the second recovery, so that
                    // recovery's tree and rows can only come from the scan saved by the first. The
                    // finally puts the image back even when Recover throws, so later tests still
                    // find it.
                    second = RecoveryImages.Recover(form, p_row, Message.WITHDEL, true, () => File.Move(image, image + ".away"));
                }
                finally
                {
                    if (File.Exists(image + ".away"))
                    {
                        File.Move(image + ".away", image);
                    }
                }
                // Compares the whole serialized folder tree under the partition node, then every
                // file row with its name, size, path, deleted flag and index.
                Assert.Equal(tree(first.DirStruct.Nodes[0].Nodes[0]), tree(second.DirStruct.Nodes[0].Nodes[0]));
                Assert.Equal(files(first), files(second));

                // Files are saved from the reloaded scan as from the scan.
                string folder = RecoveryImages.NewOutputFolder();
                // The image is back in place by now, so this save reads the partition through the
                // reloaded rows.
                DataRow big = RecoveryImages.File(second, "big.bin");
                second.saveFiles(new List<DataRow> { big }, folder);
                Assert.Equal(m_images.Big, File.ReadAllBytes(folder + big["File Name"]));
            });
        }

        [Fact]
        public void DecliningToQuitBringsUpNoSaveMenu()
        {
            Ui.Run(() =>
            {
                FrmPartition form = RecoveryImages.MainForm();
                // Ui.Answer makes the prompt raised by Close answer No.
                Ui.Answer = DialogResult.No;
                form.Close();
                // Nothing is recovered yet, so there is nothing to save.
                Assert.False(((ToolStripMenuItem)form.MainMenuStrip.Items[0]).DropDownItems["saveToolStripMenuItem"].Available);
            });
        }

        /// <summary>
        /// Serializes a node and its descendants depth first as Text(children). For example, root R
        /// with children A and B, where B holds C, gives "R(A()B(C()))". Equal strings therefore
        /// mean equal names, order and nesting.
        /// </summary>
        private static string tree(TreeNode p_node)
        {
            string text = p_node.Text + "(";
            foreach (TreeNode child in p_node.Nodes)
            {
                text += tree(child);
            }
            return text + ")";
        }

        /// <summary>
        /// Builds one string per row of the first table, in table order, so two scans compare equal
        /// only with the same rows in the same order.
        /// </summary>
        private static List<string> files(PartitionData p_partition)
        {
            List<string> rows = new List<string>();
            foreach (DataRow row in p_partition.FileInfoDataSet.Tables[0].Rows)
            {
                rows.Add(row["File Name"] + "|" + row["File Size"] + "|" + row["FullPath"] + "|" + row["Deleted"] + "|" + row["FileIndex"]);
            }
            return rows;
        }
    }
}
