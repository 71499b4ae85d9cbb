/*
 * Drives DriveList on a shown form over disk images made by DiskImages and records what its action
 * buttons raise. Each test starts a fresh image folder holding disk 0 as a blank 1 MiB image, and
 * deletes the folder afterwards. The handlers attached in showDriveList log each event name to
 * m_events and each handed-over Drive to m_drives, which the tests compare as pipe-joined strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;
using P = PrinoVex.Recovery.NTFSPartition.Tests.DiskImages.Partition;

namespace PrinoVex.Recovery.NTFSPartition.Tests
{
    public class DriveListTests : IDisposable
    {
        private readonly List<string> m_events = new List<string>();
        private readonly List<Drive> m_drives = new List<Drive>();

        public DriveListTests()
        {
            DiskImages.NewFolder();
            File.WriteAllBytes(DiskImages.ImagePath(0), new byte[1 << 20]);
        }

        public void Dispose()
        {
            DiskImages.DeleteFolder();
        }

        [Fact]
        public void EachActionHandsOverTheSelectedPartitionWithItsMode()
        {
            P[] parts = DiskImages.MakeDisk(1, new P(DiskImages.MakeNtfs("ntfs.part"), 0x07), new P(DiskImages.MakeFat32("fat.part"), 0x0C));
            Ui.Run(() =>
            {
                DriveList list = showDriveList();
                Assert.Equal(2, list.partitionGrid.Rows.Count);

                // Each click first makes the given row current, so the Drive handed over is that
                // row's.
                click(list, list.withoutDeletedButton, 0);
                click(list, list.withDeletedButton, 1);
                click(list, list.formatButton, 0);

                // Every action raises DisableCloseButton before its own event.
                Assert.Equal(new[]
                {
                    "disable", "RecoverWithoutDeleted", "disable", "RecoverWithDeleted", "disable", "RecoverFormat"
                }, m_events);
                // Disk 1's two partitions take E: and F:, and both Drives are expected to be named
                // F. The NTFS offset is expected one 512-byte sector before its partition start,
                // and the FAT32 offset at its start.
                string ntfs = drive("NTFS Partition", parts[0].Start - 512, parts[0].Size);
                string fat = drive("FAT32 Partition", parts[1].Start, parts[1].Size);
                Assert.Equal(new[] { ntfs + "|WITHOUTDEL", fat + "|WITHDEL", ntfs + "|FORMAT" }, m_drives.ConvertAll(describe));
                Assert.Empty(Ui.Alerts);
            });
        }

        [Fact]
        public void AnActionWithoutAPartitionRaisesNothingAndTellsTheUser()
        {
            Ui.Run(() =>
            {
                DriveList list = showDriveList();
                // With no disk 1 image the grid is empty, so no row can be selected.
                Assert.Equal(0, list.partitionGrid.Rows.Count);

                list.withDeletedButton.PerformClick();

                // Not even DisableCloseButton is raised; a single alert is shown instead.
                Assert.Empty(m_events);
                Assert.Single(Ui.Alerts);
            });
        }

        private DriveList showDriveList()
        {
            DriveList list = new DriveList();
            list.DisableCloseButton += (s, e) => m_events.Add("disable");
            list.RecoverWithoutDeleted += d => record("RecoverWithoutDeleted", d);
            list.RecoverWithDeleted += d => record("RecoverWithDeleted", d);
            list.RecoverFormat += d => record("RecoverFormat", d);
            Form form = new Form();
            list.Dock = DockStyle.Fill;
            form.Controls.Add(list);
            form.Show();
            // Lets the shown form handle its pending messages before the test reads the grid.
            Application.DoEvents();
            return list;
        }

        private void record(string name, Drive drive)
        {
            m_events.Add(name);
            m_drives.Add(drive);
        }

        private static void click(DriveList list, Button button, int row)
        {
            list.partitionGrid.CurrentCell = list.partitionGrid.Rows[row].Cells[0];
            button.PerformClick();
            Application.DoEvents();
        }

        private static string drive(string type, long offset, long size)
        {
            return string.Join("|", @"\\.\PhysicalDrive1", "F", type, offset, size);
        }

        private static string describe(Drive drive)
        {
            return string.Join("|", drive.Device, drive.Name, drive.Type, drive.partitionOffset, drive.partitionSizeinBytes, drive.Mode);
        }
    }
}
