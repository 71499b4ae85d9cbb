/*
 * Checks that RecoveryImages.MainForm gives the demo caption and shows g_homePage as the first
 * control of its parent.
 */
using PrinoVex.Gadgets;
using Xunit;

namespace PrinoVex.Recovery.NTFSPartition.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void MainFormComesUpAsDemoWithItsHomePage()
        {
            Ui.Run(() =>
            {
                FrmPartition form = RecoveryImages.MainForm();
                Assert.Equal("PrinoVex NTFS Partition Recovery 1.0 - Demo Version", form.Text);
                Assert.True(form.g_homePage.Visible);
                Assert.Same(form.g_homePage, form.g_homePage.Parent.Controls[0]);
            });
        }
    }
}
