using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PrinoVex.Recovery.NTFSPartition
{
    /// <summary>
    /// NTFS boot sector, the first 84 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BOOTSECTOR
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] by_JumpInstruction;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] by_OEMID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] wd_SectorSize;
        public byte by_ClusterSize;
        public ushort wd_ReservedSectors;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] by_Zero;
        public ushort wd_Unused1;
        public byte by_MediaDescriptor;
        public ushort wd_Unused2;
        public ushort wd_SectorsPerTrack;
        public ushort wd_NumberOfHeads;
        public uint dwd_HiddenSectors;
        public uint dwd_Unused3;
        public uint dwd_Unused4;
        public long lng_TotalSectors;
        /// <summary>
        /// First cluster of the MFT.
        /// </summary>
        public long lng_MFTOffset;
        public long lng_MFTMirrOffset;
        public byte by_ClustersPerMFTRecord;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] by_Unused5;
        public byte by_ClustersPerIndexBuffer;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] by_Unused6;
        public long lng_VolumeSerialNumber;
        public uint dwd_Checksum;
    }

    /// <summary>
    /// Header of an MFT FILE record (48 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NTFS_MFT_FILE
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] szSignature;
        public ushort wFixupOffset;
        public ushort wFixupSize;
        public ulong n64LogSeqNumber;
        public ushort wSequence;
        public ushort wHardLinks;
        public ushort wAttribOffset;
        /// <summary>
        /// Bit 0 set: record in use; bit 1 set: directory.
        /// </summary>
        public ushort wFlags;
        public uint dwRecLength;
        public uint dwAllLength;
        public ulong n64BaseMftRec;
        public ushort wNextAttrID;
        public ushort wFixupPattern;
        public uint dwMFTRecNumber;
    }

    /// <summary>
    /// Header of an MFT attribute; attr holds the resident or the non-resident part at 0x10.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NTFS_ATTRIBUTE
    {
        public uint dwType;
        public uint dwFullLength;
        public byte uchNonResFlag;
        public byte uchNameLength;
        public ushort wNameOffset;
        public ushort wFlags;
        public ushort wID;
        public ATTR_UNION attr;

        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public struct ATTR_UNION
        {
            [FieldOffset(0)]
            public RESIDENT resident;
            [FieldOffset(0)]
            public NON_RESIDENT non_resident;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct RESIDENT
        {
            public uint dwLength;
            public ushort wAttrOffset;
            public byte uchIndexedTag;
            public byte uchPadding;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct NON_RESIDENT
        {
            public ulong n64StartVCN;
            public ulong n64EndVCN;
            public ushort wDatarunOffset;
            public ushort wCompressionSize;
            public uint dwPadding;
            public ulong n64AllocSize;
            public ulong n64RealSize;
            public ulong n64StreamSize;
        }
    }

    /// <summary>
    /// Content of a $FILE_NAME attribute; the name holds up to 255 UTF-16 characters.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ATTR_FILENAME
    {
        /// <summary>
        /// Low 32 bits of the parent directory's record number.
        /// </summary>
        public uint dwMftParentDir;
        public ushort wMftParentDirHigh;
        public ushort wMftParentSeqNo;
        public long n64Create;
        public long n64Modify;
        public long n64MFTModify;
        public long n64Access;
        public ulong n64Allocated;
        public ulong n64RealSize;
        public uint dwFlags;
        public uint dwEAsReparsTag;
        public byte chFileNameLength;
        public byte chFileNameType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 510)]
        public byte[] wFilename;
    }

    /// <summary>
    /// Boot code at the start of the MBR (440 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MBR_STRUCTURE_EXE_CODE
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 440)]
        public byte[] by_ExeCode;
    }

    /// <summary>
    /// Disk signature at MBR offset 440.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MBR_STRUTURE_VOLUME_NO
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] dwd_VolumeNo;
    }

    /// <summary>
    /// The four partition entries at MBR (or EBR) offset 446.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MBR_STRUCTURE_PARTITION_TBL
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public PARTITIONENTRY[] partition;
    }

    /// <summary>
    /// One 16-byte partition table entry; offset and size are in sectors.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PARTITIONENTRY
    {
        public byte by_BootFlag;
        public byte by_StartHead;
        public byte by_StartSector;
        public byte by_StartCylinder;
        public byte by_PartitionType;
        public byte by_EndHead;
        public byte by_EndSector;
        public byte by_EndCylinder;
        public uint dwd_PartitionOffest;
        public uint dwd_PartitionSize;
    }

    /// <summary>
    /// FAT 8.3 directory entry (32 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FATShortEntry
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] FileName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] FileExtension;
        public byte FileAttributes;
        public byte Reserved;
        public byte CreateTimeTenth;
        public ushort CreateTime;
        public ushort CreateDate;
        public ushort LastAccessDate;
        /// <summary>
        /// High word of the first cluster.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] HighBit;
        public ushort ModifyTime;
        public ushort ModifyDate;
        /// <summary>
        /// Low word of the first cluster.
        /// </summary>
        public ushort Location;
        public uint SizeOfFile;
    }

    /// <summary>
    /// FAT long file name entry (32 bytes); the name parts are UTF-16.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FATLongEntry
    {
        public byte SequenceNo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] FileNameFirstPart;
        public byte Attributes;
        public byte EntryType;
        public byte Checksum;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] FileNameSecondPart;
        public ushort FirstCluster;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] FileNameThirdPart;
    }

    /// <summary>
    /// One run of a non-resident attribute, in absolute bytes on the device.
    /// </summary>
    public class DataRun
    {
        public ulong m_StartOffset;
        public ulong m_SizeinBytes;
    }

    /// <summary>
    /// A FAT directory waiting to be walked.
    /// </summary>
    public class DirectoryTable
    {
        public ulong m_SequenceNo;
        public TreeNode m_ParentNode;
        public ArrayList m_ClusterChain;
        public bool m_isDeleted;
        public uint m_StartCluster;
        public ulong m_RootDirectoryOffset;
    }

    /// <summary>
    /// Name, size, type and dates of one FAT file.
    /// </summary>
    public class FileMetaData
    {
        public string m_Name;
        public ulong m_Size;
        public string m_Type = "";
        public DateTime m_CreateDateTime;
        public DateTime m_LastModifiedDateTime;
        public bool m_Deleted;
    }

    /// <summary>
    /// What RecoverFileManager.readmft needs to extract or preview one NTFS file.
    /// </summary>
    public class ReadByteData
    {
        public string m_partName;
        /// <summary>
        /// Absolute byte offset of the file's MFT record on the device.
        /// </summary>
        public ulong m_offset;
        public PartitionData m_objpartData;
        public FrmSearch m_objSerach;
        /// <summary>
        /// True to extract into m_tempfilename, false to preview.
        /// </summary>
        public bool m_extract;
        public string m_tempfilename;
        /// <summary>
        /// Start of the partition in bytes; data runs are relative to it.
        /// </summary>
        public ulong m_partOffset;

        /// <summary>
        /// The owner is a PartitionData or a FrmSearch, told apart by its type name.
        /// </summary>
        public ReadByteData(string device, ulong mftRecordOffset, object owner, bool extract, string tempFileName, ulong partitionStart)
        {
            m_partName = device;
            m_offset = mftRecordOffset;
            if (owner != null && owner.GetType().ToString().Contains("PartitionData"))
            {
                m_objpartData = owner as PartitionData;
            }
            else
            {
                m_objSerach = owner as FrmSearch;
            }
            m_extract = extract;
            m_tempfilename = tempFileName;
            m_partOffset = partitionStart;
        }
    }
}
