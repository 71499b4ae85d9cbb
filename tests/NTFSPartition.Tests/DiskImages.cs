// Test helper: makes NTFS and FAT32 disk images with Debian's tools (mkntfs, ntfscp, mkfs.vfat, mtools, sfdisk)
// in a temp folder named by DISK_IMAGES, which the kernel32 and WMI stand-ins read as the machine's disks.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace PrinoVex.Recovery.NTFSPartition.Tests
{
    internal static class DiskImages
    {
        public const string SmallText = "Hello from the partition recovery tests.\r\nSecond line.\r\n";

        /// <summary>The current image folder (made by NewFolder).</summary>
        public static string Folder { get; private set; }

        /// <summary>One partition of a disk image: the partition file, its MBR type and, after MakeDisk, its place.</summary>
        internal sealed class Partition
        {
            public string File;
            public int Type;
            public bool Logical;
            public long Start;
            public long Size;

            public Partition(string file, int type, bool logical = false)
            {
                File = file;
                Type = type;
                Logical = logical;
            }
        }

        /// <summary>Makes a fresh empty image folder and points DISK_IMAGES at it.</summary>
        public static string NewFolder()
        {
            Folder = Path.Combine(Path.GetTempPath(), "ntfsp-images-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("DISK_IMAGES", Folder);
            return Folder;
        }

        public static void DeleteFolder()
        {
            if (Folder != null && Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
        }

        /// <summary>Path of disk image n (\\.\PhysicalDriveN); names sort in disk order for n below 10.</summary>
        public static string ImagePath(int n)
        {
            return Path.Combine(Folder, "disk" + n + ".img");
        }

        /// <summary>Deterministic pseudo-random bytes.</summary>
        public static byte[] RandomBytes(int length, int seed = 1)
        {
            byte[] data = new byte[length];
            uint state = (uint)seed * 2654435761u + 12345u;
            for (int i = 0; i < length; i++)
            {
                state = state * 1664525u + 1013904223u;
                data[i] = (byte)(state >> 24);
            }
            return data;
        }

        public static byte[] TextBytes(string text = SmallText)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        /// <summary>Runs a bash script and returns its output; throws with the output when it fails.</summary>
        public static string Run(string script)
        {
            ProcessStartInfo info = new ProcessStartInfo("bash", "-s");
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.EnvironmentVariables["MTOOLS_SKIP_CHECK"] = "1";
            using (Process process = Process.Start(info))
            {
                process.StandardInput.Write("exec 2>&1\nset -e -o pipefail\n" + script + "\n");
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException("Command failed (" + process.ExitCode + "):\n" + script + "\n" + output);
                }
                return output;
            }
        }

        /// <summary>Quotes a value for bash.</summary>
        public static string Q(string value)
        {
            return "'" + value.Replace("'", "'\\''") + "'";
        }

        /// <summary>Makes an empty NTFS partition file (4096-byte clusters) in the image folder.</summary>
        public static string MakeNtfs(string name, int sizeMiB = 16)
        {
            string part = Path.Combine(Folder, name);
            Run("truncate -s " + sizeMiB + "M " + Q(part) + "\nmkntfs -F -Q -q " + Q(part));
            return part;
        }

        /// <summary>Copies content into the NTFS partition file at path (folders separated by '/', must exist).</summary>
        public static void NtfsAdd(string part, string path, byte[] content)
        {
            string source = WriteSource(content);
            Run("ntfscp -q " + Q(part) + " " + Q(source) + " " + Q(path));
        }

        /// <summary>Marks the file at path deleted: clears the in-use bit of its FILE record's flags (0x16).</summary>
        public static void NtfsDelete(string part, string path)
        {
            string info = Run("ntfsinfo -F " + Q(path) + " " + Q(part));
            Match match = Regex.Match(info, @"Dumping Inode (\d+)");
            if (!match.Success)
            {
                throw new InvalidOperationException("No inode for " + path + ":\n" + info);
            }
            long inode = long.Parse(match.Groups[1].Value);
            using (FileStream stream = new FileStream(part, FileMode.Open, FileAccess.ReadWrite))
            {
                byte[] boot = new byte[512];
                stream.Read(boot, 0, 512);
                long clusterSize = (long)BitConverter.ToUInt16(boot, 0x0B) * boot[0x0D];
                sbyte perRecord = (sbyte)boot[0x40];
                long recordSize = perRecord < 0 ? 1L << -perRecord : perRecord * clusterSize;
                long offset = BitConverter.ToInt64(boot, 0x30) * clusterSize + inode * recordSize;
                byte[] header = new byte[0x18];
                stream.Position = offset;
                stream.Read(header, 0, header.Length);
                if (Encoding.ASCII.GetString(header, 0, 4) != "FILE")
                {
                    throw new InvalidOperationException("No FILE record at " + offset + " for " + path);
                }
                header[0x16] &= 0xFE;
                stream.Position = offset + 0x16;
                stream.WriteByte(header[0x16]);
            }
        }

        /// <summary>Makes an empty FAT32 partition file with 512-byte clusters, a volume label (none when null) and OEM name MSDOS5.0.</summary>
        public static string MakeFat32(string name, int sizeMiB = 40, string label = "TESTVOL")
        {
            string part = Path.Combine(Folder, name);
            Run("truncate -s " + sizeMiB + "M " + Q(part) + "\nmkfs.vfat -F 32 -s 1 " + (label == null ? "" : "-n " + label + " ") + Q(part) + " >/dev/null");
            byte[] oem = Encoding.ASCII.GetBytes("MSDOS5.0");
            using (FileStream stream = new FileStream(part, FileMode.Open, FileAccess.Write))
            {
                foreach (long sector in new long[] { 0, 6 })
                {
                    stream.Position = sector * 512 + 3;
                    stream.Write(oem, 0, oem.Length);
                }
            }
            return part;
        }

        /// <summary>Copies content into the FAT32 partition file at path (like "dir/name.txt", folders must exist).</summary>
        public static void FatAdd(string part, string path, byte[] content)
        {
            string source = WriteSource(content);
            Run("mcopy -o -i " + Q(part) + " " + Q(source) + " " + Q("::/" + path));
        }

        public static void FatMkdir(string part, string path)
        {
            Run("mmd -i " + Q(part) + " " + Q("::/" + path));
        }

        public static void FatDelete(string part, string path)
        {
            Run("mdel -i " + Q(part) + " " + Q("::/" + path));
        }

        /// <summary>
        /// Writes disk image n with an MBR partition table: the primary partitions in order, then, when any
        /// partition is logical, an extended partition (type 0x0F) holding the logical ones. Each partition file
        /// is copied in at its offset; Start and Size (bytes) of each partition are filled in and it is returned.
        /// </summary>
        public static Partition[] MakeDisk(int n, params Partition[] partitions)
        {
            string image = ImagePath(n);
            long total = 2L << 20;
            StringBuilder script = new StringBuilder();
            StringBuilder logical = new StringBuilder();
            int logicalNumber = 5;
            List<Partition> order = new List<Partition>();
            foreach (Partition p in partitions)
            {
                long size = new FileInfo(p.File).Length;
                total += (size + (1L << 20) - 1) / (1L << 20) * (1L << 20) + (1L << 20);
                string line = "size=" + (size + 511) / 512 + ", type=" + p.Type.ToString("x") + "\n";
                if (p.Logical)
                {
                    logical.Append(image + logicalNumber++ + " : " + line);
                }
                else
                {
                    script.Append(line);
                    order.Add(p);
                }
            }
            if (logical.Length > 0)
            {
                script.Append("type=f\n").Append(logical);
                order.Add(null);
            }
            foreach (Partition p in partitions)
            {
                if (p.Logical)
                {
                    order.Add(p);
                }
            }
            File.WriteAllText(image + ".sfdisk", script.ToString());
            string dump = Run("rm -f " + Q(image) + "\ntruncate -s " + total + " " + Q(image) + "\n"
                + "sfdisk -q " + Q(image) + " < " + Q(image + ".sfdisk") + "\nsfdisk -d " + Q(image));
            MatchCollection rows = Regex.Matches(dump, @"start=\s*(\d+),\s*size=\s*(\d+)");
            if (rows.Count != order.Count)
            {
                throw new InvalidOperationException("Unexpected partition table:\n" + dump);
            }
            StringBuilder copy = new StringBuilder();
            for (int i = 0; i < order.Count; i++)
            {
                if (order[i] != null)
                {
                    order[i].Start = long.Parse(rows[i].Groups[1].Value) * 512;
                    order[i].Size = long.Parse(rows[i].Groups[2].Value) * 512;
                    copy.Append("dd if=" + Q(order[i].File) + " of=" + Q(image) + " bs=1M oflag=seek_bytes seek="
                        + order[i].Start + " conv=notrunc,sparse status=none\n");
                }
            }
            Run(copy.ToString());
            File.Delete(image + ".sfdisk");
            return partitions;
        }

        /// <summary>Makes disk image n a whole-disk volume: the partition file itself, boot record at sector 0.</summary>
        public static string MakeWholeDisk(int n, string part)
        {
            File.Copy(part, ImagePath(n), true);
            return ImagePath(n);
        }

        private static string WriteSource(byte[] content)
        {
            string source = Path.Combine(Folder, "source.tmp");
            File.WriteAllBytes(source, content);
            return source;
        }
    }
}
