/*
 * Saves a scan result to disk and loads it back. A TreeNode hierarchy becomes nested "node" XML
 * elements in a .scan file under the executable's SaveFiles folder, and a DataTable goes beside it
 * in a matching DataTable.scan file. The constructor fixes the base file name that
 * CheckScanedFiles and both save methods use, while the load methods take their own names.
 * DeserializeTreeView rebuilds nodes under the view's first node and turns each stored tag back
 * into NodeData. DeSerailizeDataTable reads rows into a fixed column schema and passes the table
 * to createDataTable, which shows it in the partition's list panel.
 */
using System;
using System.Data;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using PrinoVex.Gadgets;
using System.Drawing;

namespace PrinoVex.Recovery.NTFSPartition
{
    internal class SerializeData
    {
        /// <summary>
        /// Full path of the tree file; the DataTable file name is built from it by swapping ".scan"
        /// for "DataTable.scan".
        /// </summary>
        public string fileName;
        /// <summary>
        /// Set by DeSerailizeDataTable before createDataTable reads its grid, context menu and list
        /// panel, so that order of calls is required.
        /// </summary>
        public PartitionData m_objPart;

        public SerializeData(string p_PartName)
        {
            // If building the path throws, for example on a null name, the exception is swallowed
            // and fileName stays empty.
            fileName = string.Empty;
            try
            {
                // Names longer than four characters lose their first four characters ("ABCDEFG"
                // gives "EFG.scan"); shorter names are kept whole.
                if (p_PartName.Length > 4)
                    fileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\SaveFiles\\" + p_PartName.Remove(0, 4) + ".scan";
                else
                    fileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\SaveFiles\\" + p_PartName + ".scan";
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Check had file scaned earlier
        /// </summary>
        /// <returns>bool : True / False</returns>
        internal bool CheckScanedFiles()
        {
            // Existence of the tree file alone decides the answer; the matching DataTable file is
            // not checked.
            FileInfo fileExist = new FileInfo(fileName);
            if (fileExist.Exists)
                return true;
            else
                return false;
        }

        /// <summary>
        /// serrilizing treeview
        /// </summary>
        /// <param name="p_DirStruct">selected TreeNode</param>
        internal void SerializeTreeView(TreeNode p_DirStruct)
        {
            TreeNode serializeNode = p_DirStruct;

            // Creates the file, or truncates an existing one, and closes it before the XML writer
            // opens the same path.
            FileStream fs = File.Open(fileName, FileMode.Create);
            fs.Close();

            XmlTextWriter textWriter = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);

            textWriter.WriteStartDocument();
            // Layout is a TreeView root holding one "node" for the given node, with each child
            // nested as a "node" inside its parent.
            textWriter.WriteStartElement("TreeView");
            textWriter.WriteStartElement("node");

            textWriter.WriteAttributeString("text", serializeNode.Text);
            textWriter.WriteAttributeString("imageindex", serializeNode.ImageIndex.ToString());
            textWriter.WriteAttributeString("imageselected", serializeNode.SelectedImageIndex.ToString());
            if (serializeNode.Tag != null)
            {
                NodeData node = (NodeData)serializeNode.Tag;
                // The tag is stored as "Tag;TableName;Type", for example "5;Files;True", and
                // SetAttributeValue splits it back apart on ';'.
                textWriter.WriteAttributeString("tag", node.Tag.ToString() + ";" + node.TableName + ";" + node.Type);
            }

            SaveNodes(p_DirStruct.Nodes, textWriter);

            textWriter.WriteEndElement();
            // Only the outer "node" is ended explicitly; Close writes the end tag of the
            // still-open TreeView element.
            textWriter.Close();
        }

        /// <summary>
        /// Save the Nodes
        /// </summary>
        /// <param name="nodesCollection">no of nodes</param>
        /// <param name="textWriter">selected node</param>
        private void SaveNodes(TreeNodeCollection nodesCollection, XmlTextWriter textWriter)
        {
            // Writes children depth first: each child's own children are written inside its
            // element before that element is closed.
            for (int nodeIndex = 0; nodeIndex < nodesCollection.Count; nodeIndex++)
            {
                TreeNode serializeNode = nodesCollection[nodeIndex];
                textWriter.WriteStartElement("node");

                textWriter.WriteAttributeString("text", serializeNode.Text);
                textWriter.WriteAttributeString("imageindex", serializeNode.ImageIndex.ToString());
                textWriter.WriteAttributeString("imageselected", serializeNode.SelectedImageIndex.ToString());
                if (serializeNode.Tag != null)
                {
                    NodeData node = (NodeData)serializeNode.Tag;
                    textWriter.WriteAttributeString("tag", node.Tag.ToString() + ";" + node.TableName + ";" + node.Type);
                }

                if (serializeNode.Nodes.Count > 0)
                {
                    SaveNodes(serializeNode.Nodes, textWriter);
                }

                textWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// serilizing DataTable
        /// </summary>
        /// <param name="p_dataTable">dataTable</param>
        internal void SerializeDataTable(DataTable p_dataTable)
        {
            // For a base path ending "EFG.scan" this writes "EFGDataTable.scan" next to the tree
            // file.
            FileStream fs = File.Open(fileName.Replace(".scan", "DataTable.scan"), FileMode.Create);
            p_dataTable.WriteXml(fs);
            fs.Close();
        }

        /// <summary>
        /// DeSerilizing DataTable
        /// </summary>
        /// <returns>DataTable</returns>
        internal DataTable DeSerailizeDataTable(string p_scanName, string p_fileName, PartitionData p_objPart)
        {
            try
            {
                // Trims the scan name the same way the constructor trims the partition name, and
                // the result becomes the table name.
                if (p_scanName.Length > 4)
                    p_scanName = p_scanName.Remove(0, 4);

                DataTable p_filets = new DataTable(p_scanName);
                this.m_objPart = p_objPart;
                // The columns are declared before ReadXml so that rows read from the file fill
                // these typed columns.
                p_filets.Columns.Add("Image", typeof(System.Drawing.Icon));
                p_filets.Columns.Add("File Name", typeof(string));
                p_filets.Columns.Add("File Size", typeof(UInt64));
                p_filets.Columns.Add("File Type", typeof(string));
                p_filets.Columns.Add("Creation Date", typeof(DateTime));
                p_filets.Columns.Add("FileSeq", typeof(string));
                p_filets.Columns.Add("Modification Date", typeof(DateTime));
                p_filets.Columns.Add("FileIndex", typeof(UInt64));
                p_filets.Columns.Add("FullPath", typeof(string));
                p_filets.Columns.Add("Deleted", typeof(bool));
                p_filets.Columns.Add("PartitionOffset", typeof(string));
                p_filets.Columns.Add("PartitionName", typeof(string));
                p_filets.Columns.Add("TypeofPartition", typeof(bool));

                // The path argument, not the instance fileName, picks the file here, with the same
                // DataTable.scan suffix used when saving.
                p_filets.ReadXml(p_fileName.Replace(".scan", "DataTable.scan"));
                this.createDataTable(p_filets);
                return p_filets;
            }
            catch (Exception) { }
            // Any failure while building, reading or displaying the table ends here, and callers
            // get null instead of an exception.
            return null;
        }

        /// <summary>
        /// Sets the values of treenode
        /// </summary>
        /// <param name="node">selected node</param>
        /// <param name="propertyName">property name</param>
        /// <param name="value">property value</param>
        private void SetAttributeValue(TreeNode node, string propertyName, string value)
        {
            // Attribute names other than these four are ignored; the two image values must parse
            // as integers or int.Parse throws.
            if(propertyName == "text")
                node.Text = value;
            else if(propertyName == "imageindex")
                node.ImageIndex = int.Parse(value);
            else if(propertyName == "imageselected")
                node.SelectedImageIndex = int.Parse(value);
            else if (propertyName == "tag")
            {
                string[] tagParts = value.Split(';');
                NodeData nodeData = new NodeData();
                // Needs at least three ';'-separated parts, the third being "True" or "False",
                // matching what the save methods write.
                nodeData.setNodeData(tagParts[0], tagParts[1], Convert.ToBoolean(tagParts[2]));
                node.Tag = nodeData;
            }
        }

        /// <summary>
        /// deserilizing treeview
        /// </summary>
        /// <param name="treeView">treeView</param>
        /// <param name="fileName">filename to deserlize</param>
        internal void DeserializeTreeView(TreeView treeView, string fileName)
        {
            XmlTextReader textReader = null;
            try
            {
                treeView.BeginUpdate();

                // Load the XmlTextReader from the XML file
                textReader = new XmlTextReader(fileName);


                if (textReader == null)
                {
                    return;
                }

                textReader.XmlResolver = null;

                // This node is used only when the view is empty; otherwise loaded nodes are added
                // under the existing first node.
                TreeNode parentNode = new TreeNode(System.Environment.MachineName);
                // Parse the XML and display nodes

                if (treeView.Nodes.Count == 0)
                {
                    treeView.Nodes.Add(parentNode);
                }
                else
                {
                    parentNode = treeView.Nodes[0];
                }

                // parentNode tracks the current depth: a non-empty "node" start moves down into
                // the new node, and its end element moves back up.
                while (textReader.Read())
                {
                    if (textReader.NodeType == XmlNodeType.Element)
                    {
                        if (textReader.Name == "node")
                        {
                            TreeNode tmpNode = new TreeNode();
                            // Read before moving to the attributes, because once the reader is on
                            // an attribute it no longer reports the element as empty.
                            bool isEmptyElement = textReader.IsEmptyElement;

                            int attributesInNode = textReader.AttributeCount;

                            if (attributesInNode > 0)
                            {
                                for (int i = 0; i < attributesInNode; i++)
                                {
                                    textReader.MoveToAttribute(i);
                                    SetAttributeValue(tmpNode, textReader.Name, textReader.Value);
                                }
                            }

                            if (parentNode != null)
                            {
                                parentNode.Nodes.Add(tmpNode);
                            }
                            else
                            {
                                treeView.Nodes.Add(tmpNode);
                            }

                            // A self-closing element produces no EndElement, so it must not become
                            // the parent or the next step up would go wrong.
                            if (!isEmptyElement)
                            {
                                parentNode = tmpNode;
                       }
                        }
                    }
                    else if (textReader.NodeType == XmlNodeType.EndElement)
                    {
                        if (textReader.Name == "node")
                        {
                            parentNode = parentNode.Parent;
                        }
                    }
                    else if (textReader.NodeType == XmlNodeType.XmlDeclaration)
                    {
                    }
                    else if (textReader.NodeType == XmlNodeType.None)
                    {
                        return;
                    }
                    else if (textReader.NodeType == XmlNodeType.Text)
                    {
                        // Text content is added as a plain child node under the current parent.
                        parentNode.Nodes.Add(textReader.Value);
                    }
                }
            }
            finally
            {
                treeView.EndUpdate();
                textReader.Close();
            }
        }

        /// <summary>
        /// Create a Data Table
        /// </summary>
        /// <param name="p_file">DataTable</param>
        private void createDataTable(DataTable p_file)
        {
            // Each load builds a new grid from the table with the value 100 and replaces the one
            // the partition held before.
            this.m_objPart.m_filelistGrid = new PagingControl(p_file, 100);
            this.m_objPart.m_filelistGrid.Dock = DockStyle.Fill;
            this.m_objPart.m_filelistGrid.DataGrid.ContextMenuStrip = this.m_objPart.RecoverContextStrip;

            // Clears the panel first so the new grid is the only control in it.
            this.m_objPart.ListPanel.Controls.Clear();
            try
            {
                m_objPart.ListPanel.Controls.Add(this.m_objPart.m_filelistGrid);

            }
            catch (Exception ex)
            {
                // The message begins with the PartitionData DirStruct_AfterSelect prefix, not this
                // method's name.
                PartitionData.m_objLogFile.Error("PartitionData -> DirStruct_AfterSelect() -> " + ex.Message);
            }
        }
    }
}
