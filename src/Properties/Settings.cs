/*
 * Keeps two boolean export options as user-scoped settings behind one shared Default instance, and
 * each one reads its DefaultSettingValue until a stored value replaces it.
 */
using System.Configuration;

namespace KeyShotExporter.Properties
{
    /// <summary>
    /// The export options, kept as user settings between runs.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool RPC_Placeholders
        {
            // The key string must equal the property name, because ApplicationSettingsBase looks
            // the setting up by that name and throws on a mismatch.
            get { return (bool)this["RPC_Placeholders"]; }
            set { this["RPC_Placeholders"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Compass_transform
        {
            get { return (bool)this["Compass_transform"]; }
            set { this["Compass_transform"] = value; }
        }
    }
}
