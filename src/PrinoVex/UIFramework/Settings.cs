using System;
using System.Configuration;

namespace PrinoVex.UIFramework
{
    /// <summary>
    /// Reads the program's application settings.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// The appSettings value of the key, or "" when it is missing or unreadable. Never throws.
        /// </summary>
        public static string GetSettingValue(string key)
        {
            try
            {
                return ConfigurationManager.AppSettings[key] ?? "";
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
