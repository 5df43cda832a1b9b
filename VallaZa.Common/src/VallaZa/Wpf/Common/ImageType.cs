namespace VallaZa.Wpf.Common
{
    /// <summary>Win32 value used by IconConverter.</summary>
    enum ImageType
    {
        IMAGE_ICON = 1
    }
}
