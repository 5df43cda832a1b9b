namespace VallaZa.SQLStudio.Connection
{
    /// <summary>
    /// The user settings that plug-ins and commands read.
    /// </summary>
    public interface IApplicationSettings
    {
        int general_sessionbackup_mode { get; }
        bool mscrm_default_limit_enabled { get; }
        int mscrm_default_limit_value { get; }
        bool redshift_groupby_schema { get; }
    }
}
