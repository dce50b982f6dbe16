/*
 * Opens a URL or file with the operating system's default handler, choosing the launch method by
 * platform. Any failure to start the process is swallowed.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace MonitorServer
{
    public static class DocumentDisplayTools
    {
        public static void ShowDocument(string url)
        {
            try
            {
                
                // On Windows the shell must open the URL, so UseShellExecute is set explicitly
                // rather than left to the default.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // https://github.com/dotnet/corefx/issues/10361
                    Process.Start(new ProcessStartInfo(url){UseShellExecute = true});
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    Process.Start("xdg-open", url);
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    // On any platform other than Windows, Linux or OSX, nothing is launched.
                    Process.Start("open", url);
                }
                
#pragma warning disable CS0618 // 类型或成员已过时
            }
            catch 
            {
                //ignored
            }
#pragma warning restore CS0618 // 类型或成员已过时
        }
    }
}
