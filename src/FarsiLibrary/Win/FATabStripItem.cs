namespace FarsiLibrary.Win
{
    /// <summary>
    /// A tab strip item, as the tab strip event arguments carry it.
    /// </summary>
    public class FATabStripItem
    {
    }

    /// <summary>
    /// What happened to a tab strip item.
    /// </summary>
    public enum FATabStripItemChangeTypes
    {
        Added,
        Removed,
        Changed,
        SelectionChanged
    }
}
