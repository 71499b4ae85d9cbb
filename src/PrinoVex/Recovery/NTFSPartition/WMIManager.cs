/*
 * Wraps a caller's partition table so that WMIRead fills it through
 * NTFSPartitionManager.PopulatePartitions and returns it.
 */
using System.Data;
using System.Management;
using System.Windows.Forms;
using log4net.Layout;
using log4net.Appender;
using log4net.Core;
using log4net.Config;
using log4net;

namespace PrinoVex.Recovery.NTFSPartition
{
    class WMIManager
    {
        public bool useWMI;
        public DataTable partitionTable;
        public DataTable DriveInfo = new DataTable();
        public string[] HDDModel = new string[50];

        public WMIManager(DataTable p_partitionTable)
        {
            partitionTable = p_partitionTable;
        }

        public DataTable WMIRead()
        {
            NTFSPartitionManager pm = new NTFSPartitionManager();
            DataTable data = pm.PopulatePartitions(this.partitionTable);
            // This is cleared after every read, whatever rows were added.
            this.useWMI = false;
            return data;
        }

    }
}
