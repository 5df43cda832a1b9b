// Code for Settings.settings, in the form the settings designer generates.
namespace VallaZa.SQLStudio.Properties
{
    using System.Configuration;

    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        [UserScopedSetting, DefaultSettingValue("yyyy-MM-dd HH:mm:ss")]
        public string general_format_date { get { return (string)this["general_format_date"]; } set { this["general_format_date"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int general_sessionbackup_mode { get { return (int)this["general_sessionbackup_mode"]; } set { this["general_sessionbackup_mode"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool mscrm_default_limit_enabled { get { return (bool)this["mscrm_default_limit_enabled"]; } set { this["mscrm_default_limit_enabled"] = value; } }

        [UserScopedSetting, DefaultSettingValue("5000")]
        public int mscrm_default_limit_value { get { return (int)this["mscrm_default_limit_value"]; } set { this["mscrm_default_limit_value"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool redshift_groupby_schema { get { return (bool)this["redshift_groupby_schema"]; } set { this["redshift_groupby_schema"] = value; } }
    }
}
