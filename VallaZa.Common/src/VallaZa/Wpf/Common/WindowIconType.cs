namespace VallaZa.Wpf.Common
{
    /// <summary>Win32 value used by IconConverter.</summary>
    enum WindowIconType
    {
        ICON_SMALL2 = 2
    }
}
