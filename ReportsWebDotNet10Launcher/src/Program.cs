/*
 * Checks for the x64 .NET 10 Windows Desktop Runtime and, when it is present, starts the real
 * Reports Web executable from the launcher's own folder, passing the command-line arguments on to
 * it. Main calls HasDesktopRuntime first, and only calls ReadTargetExecutable and ForwardArguments
 * once the runtime is found. Exit code 0 means success or a passed check, 10 means the runtime is
 * missing, and 11 means the target executable was not found.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Versioning;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

[assembly: AssemblyTitle("Reports Web")]
[assembly: AssemblyDescription(".NET 10 Desktop Runtime launcher for Reports Web")]
[assembly: AssemblyProduct("Reports Web")]
[assembly: AssemblyVersion("1.3.0.0")]
[assembly: AssemblyFileVersion("1.3.0.0")]
namespace ReportsWebDotNet10Launcher
{
    internal static class Program
    {
        /// <summary>
        /// Runtime name as printed at the start of each line of `dotnet --list-runtimes`.
        /// </summary>
        private const string RuntimeName = "Microsoft.WindowsDesktop.App";
        /// <summary>
        /// Also used as Main's exit code when the runtime is missing.
        /// </summary>
        private const int RequiredMajorVersion = 10;
        private const string DownloadUrl = "https://dotnet.microsoft.com/ja-jp/download/dotnet/10.0";

        [STAThread]
        private static int Main(string[] args)
        {
            bool checkOnly = HasArgument(args, "--check-only");
            // Either the switch or the environment variable set to exactly "1" stops the download
            // page from opening in the browser, although the dialog is still shown.
            bool noBrowser = HasArgument(args, "--no-browser") || string.Equals(Environment.GetEnvironmentVariable("REPORTS_WEB_NO_BROWSER"), "1", StringComparison.Ordinal);

            if (!HasDesktopRuntime())
            {
                if (checkOnly)
                {
                    Console.Error.WriteLine(".NET 10 Desktop Runtime (x64) was not found.");
                    // With --check-only, the result is reported on stderr and by the exit code
                    // only, with no dialog.
                    return RequiredMajorVersion;
                }

                DialogResult result = MessageBox.Show(
                    "Reports Webの起動には、Microsoft .NET 10 Desktop Runtime（x64）が必要です。\r\n\r\nMicrosoft公式の日本語ダウンロードページを開きますか？\r\nインストール後、もう一度このアプリを起動してください。",
                    "Reports Web — 必要なランタイム",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Information,
                    MessageBoxDefaultButton.Button1);

                if (result == DialogResult.Yes && !noBrowser)
                {
                    Process.Start(new ProcessStartInfo(DownloadUrl) { UseShellExecute = true });
                }

                return RequiredMajorVersion;
            }

            if (checkOnly)
            {
                return 0;
            }

            string target = ReadTargetExecutable();
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            string targetPath = Path.GetFullPath(Path.Combine(directory, target));
            string basePath = Path.GetFullPath(directory);
            // The resolved path must lie under the launcher's folder and the file must exist.
            // Otherwise an error dialog is shown and the exit code is 11.
            if (!targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) || !File.Exists(targetPath))
            {
                MessageBox.Show("起動するReports Webアプリが見つかりません。\r\n" + targetPath, "Reports Web — 起動エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 11;
            }

            Process.Start(new ProcessStartInfo(targetPath)
            {
                UseShellExecute = true,
                WorkingDirectory = Path.GetDirectoryName(targetPath),
                Arguments = ForwardArguments(args)
            });
            return 0;
        }

        /// <summary>
        /// Builds one command-line string using the Windows argument-quoting rules. Every argument
        /// is wrapped in quotes, and --no-browser is dropped. For example, C:\dir\ becomes
        /// "C:\dir\\", and a\"b becomes "a\\\"b". An empty argument becomes "".
        /// </summary>
        private static string ForwardArguments(string[] args)
        {
            StringBuilder forwarded = new StringBuilder();
            foreach (string arg in args)
            {
                if (!arg.Equals("--no-browser", StringComparison.OrdinalIgnoreCase))
                {
                    if (forwarded.Length > 0)
                    {
                        forwarded.Append(' ');
                    }

                    forwarded.Append('"');
                    // Backslashes are counted and held back, because how many to write depends on
                    // what follows them.
                    int backslashes = 0;
                    foreach (char character in arg)
                    {
                        if (character == '\\')
                        {
                            backslashes++;
                            continue;
                        }
                        if (character == '"')
                        {
                            // Backslashes before a quote are doubled, and one more is added to
                            // escape the quote itself.
                            forwarded.Append('\\', backslashes * 2 + 1);
                        }
                        else
                        {
                            forwarded.Append('\\', backslashes);
                        }
                        forwarded.Append(character);
                        backslashes = 0;
                    }
                    // Trailing backslashes are doubled so that the closing quote is not escaped.
                    forwarded.Append('\\', backslashes * 2);
                    forwarded.Append('"');
                }
            }
            return forwarded.ToString();
        }

        private static bool HasDesktopRuntime()
        {
            // Setting this variable to "1" makes the runtime check report missing, whatever is
            // installed.
            if (string.Equals(Environment.GetEnvironmentVariable("REPORTS_WEB_FORCE_RUNTIME_MISSING"), "1", StringComparison.Ordinal))
            {
                return false;
            }

            // ProgramW6432 points to the 64-bit Program Files folder even in a 32-bit process. The
            // fallback is used when it is unset.
            string programFiles = Environment.GetEnvironmentVariable("ProgramW6432");
            if (string.IsNullOrWhiteSpace(programFiles))
            {
                programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }
            string dotnetExe = Path.Combine(programFiles, "dotnet", "dotnet.exe");
            if (!File.Exists(dotnetExe))
            {
                return false;
            }

            try
            {
                ProcessStartInfo info = new ProcessStartInfo(dotnetExe, "--list-runtimes")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };

                using (Process process = Process.Start(info))
                {
                    // Standard output is read to the end before waiting, so a full pipe cannot
                    // keep the child process from exiting.
                    string output = process.StandardOutput.ReadToEnd();
                    if (!process.WaitForExit(5000) || process.ExitCode != 0)
                    {
                        return false;
                    }

                    // Matches lines such as "Microsoft.WindowsDesktop.App 10.0.1 [path]" and
                    // captures the major version. Only a major version of exactly 10 counts, so 9
                    // or 11 alone give false.
                    foreach (Match match in Regex.Matches(output, "^" + Regex.Escape(RuntimeName) + @"\s+(\d+)\.", RegexOptions.Multiline | RegexOptions.CultureInvariant))
                    {
                        int major;
                        if (int.TryParse(match.Groups[1].Value, NumberStyles.None, CultureInfo.InvariantCulture, out major) && major == RequiredMajorVersion)
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
                // Any failure to start or read dotnet is treated as the runtime being missing.
                return false;
            }

            return false;
        }

        private static string ReadTargetExecutable()
        {
            // The launcher's own file; under Mono the process's main module is the runtime, not this exe.
            string currentExe = Assembly.GetEntryAssembly().Location;
            // An optional sidecar file named after the launcher with ".target" added holds the
            // target file name. Without it, Launcher.exe maps to Launcher.App.exe.
            string sidecar = currentExe + ".target";
            if (!File.Exists(sidecar))
            {
                return Path.GetFileNameWithoutExtension(currentExe) + ".App.exe";
            }

            string target = File.ReadAllText(sidecar).Trim();
            // The target must be a plain, non-empty file name. A rooted path, "..", or either
            // slash makes the method throw, and Main does not catch that exception.
            if (target.Length == 0 || Path.IsPathRooted(target) || target.Contains("..") || target.IndexOfAny(new char[] { '/', '\\' }) >= 0)
            {
                throw new InvalidDataException("Invalid launcher target file.");
            }
            return target;
        }

        /// <summary>
        /// Matches whole arguments only, ignoring case.
        /// </summary>
        private static bool HasArgument(string[] args, string expected)
        {
            foreach (string arg in args)
            {
                if (string.Equals(arg, expected, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
