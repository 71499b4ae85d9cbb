namespace PrinoVex.Gadgets
{
    /// <summary>
    /// What Util.CheckPrerequisite is asked to check.
    /// </summary>
    public class Requisite
    {
        /// <summary>
        /// Check that the program can create and delete a file in its own folder.
        /// </summary>
        public bool AccessToFileSystem { get; set; }
    }
}
