namespace VallaZa.Wpf.Common
{
    /// <summary>Win32 value used by IconConverter.</summary>
    static class WindowMessage
    {
        public const int WM_GETICON = 0x7F;
    }
}
