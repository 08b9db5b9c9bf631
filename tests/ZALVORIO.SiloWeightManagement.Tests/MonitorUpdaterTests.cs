/*
 * Runs the built updater as a separate dotnet process against a throwaway Monitor installation. It
 * then checks the exit code, the installed and rollback folders, the updater log and which Monitor
 * processes remain. The constructor installs version 1.0.0 under a fresh temporary root, Pack
 * builds a signed package from a new copy, and Start or Run launch the updater with HOME pointed
 * into that root. Dispose kills leftover Monitors and deletes everything. The exit codes seen here
 * are 0 on success, 20 after a rollback, 30 for a refused package or arguments, and 10 when
 * another updater holds the mutex. The tests need Linux: /proc, sh scripts, chattr and sleep.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text.Json;

namespace ZALVORIO.SiloWeightManagement.Tests;

/// <summary>Runs the built updater as the Monitor starts it; one at a time, since it takes a named mutex.</summary>
public sealed class MonitorUpdaterTests : IDisposable
{
    private const string MainExe = "ZALVORIO.SiloWeightManagement.Monitor.exe";
    private readonly string _root = Directory.CreateTempSubdirectory().FullName;
    private string Install => Path.Combine(_root, "Monitor");
    /// <summary>
    /// With XDG_DATA_HOME removed and HOME redirected, the updater's data folder resolves to this
    /// path; Log rereads the file on each access.
    /// </summary>
    private string DataRoot => Path.Combine(_root, "home", ".local", "share", "ZALVORIO", "SiloWeightManagement", "Monitor", "Updates");
    private string Log => File.ReadAllText(Path.Combine(DataRoot, "monitor-updater.log"));

    public MonitorUpdaterTests()
    {
        Directory.CreateDirectory(Path.Combine(_root, "home", ".local", "share"));
        CopyMonitor(Install, "1.0.0");
    }

    public void Dispose()
    {
        // Stops any Monitor still running under the root before deleting it; GetProcessById throws
        // ArgumentException once that process has already exited.
        foreach (var pid in MonitorPids()) { try { Process.GetProcessById(pid).Kill(); } catch (ArgumentException) { } }
        Directory.Delete(_root, true);
    }

    internal static string RepoRoot()
    {
        // Walks up from the test output folder until it finds the solution file.
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "ZALVORIO.SiloWeightManagement.slnx"))) dir = dir.Parent!;
        return dir.FullName;
    }

    private static void CopyMonitor(string target, string version)
    {
        Directory.CreateDirectory(target);
        File.Copy(Path.Combine(RepoRoot(), "stubs", "Monitor", MainExe), Path.Combine(target, MainExe));
        // The version file holds the version plus a newline, which InstalledVersion trims off.
        File.WriteAllText(Path.Combine(target, "version"), version + "\n");
    }

    /// <summary>Monitor stand-ins started under this test's folder, found by their working directory.</summary>
    private List<int> MonitorPids() => Directory.GetDirectories("/proc")
        .Select(x => int.TryParse(Path.GetFileName(x), out var pid) ? pid : 0)
        .Where(pid => pid > 0 && (Try(() => new DirectoryInfo($"/proc/{pid}/cwd").LinkTarget)?.StartsWith(_root) ?? false))
        .ToList();

    /// <summary>
    /// Reading another process's cwd link can fail if the process exits or cannot be read; such a
    /// process is then not counted.
    /// </summary>
    private static string? Try(Func<string?> read) { try { return read(); } catch (Exception) { return null; } }

    private string Pack(string version, Action<string>? change = null, RSA? key = null)
    {
        // Each package gets its own folder, so several packs in one test never share files. change
        // can then alter the copy, for example by replacing the executable with a failing script.
        var folder = Path.Combine(_root, "new-" + Guid.NewGuid());
        CopyMonitor(folder, version);
        change?.Invoke(folder);
        var package = Path.Combine(_root, $"monitor-{Guid.NewGuid()}.zip");
        using var development = MonitorReleasePackager.DevelopmentKey();
        // Every package is build 7 on the stable channel and is signed with the development key
        // unless another key is given; the success log expects 2.0.0+7.
        MonitorReleasePackager.Pack(folder, version, 7, "stable", package, key ?? development);
        return package;
    }

    private Process Start(string package, string version = "2.0.0", string channel = "stable", int parentPid = int.MaxValue, params string[] without)
    {
        var start = new ProcessStartInfo("dotnet");
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ZALVORIO.SiloWeightManagement.Monitor.Updater.dll"));
        // Arguments are flag/value pairs; the loop below drops both halves of each flag named in
        // without, so a test can leave one out.
        string[] args = ["--package", package, "--install-dir", Install, "--channel", channel, "--version", version,
            "--parent-pid", parentPid.ToString(), "--ready-token", "token-1", "--ready-file", Path.Combine(_root, "ready.json")];
        for (var i = 0; i < args.Length; i += 2)
            if (!without.Contains(args[i])) { start.ArgumentList.Add(args[i]); start.ArgumentList.Add(args[i + 1]); }
        start.Environment["HOME"] = Path.Combine(_root, "home");
        // Removing XDG_DATA_HOME leaves HOME as the base for the data folder, so the updater's
        // files land under DataRoot.
        start.Environment.Remove("XDG_DATA_HOME");
        return Process.Start(start)!;
    }

    private int Run(string package, string version = "2.0.0", string channel = "stable", params string[] without)
    {
        using var process = Start(package, version, channel, without: without);
        process.WaitForExit();
        return process.ExitCode;
    }

    private string InstalledVersion(string dir) => File.ReadAllText(Path.Combine(dir, "version")).Trim();

    [Fact]
    public void Applies_a_signed_update_and_keeps_the_old_installation_for_rollback()
    {
        Assert.Equal(0, Run(Pack("2.0.0")));
        Assert.Equal("2.0.0", InstalledVersion(Install));
        Assert.Equal("1.0.0", InstalledVersion(Install + ".rollback"));
        // The log must show the phases in this order; [\s\S]* lets the pattern span line breaks.
        Assert.Matches(@"\[PREFLIGHT\][\s\S]*\[STAGE\][\s\S]*\[BACKUP\][\s\S]*\[SWAP\][\s\S]*\[SUCCESS\] Monitor 2\.0\.0\+7 reported ready", Log);
        // Exactly one Monitor remains: the newly installed one that reported ready.
        Assert.Single(MonitorPids());
    }

    [Fact]
    public void Rolls_back_when_the_new_monitor_exits_during_startup()
    {
        // The new executable is a script that exits with code 3 at once, so the new Monitor never
        // reports ready.
        var package = Pack("2.0.0", folder => File.WriteAllText(Path.Combine(folder, MainExe), "#!/bin/sh\nexit 3\n"));
        Assert.Equal(20, Run(package));
        Assert.Equal("1.0.0", InstalledVersion(Install));
        using var result = JsonDocument.Parse(File.ReadAllText(Path.Combine(DataRoot, "rollback-result.json")));
        Assert.Equal("RolledBack", result.RootElement.GetProperty("status").GetString());
        Assert.Equal("2.0.0", result.RootElement.GetProperty("targetVersion").GetString());
        Assert.Contains("exited during startup", result.RootElement.GetProperty("reason").GetString());
        Assert.Contains("[ROLLBACK]", Log);
        // The old Monitor may appear only shortly after the updater exits, so this polls for up to
        // 10 seconds.
        Assert.True(SpinWait.SpinUntil(() => MonitorPids().Count == 1, TimeSpan.FromSeconds(10)), "the old Monitor was not started again");
    }

    [Fact]
    public void Rolls_back_when_the_failed_installation_cannot_be_deleted()
    {
        // Before exiting, the script marks the new version file immutable, so the failed
        // installation cannot be fully deleted; the rollback must still restore 1.0.0.
        var package = Pack("2.0.0", folder => File.WriteAllText(Path.Combine(folder, MainExe), "#!/bin/sh\nchattr +i \"$(dirname \"$0\")/version\"\nexit 3\n"));
        try
        {
            Assert.Equal(20, Run(package));
            Assert.Equal("1.0.0", InstalledVersion(Install));
            Assert.True(SpinWait.SpinUntil(() => MonitorPids().Count == 1, TimeSpan.FromSeconds(10)), "the old Monitor was not started again");
        }
        finally
        {
            // The immutable flag must be cleared, or Dispose could not delete the root.
            Process.Start("chattr", ["-R", "-i", _root])!.WaitForExit();
        }
    }

    [Fact]
    public void Refuses_a_foreign_key_another_channel_or_version_missing_arguments_and_a_package_without_the_monitor()
    {
        using var foreign = RSA.Create(2048);
        // Each refusal exits with 30: a foreign signing key, a channel or version that differs
        // from the package, a missing --ready-token, and a package without the Monitor executable.
        Assert.Equal(30, Run(Pack("2.0.0", key: foreign)));
        Assert.Contains("Invalid update signature", Log);
        Assert.Equal(30, Run(Pack("2.0.0"), channel: "beta"));
        Assert.Equal(30, Run(Pack("2.0.0"), version: "2.0.1"));
        Assert.Equal(30, Run(Pack("2.0.0"), without: "--ready-token"));
        Assert.Contains("[FATAL] System.ArgumentException: Missing --ready-token.", Log);
        Assert.Equal(30, Run(Pack("2.0.0", folder => File.Delete(Path.Combine(folder, MainExe)))));
        Assert.Contains("Staged Monitor executable is missing.", Log);
        // After these refusals nothing is left behind: no pending folder, no rollback folder,
        // 1.0.0 still installed and no Monitor started.
        Assert.Empty(Directory.GetDirectories(_root, "Monitor.pending-*"));
        Assert.Equal("1.0.0", InstalledVersion(Install));
        Assert.False(Directory.Exists(Install + ".rollback"));
        Assert.Empty(MonitorPids());
    }

    [Fact]
    public void A_second_updater_is_refused_while_the_first_runs()
    {
        // With a live parent process, the first updater is still running after staging, so the
        // second one meets the held mutex.
        using var parent = Process.Start("sleep", "60");
        using var first = Start(Pack("2.0.0"), parentPid: parent.Id);
        try
        {
            // Waits until the first run has logged [STAGE], so it is running when the second
            // starts.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(Path.Combine(DataRoot, "monitor-updater.log")) && Log.Contains("[STAGE]"), TimeSpan.FromSeconds(30)));
            Assert.Equal(10, Run(Pack("2.0.0")));
            Assert.Contains("[BUSY]", Log);
        }
        finally
        {
            // Neither process has its working directory under the root, so Dispose would not stop
            // them.
            first.Kill();
            parent.Kill();
        }
    }
}
