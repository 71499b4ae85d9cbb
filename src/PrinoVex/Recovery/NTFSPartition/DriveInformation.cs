using System;
using System.Management;
using System.Windows.Forms;


namespace PrinoVex.Recovery.NTFSPartition
{
    /// <summary>
    /// Holds the New Drive Information
    /// </summary>
    public class DriveInformation
    {
        /// <summary>
        /// private members for properties
        /// </summary>
        private string modelname;
        /// <summary>
        /// Every value is held as a string with no parsing or validation. Callers format sizes and
        /// numbers before setting them.
        /// </summary>
        private string diskNo;
        private string partitionLetter;
        internal string partitionType;
        private string partitionSizeinGB;
        internal string partitionOffset;
        internal string partitionSizeinBytes;
        private string freeSize;

        /// <summary>
        /// property for model name
        /// </summary>
        public string Model
        {
            get { return this.modelname; }
            set { this.modelname = value; }
        }

        /// <summary>
        /// property for disk number
        /// </summary>
        public string DiskNumber
        {
            get { return diskNo; }
            set { diskNo = value; }
        }

        /// <summary>
        /// property for partition name
        /// </summary>
        public string Name
        {
            // Name reads and writes the partitionLetter field.
            get { return this.partitionLetter; }
            set { this.partitionLetter = value; }
        }

        /// <summary>
        /// property for partition type
        /// </summary>
        public string Type
        {
            get { return partitionType; }
            set { partitionType = value; }
        }

        /// <summary>
        /// property for total size
        /// </summary>
        public string TotalSize
        {
            // TotalSize stores exactly what is set. No conversion to gigabytes happens here,
            // despite the field name.
            get { return partitionSizeinGB; }
            set { partitionSizeinGB = value; }
        }

        /// <summary>
        /// property for free partition size
        /// </summary>
        public string FreeSize
        {
            // FreeSize is likewise stored as given, with no unit conversion.
            get { return freeSize; }
            set { freeSize = value; }
        }
    }
}
