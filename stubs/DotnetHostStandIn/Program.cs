// Stand-in for the .NET host dotnet.exe (not the real host), so that the 005 launcher's runtime
// check runs under Mono. It only answers "--list-runtimes", in the form of "dotnet --list-runtimes",
// offering Microsoft.NETCore.App and Microsoft.WindowsDesktop.App of the major version set in the
// environment variable DOTNET_STUB_RUNTIME_MAJOR (10 when unset).
using System;
using System.IO;

namespace DotnetHostStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1 || args[0] != "--list-runtimes")
            {
                Console.Error.WriteLine("This stand-in only answers --list-runtimes.");
                return 1;
            }

            string major = Environment.GetEnvironmentVariable("DOTNET_STUB_RUNTIME_MAJOR");
            if (string.IsNullOrEmpty(major))
            {
                major = "10";
            }

            string shared = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shared");
            foreach (string name in new[] { "Microsoft.NETCore.App", "Microsoft.WindowsDesktop.App" })
            {
                Console.WriteLine(name + " " + major + ".0.0 [" + Path.Combine(shared, name) + "]");
            }
            return 0;
        }
    }
}
