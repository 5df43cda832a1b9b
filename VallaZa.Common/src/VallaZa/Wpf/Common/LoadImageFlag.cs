namespace VallaZa.Wpf.Common
{
    /// <summary>Win32 value used by IconConverter.</summary>
    enum LoadImageFlag
    {
        LR_SHARED = 0x8000
    }
}
