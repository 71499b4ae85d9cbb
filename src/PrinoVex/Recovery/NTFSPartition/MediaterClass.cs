/*
 * Holds the UI state shared by the partition tree view, the grid and the search form while
 * browsing an NTFS partition, all as public fields that callers read and overwrite. SetNodeData
 * builds a detached TreeNode for the current item and tags it with NodeData. It refuses an item
 * that matches the partition tree's first top-level node, picks icons and colour from the check
 * and deleted flags, and then locates the parent root node in PartitionData.DirStruct. SetTreeView
 * and setFileName bypass that logic and assign the state directly.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace PrinoVex.Recovery.NTFSPartition
{
    public class MediaterClass
    {
        /* Flags to decide where the event has occured. i.e in treeView or in grid View */
        //ReSharper disable once InconsistentNaming
        public bool fileorfld;
        public bool threadFlag;
        //True,For Tree events.
        public bool eventFlag;
        public bool checkFat;
        public bool deletedchk;
        public ulong filecounter;
        public ulong fldcounter;
        public ulong pgcount;
        public string tempfilename;

        public string FullPath;
        public string m_rootNodeText=String.Empty;
        public string m_rootNodeTag=String.Empty;

        public string filefldname;


        /* Counter to count the files & folders found under the search option & display it on the Status Bar. */
        public Progress pgCtr;
        public TreeNode currentNode;
        /// <summary>
        /// Cached between SetNodeData calls; it is reused as long as both its text and its NodeData
        /// tag match the requested root.
        /// </summary>
        public TreeNode rootNode;
        public DataTable tempTbl;
        public FrmSearch objSearch;
        public PartitionData objcurrPData;
        public NTFSFileManager objNTFSFileManager;

        #region <<Mediater Functions>>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetNodeData(PartitionData p_objParm, string cur, string curTag, string  p_rootNode,string p_rootTag, bool p_check, 
            bool deleted, string p_FullPath, string p_tableName)
        {
            // These assignments and the root text and tag at the next step run before the early
            // return, so they change even when the call returns false; FullPath, checkFat and
            // deletedchk do not.
            objcurrPData = p_objParm;

            currentNode = new TreeNode(cur);
            var objNodeData = new NodeData();
            objNodeData.setNodeData(curTag, p_tableName, false);
            currentNode.Tag = objNodeData;
            
            
            m_rootNodeText = p_rootNode;
            m_rootNodeTag = p_rootTag;
            // Only the first top-level node is compared: an item with the same text and tag as
            // that node, whose Type is false, is rejected with false.
            if (objcurrPData.DirStruct.Nodes.Count > 0)
            {
                var objTempNodeData = (NodeData)objcurrPData.DirStruct.Nodes[0].Tag;
                if (objcurrPData.DirStruct.Nodes[0].Text.Equals(currentNode.Text) && 
                    objTempNodeData.Tag.Equals(curTag) && 
                    objTempNodeData.Type == false)
                    return false;
            }
            // p_check wins over deleted: checked items get image 1, live items get 2 (3 when
            // selected), and deleted items turn red with image 7.
            if (p_check)
            {
                currentNode.ImageIndex=1;
                currentNode.SelectedImageIndex=1;
            }
            else if (deleted == false)
            {
                currentNode.ImageIndex=2;
                currentNode.SelectedImageIndex=3;
            }
            else
            {
                currentNode.ForeColor = System.Drawing.Color.Red;
                currentNode.ImageIndex = 7;
                currentNode.SelectedImageIndex = 7;
            }
            // The probe node is never inserted anywhere; searchRootNode uses only its text and
            // NodeData tag as the search key.
            var objrootNodeTemp = new TreeNode(p_rootNode);

             objNodeData = new NodeData();
            objNodeData.setNodeData(p_rootTag, p_tableName, false);
            objrootNodeTemp.Tag = objNodeData;
            if (rootNode != null)
            {
                
                // The tree is searched again when the text or the tag differs from the cached root;
                // only a match on both keeps the cached node.
                if (rootNode.Text.Equals(objrootNodeTemp.Text) == false || ((NodeData)rootNode.Tag).Tag.Equals(p_rootTag) == false)
                {
                    rootNode = searchRootNode(objcurrPData.DirStruct.Nodes, objrootNodeTemp);
                }
            }
            else
            {
                rootNode = searchRootNode(objcurrPData.DirStruct.Nodes, objrootNodeTemp);
            }
            // A red root marks its child as deleted, overriding whatever icon the flags chose
            // above, e.g. a live item under a red folder still shows red with image 7.
            if (rootNode != null && rootNode.ForeColor == System.Drawing.Color.Red)
            {               
                currentNode.ForeColor = System.Drawing.Color.Red;
                currentNode.ImageIndex = 7;
                currentNode.SelectedImageIndex = 7;
            }
            // These three fields are set only on the success path that returns true.
            FullPath = p_FullPath;
            checkFat = p_check;
            deletedchk = deleted;

            return true;

        }

        /// <summary>
        /// Depth-first pre-order search that returns the first node whose Text and NodeData.Tag
        /// both equal the probe's, or null when none matches. Every node's Tag must be a NodeData,
        /// or the cast throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private TreeNode searchRootNode(TreeNodeCollection NodeCollection, TreeNode rootNode)
        {
            TreeNode retnode = null;
            TreeNode childnode;

            for (int nodeIndex = 0; nodeIndex < NodeCollection.Count; nodeIndex++)
            {
                childnode = NodeCollection[nodeIndex];
                NodeData objNodeDataTemp = (NodeData)rootNode.Tag;
                var curTagPath = objNodeDataTemp.Tag;
                
                objNodeDataTemp = (NodeData)childnode.Tag;
                var tempTagPath = objNodeDataTemp.Tag;
                if (childnode.Text.Equals(rootNode.Text) && tempTagPath.Equals(curTagPath))
                {
                    retnode = childnode;
                    return retnode;
                }
                else
                {
                    if (childnode.Nodes.Count > 0)
                    {
                        // A non-null result from the recursion is compared again against the probe
                        // before it is returned.
                        childnode = searchRootNode(childnode.Nodes, rootNode);
                        if (childnode != null)
                        {
                            objNodeDataTemp = (NodeData)rootNode.Tag;
                            curTagPath = objNodeDataTemp.Tag;
                            objNodeDataTemp = (NodeData)childnode.Tag;
                            tempTagPath = objNodeDataTemp.Tag;
                            if (childnode.Text.Equals(rootNode.Text) && tempTagPath.Equals(curTagPath))
                            {
                                retnode = childnode;
                                return retnode;
                            }
                        }
                        // Pumps pending window messages after each child subtree that yields no
                        // match, so other UI events can run in the middle of a long search.
                        Application.DoEvents();
                    }
                }
            }
            return retnode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetDataTbl(DataTable p_temp)
        {
            tempTbl = p_temp;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetTreeView(TreeNode p_currentNode, TreeNode p_rootNode, PartitionData p_PartData)
        {
            currentNode = p_currentNode;
            rootNode = p_rootNode;
            objcurrPData = p_PartData;
        }

        /* Function to grab the Current file/Folder Selected by the user. */
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void setFileName(string p_tempName, object p_obj)
        {
            // The object is classified by whether its runtime type name contains "PartitionData".
            // Any other object is cast to FrmSearch, which throws InvalidCastException, and a null
            // p_obj throws before any field changes.
            if (p_obj.GetType().ToString().Contains("PartitionData"))
            {
                objcurrPData = (PartitionData)p_obj;
            }
            else
            {
                objSearch = (FrmSearch)p_obj;
            }
            tempfilename = p_tempName;
        }
        #endregion
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MediaterClass()
        {
            // Starts in tree-event mode; every other flag and counter keeps its default false or
            // zero.
            eventFlag = true;
        }


    }
}
