namespace VallaZa.Wpf.Common
{
    /// <summary>Win32 value used by IconConverter.</summary>
    static class ClassLongIndex
    {
        public const int GCL_HICONSM = -34;
    }
}
