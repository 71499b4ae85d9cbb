/*
 * Checks two UI pieces without recovering anything. The first is the main form's demo limits:
 * saving, and activating with a refused key, each raise an alert and leave the demo title in
 * place. The second is PagingControl, whose four buttons move a two-row page over a five-row table
 * and stay put past either end. The helpers click a button found by name inside the control and
 * read the names on the current page.
 */
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using PrinoVex.Gadgets;
using Xunit;

namespace PrinoVex.Recovery.NTFSPartition.Tests
{
    public class UiHelperTests
    {
        [Fact]
        public void DemoRefusesSavingAndActivation()
        {
            Ui.Run(() =>
            {
                FrmPartition form = RecoveryImages.MainForm();

                // The save button is made visible first so that it can be clicked in the demo.
                form.savetoolStripButton.Visible = true;
                form.savetoolStripButton.PerformClick();
                Assert.Equal(new[] { "This feature is available in Registered Version." }, Ui.Alerts);

                Ui.Alerts.Clear();
                Ui.Key = "ABCDE-12345-FGHIJ-67890";
                // The activation button is a private field, so it is read by reflection; Ui.Key
                // supplies the key that activation asks for.
                ToolStripButton activate = (ToolStripButton)typeof(FrmPartition)
                    .GetField("activetoolStripButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                activate.PerformClick();
                Assert.Equal(new[] { "The activation key was refused." }, Ui.Alerts);
                Assert.EndsWith(" - Demo Version", form.Text);
                Assert.False(Util.IsFullVersion());
            });
        }

        [Fact]
        public void PagingControlMovesThroughPagesAndStopsAtTheEnds()
        {
            Ui.Run(() =>
            {
                DataTable table = new DataTable("Files");
                table.Columns.Add("File Name", typeof(string));
                for (int i = 1; i <= 5; i++)
                {
                    table.Rows.Add("file" + i);
                }
                // Pages of 2 over 5 rows give file1 and file2, then file3 and file4, then file5.
                // Next on the last page and Previous on the first leave the page unchanged.
                PagingControl paging = new PagingControl(table, 2);
                Form form = new Form();
                paging.Dock = DockStyle.Fill;
                form.Controls.Add(paging);
                form.Show();
                // DoEvents lets the shown form lay out and fill its grid before rows are read;
                // click does the same after each press.
                Application.DoEvents();

                Assert.Equal("file1 file2", page(paging));
                click(paging, "btnNext");
                Assert.Equal("file3 file4", page(paging));
                click(paging, "btnNext");
                Assert.Equal("file5", page(paging));
                click(paging, "btnNext");
                Assert.Equal("file5", page(paging));
                click(paging, "btnPrevious");
                Assert.Equal("file3 file4", page(paging));
                click(paging, "btnFirst");
                Assert.Equal("file1 file2", page(paging));
                click(paging, "btnPrevious");
                Assert.Equal("file1 file2", page(paging));
                click(paging, "btnLast");
                Assert.Equal("file5", page(paging));
            });
        }

        /// <summary>
        /// Searches child controls recursively and clicks the first match; an unknown name throws
        /// on the index.
        /// </summary>
        private static void click(PagingControl paging, string button)
        {
            ((Button)paging.Controls.Find(button, true)[0]).PerformClick();
            Application.DoEvents();
        }

        /// <summary>
        /// Joins the File Name cells of the visible page with single spaces.
        /// </summary>
        private static string page(PagingControl paging)
        {
            List<string> names = new List<string>();
            foreach (DataGridViewRow row in paging.DataGrid.Rows)
            {
                names.Add((string)row.Cells["File Name"].Value);
            }
            return string.Join(" ", names);
        }
    }
}
