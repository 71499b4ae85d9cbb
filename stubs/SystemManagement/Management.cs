// Stand-in for the WMI classes of System.Management that NTFSPartitionManager queries.
// Disks are the *.img files of the folder named by DISK_IMAGES, in sorted order of file names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> m_properties = new Dictionary<string, object>();

        /// <summary>
        /// Any name can be set, and a name never set reads as null in this stub, unlike
        /// System.Management, where a property the WMI class does not define throws
        /// ManagementException.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                object value;
                return m_properties.TryGetValue(propertyName, out value) ? value : null;
            }
            set
            {
                m_properties[propertyName] = value;
            }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> m_items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            m_items = items;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(m_items);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            private readonly List<ManagementObject> m_items;
            private int m_index = -1;

            internal ManagementObjectEnumerator(List<ManagementObject> items)
            {
                m_items = items;
            }

            public ManagementBaseObject Current
            {
                get { return m_items[m_index]; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                m_index++;
                return m_index < m_items.Count;
            }

            public void Reset()
            {
                m_index = -1;
            }

            public void Dispose()
            {
            }
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly string m_query;

        public ManagementObjectSearcher(string queryString)
        {
            m_query = queryString;
        }

        /// <summary>
        /// Queries are recognised by substrings here rather than run as WQL through WMI as
        /// System.Management does, so any query outside these forms returns an empty collection,
        /// where the real searcher would execute it.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            List<ManagementObject> result = new List<ManagementObject>();
            string query = m_query.Trim();
            string[] images = DiskImages();
            if (query.StartsWith("ASSOCIATORS OF", StringComparison.OrdinalIgnoreCase))
            {
                string key = Between(query, "DeviceID='", "'");
                if (query.IndexOf("Win32_DiskDriveToDiskPartition", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    int disk = DiskNumber(key, images.Length);
                    if (disk >= 0)
                    {
                        int count = PartitionCount(images[disk]);
                        for (int m = 0; m < count; m++)
                        {
                            result.Add(Make("DeviceID", "Disk #" + disk + ", Partition #" + m));
                        }
                    }
                }
                else if (query.IndexOf("Win32_LogicalDiskToPartition", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    string letter = DriveLetter(key, images);
                    if (letter != null)
                    {
                        result.Add(Make("Name", letter));
                    }
                }
            }
            else if (query.IndexOf("FROM Win32_DiskDrive", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                bool usbOnly = query.IndexOf("InterfaceType='USB'", StringComparison.OrdinalIgnoreCase) >= 0;
                for (int n = 0; n < images.Length; n++)
                {
                    // Disk 0 and the disks whose file names end in "-ide.img" are internal.
                    bool internalDisk = n == 0 || images[n].EndsWith("-ide.img", StringComparison.Ordinal);
                    if (usbOnly && internalDisk)
                    {
                        continue;
                    }
                    ManagementObject disk = Make("DeviceID", @"\\.\PHYSICALDRIVE" + n);
                    disk["Model"] = Path.GetFileNameWithoutExtension(images[n]);
                    disk["InterfaceType"] = internalDisk ? "IDE" : "USB";
                    result.Add(disk);
                }
            }
            return new ManagementObjectCollection(result);
        }

        // The *.img files of DISK_IMAGES in ordinal order of their names; disk N is entry N.
        private static string[] DiskImages()
        {
            string folder = Environment.GetEnvironmentVariable("DISK_IMAGES");
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return new string[0];
            }
            List<string> names = new List<string>();
            foreach (string path in Directory.GetFiles(folder))
            {
                string name = Path.GetFileName(path);
                if (name.Length > 4 && name.EndsWith(".img", StringComparison.Ordinal))
                {
                    names.Add(name);
                }
            }
            names.Sort(StringComparer.Ordinal);
            for (int i = 0; i < names.Count; i++)
            {
                names[i] = Path.Combine(folder, names[i]);
            }
            return names.ToArray();
        }

        private static ManagementObject Make(string property, object value)
        {
            ManagementObject item = new ManagementObject();
            item[property] = value;
            return item;
        }

        private static string Between(string text, string start, string end)
        {
            int from = text.IndexOf(start, StringComparison.OrdinalIgnoreCase);
            if (from < 0)
            {
                return "";
            }
            from += start.Length;
            int to = text.IndexOf(end, from, StringComparison.Ordinal);
            return to < 0 ? text.Substring(from) : text.Substring(from, to - from);
        }

        // "\\.\PHYSICALDRIVEn" gives n, or -1 when there is no such disk.
        private static int DiskNumber(string deviceId, int diskCount)
        {
            const string prefix = @"\\.\PHYSICALDRIVE";
            int n;
            if (!deviceId.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                || !int.TryParse(deviceId.Substring(prefix.Length), out n) || n < 0 || n >= diskCount)
            {
                return -1;
            }
            return n;
        }

        // Primary partitions of the MBR (non-zero type), or 1 when sector 0 is a volume boot record.
        private static int PartitionCount(string image)
        {
            byte[] sector = new byte[512];
            using (FileStream stream = File.OpenRead(image))
            {
                if (stream.Read(sector, 0, 512) < 512)
                {
                    return 0;
                }
            }
            if (sector[0] == 0xEB && sector[2] == 0x90)
            {
                return 1;
            }
            int count = 0;
            for (int e = 0; e < 4; e++)
            {
                if (sector[446 + 16 * e + 4] != 0)
                {
                    count++;
                }
            }
            return count;
        }

        // Letters from E: on, given out in order over the partitions of disks 1 and up.
        private static string DriveLetter(string deviceId, string[] images)
        {
            int comma = deviceId.IndexOf(',');
            int disk, partition;
            if (!deviceId.StartsWith("Disk #", StringComparison.OrdinalIgnoreCase) || comma < 0
                || !int.TryParse(deviceId.Substring(6, comma - 6).Trim(), out disk)
                || !int.TryParse(Between(deviceId, "Partition #", "'").Trim(), out partition)
                || disk < 1 || disk >= images.Length)
            {
                return null;
            }
            int letter = 'E';
            for (int n = 1; n < disk; n++)
            {
                letter += PartitionCount(images[n]);
            }
            if (partition >= PartitionCount(images[disk]))
            {
                return null;
            }
            return (char)(letter + partition) + ":";
        }
    }
}
