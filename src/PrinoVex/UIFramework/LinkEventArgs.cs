using System;

namespace PrinoVex.UIFramework
{
    /// <summary>
    /// Carries the text of the link that was clicked.
    /// </summary>
    public class LinkEventArgs : EventArgs
    {
        public LinkEventArgs(string link)
        {
            Link = link;
        }

        /// <summary>
        /// Text of the clicked link.
        /// </summary>
        public string Link { get; private set; }
    }
}
