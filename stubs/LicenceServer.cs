// Stand-in for the maker's licence server: it refuses every key and reports no copy as registered.
namespace PrinoVex.Gadgets
{
    /// <summary>
    /// Stands in for the maker's licence server, which always refuses here: no copy is
    /// registered and no key is accepted, so the program always runs as the demo version.
    /// </summary>
    internal static class LicenceServer
    {
        /// <summary>
        /// Whether this copy is registered. Always false.
        /// </summary>
        internal static bool IsRegistered()
        {
            return false;
        }

        /// <summary>
        /// Sends an activation key. Every key is refused.
        /// </summary>
        /// <param name="key">The key the user typed</param>
        /// <returns>Always false</returns>
        internal static bool Activate(string key)
        {
            return false;
        }
    }
}
