using System;

namespace PrinoVex.UIFramework
{
    /// <summary>
    /// Event data of a home page link; the handlers need nothing beyond which event it is.
    /// </summary>
    public class LinkEventArgs : EventArgs
    {
    }
}
