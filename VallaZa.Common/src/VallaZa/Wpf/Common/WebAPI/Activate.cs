/*
 * Carries the fields of an activation request: the user's email and key, the product with its
 * version split into major, minor and build parts, the machine and user names, and a Fresh flag.
 */
using System;

namespace VallaZa.Wpf.Common.WebAPI
{
    /// <summary>
    /// Body of the activate request.
    /// </summary>
    public class Activate
    {
        public string Email { get; set; }
        public Guid Key { get; set; }
        public string ProductName { get; set; }
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public int BuildVersion { get; set; }
        public string MachineName { get; set; }
        public string Username { get; set; }
        public bool Fresh { get; set; }
    }
}
