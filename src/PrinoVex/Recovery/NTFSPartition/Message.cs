/*
 * Holds shared text values for the partition recovery code, most read from application settings by
 * key when the class is first used, plus a few fixed tokens.
 */
using System;

namespace PrinoVex.Recovery.NTFSPartition
{
    class Message
    {
        internal static string PRODUCTNAME   = PrinoVex.UIFramework.Settings.GetSettingValue("AppName");
        internal static string HELP_EXT      = PrinoVex.UIFramework.Settings.GetSettingValue("HelpExt");
        internal static string VERSIONNUMBER = PrinoVex.UIFramework.Settings.GetSettingValue("Version");
        internal static string VERSIONTYPE   = "";
        internal static string HELPFILENAME  = PrinoVex.UIFramework.Settings.GetSettingValue("HelpFileName");
        internal static string WEBSITE       = PrinoVex.UIFramework.Settings.GetSettingValue("Site");
        internal static string SUPPORT       = PrinoVex.UIFramework.Settings.GetSettingValue("OnlineSupport");
        /// <summary>
        /// Static initializers run in the order written, so PRODUCTNAME and VERSIONNUMBER are
        /// already loaded here; TITLE and CAPTION both come out as the name, a space and the
        /// version.
        /// </summary>
        internal static string TITLE         = PRODUCTNAME + " " + VERSIONNUMBER;
        internal static string CAPTION       = PRODUCTNAME + " " + VERSIONNUMBER;
        internal static string ONLINEBUYSITE = PrinoVex.UIFramework.Settings.GetSettingValue("BuyOnline");
        internal static string WITHOUTDEL    = "WITHOUTDEL";
        internal static string WITHDEL       = "WITHDEL";
        internal static string FORMAT        = "FORMAT";
        internal static string COMPANYNAME   = "PrinoVex";
    }
}
