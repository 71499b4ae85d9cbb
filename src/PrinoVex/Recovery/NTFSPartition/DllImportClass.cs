using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PrinoVex.Recovery.NTFSPartition
{
    /// <summary>
    /// Base of the disk readers: the kernel32 calls they use for raw disk and file access, plus
    /// small conversion helpers.
    /// </summary>
    public unsafe class DllImportClass
    {
        public const uint GENERIC_READ = 0x80000000;
        public const uint GENERIC_WRITE = 0x40000000;
        /// <summary>
        /// Also tested against ATTR_FILENAME.dwFlags, where the same bit marks a directory.
        /// </summary>
        public const uint GENERIC_ALL = 0x10000000;
        public const uint FILE_SHARE_READ = 1;
        public const uint OPEN_EXISTING = 3;
        public const uint FILE_BEGIN = 0;
        public const uint FILE_CURRENT = 1;

        /// <summary>
        /// Caption of the message boxes; the main form sets it at start.
        /// </summary>
        public static string DIALOGCAPTION;

        /// <summary>
        /// Opens a disk (\\.\PhysicalDriveN) or a file. Returns -1 on failure.
        /// </summary>
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CreateFileW")]
        public static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32", SetLastError = true)]
        public static extern bool ReadFile(IntPtr hFile, byte* lpBuffer, int nNumberOfBytesToRead, int* lpNumberOfBytesRead, int lpOverlapped);

        [DllImport("kernel32", SetLastError = true)]
        public static extern bool WriteFile(IntPtr hFile, byte* lpBuffer, int nNumberOfBytesToWrite, int* lpNumberOfBytesWritten, int lpOverlapped);

        [DllImport("kernel32", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32", SetLastError = true)]
        public static extern bool SetFileTime(IntPtr hFile, ref long lpCreationTime, ref long lpLastAccessTime, ref long lpLastWriteTime);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CreateDirectoryW")]
        public static extern bool CreateDirectory(string lpPathName, IntPtr lpSecurityAttributes);

        [DllImport("kernel32", SetLastError = true)]
        public static extern bool SetFilePointerEx(IntPtr hFile, long liDistanceToMove, IntPtr lpNewFilePointer, uint dwMoveMethod);

        /// <summary>
        /// Moves the file pointer forward by the given number of bytes from where it is.
        /// </summary>
        public bool moveptr(IntPtr handle, ulong distance)
        {
            return SetFilePointerEx(handle, unchecked((long)distance), IntPtr.Zero, FILE_CURRENT);
        }

        /// <summary>
        /// Moves the file pointer to the given byte offset from the start.
        /// </summary>
        public bool moveptrfrombegin(IntPtr handle, ulong offset)
        {
            return SetFilePointerEx(handle, unchecked((long)offset), IntPtr.Zero, FILE_BEGIN);
        }

        /// <summary>
        /// Turns hex text such as "4142" into bytes; a trailing odd digit is ignored.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// Decodes the first byteCount bytes of a UTF-16LE name.
        /// </summary>
        public string unicode2ascii(byte[] wFilename, int byteCount)
        {
            return Encoding.Unicode.GetString(wFilename, 0, Math.Min(byteCount, wFilename.Length));
        }
    }
}
