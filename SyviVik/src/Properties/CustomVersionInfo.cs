using System.Reflection;

namespace TCPChannel.Properties
{
    /// <summary>
    /// The program's version; Rev is the revision of its assembly version.
    /// </summary>
    public class CustomVersionInfo
    {
        public static CustomVersionInfo Current { get; } = new CustomVersionInfo();

        public VersionNumber Version { get; } = new VersionNumber { Rev = typeof(CustomVersionInfo).Assembly.GetName().Version.Revision };

        public class VersionNumber
        {
            public int Rev { get; set; }
        }
    }
}
