/*
 * Checks the search form on recovered FAT and NTFS partitions. A name must find matching files in
 * every folder. Found rows must extract or preview with the right bytes. A blank name must list
 * nothing and raise one alert. The search helper opens an FrmSearch on a partition's file data and
 * runs a search as a user would.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace PrinoVex.Recovery.NTFSPartition.Tests
{
    public class SearchTests : IClassFixture<RecoveryImages>
    {
        private readonly RecoveryImages m_images;

        public SearchTests(RecoveryImages p_images)
        {
            m_images = p_images;
        }

        private static FrmSearch search(PartitionData p_partition, string p_name)
        {
            // The data set is set before the form shows, and the name is typed and the button
            // clicked after it.
            FrmSearch frmSearch = new FrmSearch(p_partition);
            frmSearch.DiskData = p_partition.FileInfoDataSet;
            frmSearch.Show();
            frmSearch.nameTextBox.Text = p_name;
            frmSearch.searchButton.PerformClick();
            return frmSearch;
        }

        [Fact]
        public void SearchFindsTheMatchingFilesOfEveryFolderOnly()
        {
            Ui.Run(() =>
            {
                PartitionData partition = RecoveryImages.Recover(RecoveryImages.MainForm(), RecoveryImages.FAT, Message.WITHDEL);
                FrmSearch frmSearch = search(partition, "hello");
                List<string> found = new List<string>();
                foreach (DataGridViewRow row in frmSearch.resultGrid.Rows)
                {
                    found.Add(row.Cells["File Name"].Value + " " + row.Cells["File Size"].Value);
                }
                // Sort compares the strings as text, so the expected order holds only while the
                // DOCS copy's length sorts before the root copy's.
                found.Sort();
                Assert.Equal(new[] { "HELLO.TXT " + m_images.DocsHello.Length, "HELLO.TXT " + m_images.Hello.Length }, found);
            });
        }

        [Fact]
        public void ExtractingOrPreviewingAFoundFileWritesItsBytes()
        {
            Ui.Run(() =>
            {
                PartitionData partition = RecoveryImages.Recover(RecoveryImages.MainForm(), RecoveryImages.NTFS, Message.WITHDEL);
                FrmSearch frmSearch = search(partition, "big");
                string folder = RecoveryImages.NewOutputFolder();
                // Result rows are reached through their DataRowView, giving the underlying DataRow
                // that extract and previewRow take.
                frmSearch.extract(new[] { ((DataRowView)frmSearch.resultGrid.Rows[0].DataBoundItem).Row }, folder);
                Assert.Equal(m_images.Big, File.ReadAllBytes(folder + "big.bin"));

                frmSearch = search(partition, "frag");
                string copy = Path.Combine(Application.StartupPath, "temp", "sys_hdd_rec", "tempery.prinovex.files.frag.bin");
                File.Delete(copy);
                // The search form, not the partition, is passed as the second argument here.
                partition.previewRow(((DataRowView)frmSearch.resultGrid.Rows[0].DataBoundItem).Row, frmSearch);
                Assert.Equal(m_images.Frag, File.ReadAllBytes(copy));
            });
        }

        [Fact]
        public void AnEmptyNameListsNothingAndTellsTheUser()
        {
            Ui.Run(() =>
            {
                PartitionData partition = RecoveryImages.Recover(RecoveryImages.MainForm(), RecoveryImages.FAT, Message.WITHDEL);
                // A name of spaces only must count as empty.
                FrmSearch frmSearch = search(partition, "  ");
                Assert.Equal(0, frmSearch.resultGrid.Rows.Count);
                Assert.Single(Ui.Alerts);
            });
        }
    }
}
