/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
using System.Windows.Forms;

namespace PrinoVex.Recovery.NTFSPartition
{
    class Constant
    {
        public Constant()
        {
        }
    }
}
