namespace VallaZa.SQLStudio.Properties
{
    using VallaZa.SQLStudio.Connection;

    /// <summary>
    /// The user settings are what the plug-ins read as ApplicationData.Instance.Settings.
    /// </summary>
    internal sealed partial class Settings : IApplicationSettings
    {
    }
}
