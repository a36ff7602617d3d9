using System.Diagnostics;
using Xunit;

namespace Pelrira.Tests;

// Runs the built 005 launcher under Mono, as a user starts it, from a folder of the test's own.
public class LauncherTests : IDisposable
{
    const string Launcher = "ReportsWebDotNet10Launcher.exe";
    static readonly string Root = FindRoot();
    /// <summary>
    /// For example, ".../bin/Debug/net10.0/" is trimmed to ".../bin/Debug/net10.0", its directory
    /// is ".../bin/Debug", and the name is "Debug". Without the trim, GetDirectoryName would only
    /// drop the empty last segment.
    /// </summary>
    static readonly string Config = Path.GetFileName(Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)))!; // bin/<Config>/net10.0
    /// <summary>
    /// xUnit creates one instance per test, so each test gets its own folder, which Dispose
    /// deletes.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory("launcher-").FullName;
    string App => Path.Combine(dir, "app");
    string ProgramFiles => Path.Combine(dir, "pf");

    public LauncherTests()
    {
        Directory.CreateDirectory(App);
        Directory.CreateDirectory(ProgramFiles);
        foreach (var file in new[] { Launcher, Launcher + ".config" })
            File.Copy(Built("ReportsWebDotNet10Launcher", file), Path.Combine(App, file));
    }

    public void Dispose() => Directory.Delete(dir, true);

    static string FindRoot()
    {
        var d = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(d.FullName, "Pelrira.slnx"))) d = d.Parent!;
        return d.FullName;
    }

    /// <summary>
    /// For example, with Config Debug, Built("stubs/DotnetHostStandIn", "dotnet.exe") gives
    /// &lt;root&gt;/stubs/DotnetHostStandIn/bin/Debug/net48/dotnet.exe.
    /// </summary>
    static string Built(string project, string file) => Path.Combine(Root, project, "bin", Config, "net48", file);

    void OfferRuntime()
    {
        // Tests that skip this call leave the pf folder without a dotnet folder.
        Directory.CreateDirectory(Path.Combine(ProgramFiles, "dotnet"));
        File.Copy(Built("stubs/DotnetHostStandIn", "dotnet.exe"), Path.Combine(ProgramFiles, "dotnet", "dotnet.exe"));
    }

    void PlaceTarget(string name) =>
        File.Copy(Built("stubs/LauncherTargetStandIn", "LauncherTargetStandIn.exe"), Path.Combine(App, name));

    // Starts "mono <launcher> args". With a dialog, runs under xvfb-run, waits (bounded) for the
    // launcher's window and presses Return on its default button; stdout then names the dialog.
    (int Exit, string Out, string Err) Run(string[] args, Dictionary<string, string>? env = null, bool dialog = false)
    {
        var psi = new ProcessStartInfo { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = dir };
        if (dialog)
        {
            // bash -c runs the script with "bash" as $0, so "$@" becomes the launcher path and the
            // arguments added below. xdotool waits up to 30 s for a visible window whose name
            // contains "Reports Web", prints its title and presses Return. If no window appears,
            // the script kills mono, prints "no dialog" and exits 99.
            foreach (var a in new[] { "-a", "bash", "-c", """
                mono "$@" & pid=$!
                win=$(timeout 30 xdotool search --sync --onlyvisible --name "Reports Web" | head -1)
                [ -n "$win" ] || { kill $pid; echo "no dialog"; exit 99; }
                echo "dialog: $(xdotool getwindowname $win)"
                xdotool windowfocus --sync $win key Return
                wait $pid
                """, "bash" })
                psi.ArgumentList.Add(a);
            // xvfb-run provides a virtual X display for the launcher's window.
            psi.FileName = "xvfb-run";
        }
        else psi.FileName = "mono";
        psi.ArgumentList.Add(Path.Combine(App, Launcher));
        foreach (var a in args) psi.ArgumentList.Add(a);
        foreach (var v in new[] { "REPORTS_WEB_FORCE_RUNTIME_MISSING", "REPORTS_WEB_NO_BROWSER", "DOTNET_STUB_RUNTIME_MAJOR" })
            psi.Environment.Remove(v);
        psi.Environment["ProgramW6432"] = ProgramFiles;
        foreach (var (k, v) in env ?? new()) psi.Environment[k] = v;

        using var p = Process.Start(psi)!;
        // Both streams are read concurrently before waiting, so a full pipe cannot block the child
        // and stall WaitForExit.
        var err = p.StandardError.ReadToEndAsync();
        var output = p.StandardOutput.ReadToEndAsync();
        if (!p.WaitForExit(90_000))
        {
            // Kill(true) ends the whole process tree, including xvfb-run, bash and mono, before
            // the test fails.
            p.Kill(true);
            Assert.Fail("the launcher did not end in time");
        }
        return (p.ExitCode, output.Result, err.Result);
    }

    static string[] WaitForArgs(string path)
    {
        // Polls for up to 300 × 100 ms = 30 s, because the target may write its file after the
        // launcher has exited; the extra 200 ms gives the write time to finish.
        for (int i = 0; i < 300 && !File.Exists(path); i++) Thread.Sleep(100);
        Thread.Sleep(200);
        return File.ReadAllLines(path);
    }

    [Fact]
    public void CheckOnly_without_runtime_exits_10_and_says_so()
    {
        // Without OfferRuntime there is no host to list runtimes, so the check fails.
        var r = Run(["--check-only"]);

        Assert.Equal(10, r.Exit);
        Assert.Contains(".NET 10 Desktop Runtime", r.Err);
    }

    [Theory]
    [InlineData("10", false, 0)]
    [InlineData("9", false, 10)]
    [InlineData("10", true, 10)]
    public void CheckOnly_reads_the_hosts_runtime_list(string major, bool forceMissing, int exit)
    {
        // The cases are: major 10 passes with 0; major 9 fails with 10; major 10 with
        // REPORTS_WEB_FORCE_RUNTIME_MISSING set still fails with 10.
        OfferRuntime();
        var env = new Dictionary<string, string> { ["DOTNET_STUB_RUNTIME_MAJOR"] = major };
        if (forceMissing) env["REPORTS_WEB_FORCE_RUNTIME_MISSING"] = "1";

        Assert.Equal(exit, Run(["--check-only"], env).Exit);
    }

    [Fact]
    public void Starts_App_exe_beside_itself_with_each_argument_intact()
    {
        OfferRuntime();
        PlaceTarget("ReportsWebDotNet10Launcher.App.exe");

        // The spaces, quotes, trailing backslash and empty string test argument quoting.
        // --no-browser is missing from the expected list, so the launcher consumes it instead of
        // passing it on.
        var r = Run(["two words", "say \"hi\"", "--no-browser", @"C:\dir\", ""]);

        Assert.Equal(0, r.Exit);
        Assert.Equal(["two words", "say \"hi\"", @"C:\dir\", ""], WaitForArgs(Path.Combine(App, "ReportsWebDotNet10Launcher.App.exe.args")));
    }

    [Fact]
    public void Target_sidecar_names_the_file_started()
    {
        OfferRuntime();
        PlaceTarget("ReportsWebDotNet10Launcher.App.exe");
        PlaceTarget("Other.exe");
        // The trailing newline has to be ignored for Other.exe to be found.
        File.WriteAllText(Path.Combine(App, Launcher + ".target"), "Other.exe\n");

        Assert.Equal(0, Run(["x"]).Exit);
        Assert.Equal(["x"], WaitForArgs(Path.Combine(App, "Other.exe.args")));
        Assert.False(File.Exists(Path.Combine(App, "ReportsWebDotNet10Launcher.App.exe.args")));
    }

    [Theory]
    [InlineData("sub/Other.exe")]
    [InlineData("..Other.exe")]
    public void Target_sidecar_leaving_the_folder_throws_InvalidDataException(string target)
    {
        // No target is placed, and the exception's type name must show up in stderr for both a
        // subfolder path and a name beginning with "..".
        OfferRuntime();
        File.WriteAllText(Path.Combine(App, Launcher + ".target"), target);

        var r = Run([]);

        Assert.NotEqual(0, r.Exit);
        Assert.Contains("System.IO.InvalidDataException", r.Err);
    }

    [Fact]
    public void Missing_target_shows_its_dialog_and_exits_11()
    {
        OfferRuntime();

        // No target is placed beside the launcher, so starting it fails, and the script prints the
        // title of the window that appears.
        var r = Run([], dialog: true);

        Assert.Contains("dialog: Reports Web — 起動エラー", r.Out);
        Assert.Equal(11, r.Exit);
    }

    // Answering Yes would start the browser; with either setting the launcher ends with 10 instead.
    [Theory]
    [InlineData("--no-browser", null)]
    [InlineData(null, "1")]
    public void No_runtime_shows_its_dialog_and_exits_10_without_a_browser(string? arg, string? noBrowserEnv)
    {
        var env = noBrowserEnv == null ? null : new Dictionary<string, string> { ["REPORTS_WEB_NO_BROWSER"] = noBrowserEnv };

        var r = Run(arg == null ? [] : [arg], env, dialog: true);

        Assert.Contains("dialog: Reports Web — 必要なランタイム", r.Out);
        Assert.Equal(10, r.Exit);
        // Checks that the exit code 10 comes with no exception text in stderr.
        Assert.DoesNotContain("Exception", r.Err);
    }
}
