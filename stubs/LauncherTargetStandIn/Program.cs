// Stand-in for the program the 005 launcher starts (X.App.exe, or the file a .target sidecar
// names), so the launcher's start path runs under Mono. It writes the arguments it received, one
// a line, to "<its own file name>.args" beside itself, and does nothing else.
using System;
using System.IO;
using System.Reflection;

namespace LauncherTargetStandIn
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            File.WriteAllLines(Assembly.GetEntryAssembly().Location + ".args", args);
        }
    }
}
