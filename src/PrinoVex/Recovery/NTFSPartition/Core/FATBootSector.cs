/*
 * Mirrors the first 90 bytes of a FAT32 boot sector, field by field, so that a raw sector buffer
 * can be marshalled into it. Sequential layout with Pack = 1 leaves no padding, and the fixed
 * array sizes make the fields add up to exactly 90 bytes.
 */
using System.Runtime.InteropServices;

namespace PrinoVex.Recovery.NTFSPartition.Core
{
    /// <summary>
    /// FAT32 boot sector, the first 90 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FATBootSector
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] JumpInstruction;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] OEMName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] BytePerSector;
        public byte SectorPerCluster;
        public ushort ReservedSectorCount;
        public byte NumberOfFATS;
        public ushort RootEntryCount;
        public ushort TotalSectors16;
        public byte MediaType;
        public ushort SectorPerFAT16;
        public ushort SectorsPerTrack;
        public ushort NumberOfHeads;
        public uint HiddenSectors;
        /// <summary>
        /// On FAT32 the 16-bit count above is zero, and this 32-bit field holds the volume's sector
        /// total.
        /// </summary>
        public uint TotalSectors;
        public uint SectorPerFAT;
        public ushort ExtFlags;
        public ushort FSVersion;
        public uint RootCluster;
        public ushort FSInfo;
        public ushort BackupBootSector;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] Reserved;
        public byte DriveNumber;
        public byte Reserved1;
        public byte BootSignature;
        public uint VolumeID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
        public byte[] VolumeLabel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] FileSystemType;
    }
}
