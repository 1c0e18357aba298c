/*
 * Keeps two per-user string lists in the application settings, the last folder and the last file
 * chosen for each datasource, and gives one shared instance through Default. Both lists start
 * empty, callers change the live collection the getter returns, and nothing is persisted until
 * Save is called on the settings.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace QuanoDex.Properties
{
    /// <summary>
    /// User settings. Each entry is "datasource|folderID" (folders) or "datasource|folderID|fileID"
    /// (files), one per datasource.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from several threads go through
        /// one lock.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        /// <summary>
        /// This is the serialized form of an empty string array, so a new user's list deserializes
        /// to an empty collection.
        /// </summary>
        private const string EmptyList = "<?xml version=\"1.0\" encoding=\"utf-16\"?><ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />";

        [UserScopedSetting]
        [DefaultSettingValue(EmptyList)]
        public StringCollection LastSelectedFileIDs
        {
            get { return (StringCollection)this["LastSelectedFileIDs"]; }
            set { this["LastSelectedFileIDs"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue(EmptyList)]
        public StringCollection LastSelectedFolderIDs
        {
            get { return (StringCollection)this["LastSelectedFolderIDs"]; }
            set { this["LastSelectedFolderIDs"] = value; }
        }
    }
}
