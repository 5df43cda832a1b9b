namespace VallaZa.SQLStudio
{
    using System;

    /// <summary>
    /// The query files opened or saved last.
    /// </summary>
    public class RecentFiles : RecentList<string>
    {
        public RecentFiles() : base("RecentFiles.xml")
        {
        }

        public void Opened(string path)
        {
            Add(path, p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
        }
    }
}
