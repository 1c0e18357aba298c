using System.Configuration;

namespace CreateDesignFiles.Properties
{
    /// <summary>
    /// The user's settings of the add-in, kept between sessions once saved.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>Open the last created file when a run ends (Settings menu).</summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool boolOpenLastFile
        {
            get { return (bool)this["boolOpenLastFile"]; }
            set { this["boolOpenLastFile"] = value; }
        }
    }
}
