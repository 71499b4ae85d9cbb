/*
 * Plain data holders for a partition recovery view: one file listing row, a tree node paired with
 * its parent key, tag data for a node, the settings handed to a scan thread, and the shell
 * file-info structure used to fetch icons.
 */
using System;

namespace PrinoVex.Recovery.NTFSPartition
{
    //Class to set table's row
    public class RowObject
    {
        public System.Drawing.Icon icon;
        public string file;
        public string type;
        public string Parentseqno;
        public string offset;
        public ulong size;
        public ulong fileindex;
        public bool deleted;
        public bool ntfsfat;
        public DateTime cdate;
        public DateTime mdate;
        public string seq;
        public string drive1;

        /// <summary>
        /// The parameter order differs from the field order, so positional callers must pass size
        /// third and type fourth; p_seqno goes to Parentseqno, p_seq to seq, and ntfsorfat to
        /// ntfsfat.
        /// </summary>
        public RowObject(System.Drawing.Icon p_icon, string p_file, ulong p_size, string p_type, DateTime p_CreateTime, string p_seqno, DateTime p_ModifyTime, ulong p_filefldidx, string p_seq, bool p_Deleted, string p_offest, String p_drive1, bool ntfsorfat)
        {
            icon = p_icon;
            file = p_file;
            type = p_type;
            Parentseqno = p_seqno;
            offset = p_offest;
            drive1 = p_drive1;
            size = p_size;
            fileindex = p_filefldidx;
            deleted = p_Deleted;
            ntfsfat = ntfsorfat;
            cdate = p_CreateTime;
            mdate = p_ModifyTime;
            seq = p_seq;
        }
    }



    //Class to set Paretnt for treenode
    public class TreeObject
    {
        /// <summary>
        /// Key of the parent node, stored as a string next to the node so the parent can be looked
        /// up later.
        /// </summary>
        public string parent;
        public System.Windows.Forms.TreeNode objTree;

        public TreeObject(string p_parent, System.Windows.Forms.TreeNode p_obj)
        {
            parent = p_parent;
            objTree = p_obj;
        }

    }


    //class to set Node Data
    public class NodeData
    {
        public string Tag;
        public string TableName;
        public bool Type;

        /// <summary>
        /// NodeData has no constructor, so its fields stay null or false until this sets all three.
        /// </summary>
        public void setNodeData(string p_Tag, string p_TableName, Boolean p_Type)
        {
            Tag = p_Tag;
            TableName = p_TableName;
            Type = p_Type;
        }
    }


    //class to set thread Data
    public class ThreadData
    {
        public string partitionName;
        public string drive1;
        public UInt64 offset1;
        public System.Windows.Forms.TreeNode rootNode;
        public System.Windows.Forms.DataGridView dg;
        public System.Data.DataTable datab;
        public bool useWMI;
        /// <summary>
        /// Holds the PartitionData passed in as p_f_objThreadData1.
        /// </summary>
        public PartitionData objPdata;
        public bool ShowDeletedItems;

        /// <summary>
        /// Kept apart from offset1; the constructor stores both as given and never converts one
        /// into the other.
        /// </summary>
        public string ofset;
        public System.UInt64 sizeofPartition;

        public ThreadData(string p_partitionName, string p_drive, System.UInt64 p_offset, System.Windows.Forms.TreeNode p_rootNode, System.Windows.Forms.DataGridView p_dg1, System.Data.DataTable p_FileListTable, bool p_useWMI, PartitionData p_f_objThreadData1, bool p_isDeletedItems, string p_ofset, System.UInt64 p_size)
        {
            partitionName = p_partitionName;
            useWMI = p_useWMI;
            drive1 = p_drive;
            offset1 = p_offset;
            rootNode = p_rootNode;
            dg = p_dg1;
            datab = p_FileListTable;
            objPdata = p_f_objThreadData1;
            ShowDeletedItems = p_isDeletedItems;
            ofset = p_ofset;
            sizeofPartition = p_size;
        }
    }

    //Structure to read file icon info
    public struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        /// <summary>
        /// Marshalled as a fixed inline buffer of 260 characters, so the struct matches the native
        /// layout rather than holding a string pointer.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;

        /// <summary>
        /// The bool argument is ignored; a struct constructor must assign every field, so this one
        /// sets each to zero or empty.
        /// </summary>
        public SHFILEINFO(bool b)
        {
            hIcon = System.IntPtr.Zero;
            iIcon = 0;
            dwAttributes = 0;
            szDisplayName = "";
            szTypeName = "";
        }
    }
}
