/*
 * Replaces an installed Monitor with a verified update package and rolls back if the new version
 * does not come up. Main parses the arguments, takes a per-session named mutex, verifies the
 * package and extracts it into a sibling staging folder, then waits for the old Monitor to exit.
 * It swaps the folders so the old install becomes the ".rollback" snapshot, launches the new
 * executable, and polls a handshake file for a readiness record. On any failure after the swap, it
 * restores the snapshot, writes a rollback result file and restarts the old Monitor. Exit codes
 * are 0 on success, 10 when another update holds the mutex, 20 for a failed or rolled-back update,
 * and 30 for argument, verification or staging errors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ZALVORIO.SiloWeightManagement.Cloud.Contracts.Updates;

namespace ZALVORIO.SiloWeightManagement.Monitor.Updater;

internal static class Program
{
    private const string MainExe = "ZALVORIO.SiloWeightManagement.Monitor.exe";
    /// <summary>
    /// Both timeouts bound polling loops: the old Monitor gets this long to exit, and the new one
    /// gets ReadyTimeout to report ready (about 180 checks at 250 ms each).
    /// </summary>
    private static readonly TimeSpan ExitTimeout = TimeSpan.FromSeconds(45);
    private static readonly TimeSpan ReadyTimeout = TimeSpan.FromSeconds(45);

    [STAThread]
    private static async Task<int> Main(string[] args)
    {
        string dataRoot = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ZALVORIO", "SiloWeightManagement", "Monitor", "Updates");
        // The log and the rollback result file both live here, so the folder must exist before
        // Rotate or the first Log call.
        Directory.CreateDirectory(dataRoot);
        string log = Path.Combine(dataRoot, "monitor-updater.log");
        Rotate(log);

        try
        {
            // With initiallyOwned true, ownsSingleton is false when another process in the same
            // session already created this name. The mutex is held until the using scope ends at
            // the close of this try block.
            using var singleton = new Mutex(true, @"Local\ZALVORIO.SiloWeightManagement.Monitor.Update", out bool ownsSingleton);
            if (!ownsSingleton)
            {
                // This run stops here before any arguments are parsed.
                return Fail(log, "Another Monitor update is already running.", 10);
            }

            var options = Parse(args);
            string package = Full(Required(options, "package"));
            // The trailing separator is trimmed so GetParent and GetFileName below act on the
            // folder itself. For example, "C:\Apps\Monitor\" gives parent "C:\Apps" and leaf
            // "Monitor".
            string installDir = Full(Required(options, "install-dir")).TrimEnd(Path.DirectorySeparatorChar);
            string channel = Required(options, "channel");
            string expectedVersion = Required(options, "version");
            // A non-numeric pid throws FormatException, which the outer catch turns into exit code
            // 30.
            int parentPid = int.Parse(Required(options, "parent-pid"));
            string token = Required(options, "ready-token");
            string readyFile = Full(Required(options, "ready-file"));
            string resultFile = Path.Combine(dataRoot, "rollback-result.json");
            // Stale handshake and result files from an earlier run are removed first, so the
            // readiness poll cannot accept an old file.
            TryDelete(readyFile);
            TryDelete(resultFile);

            Log(log, "PREFLIGHT", $"Package={package}; Install={installDir}; Version={expectedVersion}; Channel={channel}");
            var manifest = MonitorUpdatePackageVerifier.Verify(
                package,
                MonitorUpdateTrust.PublicKeyPem,
                channel,
                expectedVersion);

            string parent = Directory.GetParent(installDir)?.FullName
                ?? throw new InvalidOperationException("The Monitor installation directory has no parent.");
            string leaf = Path.GetFileName(installDir);
            // The random suffix keeps each staging folder unique. Because it sits next to the
            // install folder, the swaps below are renames within one parent.
            string pending = Path.Combine(parent, leaf + ".pending-" + Guid.NewGuid().ToString("N"));
            string previous = Path.Combine(parent, leaf + ".rollback");

            Log(log, "STAGE", pending);
            Directory.CreateDirectory(pending);
            try
            {
                MonitorUpdatePackageVerifier.ExtractVerifiedPayload(package, pending, manifest);
                // The package is verified a second time after extraction; a failure here still
                // goes through the catch that removes the staging folder.
                MonitorUpdatePackageVerifier.Verify(
                    package,
                    MonitorUpdateTrust.PublicKeyPem,
                    channel,
                    expectedVersion);
                if (!File.Exists(Path.Combine(pending, MainExe)))
                {
                    throw new FileNotFoundException("Staged Monitor executable is missing.");
                }

                await WaitForExitAsync(parentPid, ExitTimeout);
                // WaitForExitAsync swallows its own timeout, so this check is what turns an old
                // Monitor that is still running into an error.
                if (IsRunning(parentPid))
                {
                    throw new TimeoutException("Monitor did not close before the update timeout.");
                }
            }
            catch
            {
                DeleteDirectoryWithRetry(pending, TimeSpan.FromSeconds(5));
                // Rethrown errors reach the outer catch and return 30; the live install has not
                // been touched at this point.
                throw;
            }

            // oldMoved records whether the live folder was renamed away, which decides whether the
            // rollback must restore the snapshot.
            bool oldMoved = false;
            Process? launched = null;
            try
            {
                // Directory.Move fails if the destination exists, so any older snapshot is removed
                // first. If it stays locked past 15 seconds, the exception goes to the rollback
                // path while oldMoved is still false.
                DeleteDirectoryWithRetry(previous, TimeSpan.FromSeconds(15));
                Log(log, "BACKUP", previous);
                Directory.Move(installDir, previous);
                oldMoved = true;
                Directory.Move(pending, installDir);
                Log(log, "SWAP", "The staged installation is active.");

                var startInfo = new ProcessStartInfo(Path.Combine(installDir, MainExe))
                {
                    WorkingDirectory = installDir,
                    UseShellExecute = false
                };
                // The ready-file path and token are passed so the new process can write the
                // handshake that WaitForReadyAsync checks.
                startInfo.ArgumentList.Add("--update-ready-file");
                startInfo.ArgumentList.Add(readyFile);
                startInfo.ArgumentList.Add("--update-ready-token");
                startInfo.ArgumentList.Add(token);
                launched = Process.Start(startInfo)
                    ?? throw new InvalidOperationException("The updated Monitor could not be started.");

                await WaitForReadyAsync(launched, readyFile, token, manifest.Version, ReadyTimeout);
                Log(log, "SUCCESS", $"Monitor {manifest.Version}+{manifest.Build} reported ready. Rollback snapshot retained at {previous}.");
                // Staging cleanup runs only after a confirmed successful start.
                CleanupStaging(dataRoot, package);
                return 0;
            }
            catch (Exception ex)
            {
                Log(log, "UPDATE-FAILED", ex.ToString());
                if (launched is not null && !launched.HasExited)
                {
                    // The whole tree is killed and awaited so its files are released before the
                    // folders are moved back.
                    launched.Kill(entireProcessTree: true);
                    await launched.WaitForExitAsync();
                }

                if (oldMoved)
                {
                    // The failed install is moved back under the pending name. If the second Move
                    // above never ran, installDir does not exist and this returns at once.
                    MoveDirectoryWithRetry(installDir, pending, TimeSpan.FromSeconds(30));
                    Directory.Move(previous, installDir);
                    Log(log, "ROLLBACK", "Previous Monitor installation restored.");
                    await File.WriteAllTextAsync(resultFile, JsonSerializer.Serialize(new
                    {
                        status = "RolledBack",
                        targetVersion = manifest.Version,
                        reason = ex.Message,
                        timestamp = DateTimeOffset.UtcNow
                    }));
                    // The restored Monitor is started without handshake arguments, and nothing
                    // waits for it.
                    Process.Start(new ProcessStartInfo(Path.Combine(installDir, MainExe))
                    {
                        WorkingDirectory = installDir,
                        UseShellExecute = true
                    });
                    try
                    {
                        DeleteDirectoryWithRetry(pending, TimeSpan.FromSeconds(5));
                    }
                    catch
                    {
                        // The failed installation is already out of the install folder.
                    }
                }
                else
                {
                    DeleteDirectoryWithRetry(pending, TimeSpan.FromSeconds(5));
                }

                // Every failure after staging returns 20, whether or not a rollback happened.
                return 20;
            }
        }
        catch (Exception ex)
        {
            Log(log, "FATAL", ex.ToString());
            return 30;
        }
    }

    /// <summary>
    /// Polls every 250 ms until the deadline. It fails early if the process exits, and succeeds
    /// once MonitorUpdateReadiness.IsValid accepts the file for this token, version and process id.
    /// </summary>
    private static async Task WaitForReadyAsync(
        Process process,
        string file,
        string token,
        string version,
        TimeSpan timeout)
    {
        var deadline = DateTime.UtcNow + timeout;
        while (DateTime.UtcNow < deadline)
        {
            if (process.HasExited)
            {
                throw new InvalidOperationException(
                    $"Updated Monitor exited during startup ({process.ExitCode}).");
            }

            if (File.Exists(file))
            {
                try
                {
                    string content = await File.ReadAllTextAsync(file);
                    if (MonitorUpdateReadiness.IsValid(content, token, version, process.Id))
                    {
                        return;
                    }
                }
                catch (IOException)
                {
                    // Monitor may be mid-write.
                }
                catch (JsonException)
                {
                    // Treat partial or invalid handshake data as not ready.
                }
            }

            await Task.Delay(250);
        }

        throw new TimeoutException("Updated Monitor did not report startup readiness.");
    }

    /// <summary>
    /// GetProcessById throws ArgumentException when no process has that id, which counts as already
    /// exited.
    /// </summary>
    private static async Task WaitForExitAsync(int pid, TimeSpan timeout)
    {
        try
        {
            using var process = Process.GetProcessById(pid);
            using var cts = new CancellationTokenSource(timeout);
            await process.WaitForExitAsync(cts.Token);
        }
        catch (ArgumentException)
        {
            // No longer running.
        }
        catch (OperationCanceledException)
        {
            // Caller will observe IsRunning.
        }
    }

    /// <summary>
    /// Any failure to open the process, or to read its state, is reported as not running.
    /// </summary>
    private static bool IsRunning(int pid)
    {
        try
        {
            using var process = Process.GetProcessById(pid);
            return !process.HasExited;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Retries locked or access-denied deletes every 250 ms. Once the deadline has passed, the
    /// exception filter no longer matches and the error reaches the caller. A missing folder is a
    /// no-op.
    /// </summary>
    private static void DeleteDirectoryWithRetry(string path, TimeSpan timeout)
    {
        if (!Directory.Exists(path)) return;
        var deadline = DateTime.UtcNow + timeout;
        while (true)
        {
            try
            {
                Directory.Delete(path, recursive: true);
                return;
            }
            catch (Exception ex) when ((ex is IOException || ex is UnauthorizedAccessException) && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(250);
            }
        }
    }

    /// <summary>
    /// Same retry rule as DeleteDirectoryWithRetry, applied to a rename. A missing source returns
    /// without moving anything.
    /// </summary>
    private static void MoveDirectoryWithRetry(string source, string destination, TimeSpan timeout)
    {
        if (!Directory.Exists(source)) return;
        var deadline = DateTime.UtcNow + timeout;
        while (true)
        {
            try
            {
                Directory.Move(source, destination);
                return;
            }
            catch (Exception ex) when ((ex is IOException || ex is UnauthorizedAccessException) && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(250);
            }
        }
    }

    /// <summary>
    /// Removes folders and files in Staging that are more than two days old. Each entry fails on
    /// its own, without stopping the rest.
    /// </summary>
    private static void CleanupStaging(string dataRoot, string activePackage)
    {
        string staging = Path.Combine(dataRoot, "Staging");
        if (!Directory.Exists(staging)) return;
        foreach (string directory in Directory.EnumerateDirectories(staging))
        {
            try
            {
                if (Directory.GetCreationTimeUtc(directory) < DateTime.UtcNow.AddDays(-2))
                    Directory.Delete(directory, recursive: true);
            }
            catch
            {
                // Cleanup is opportunistic.
            }
        }

        foreach (string file in Directory.EnumerateFiles(staging))
        {
            try
            {
                // The package this run installed is always kept, whatever its age. The comparison
                // works because package was already made a full path by Full.
                if (!Path.GetFullPath(file).Equals(activePackage, StringComparison.OrdinalIgnoreCase) &&
                    File.GetCreationTimeUtc(file) < DateTime.UtcNow.AddDays(-2))
                {
                    File.Delete(file);
                }
            }
            catch
            {
                // Cleanup is opportunistic.
            }
        }
    }

    /// <summary>
    /// Reads arguments as name/value pairs with the leading "--" removed; names are matched
    /// case-insensitively. For example, ["--Version", "1.2"] stores "Version" = "1.2", which
    /// Required(values, "version") finds. A repeated name keeps its last value, and an odd argument
    /// count throws.
    /// </summary>
    private static Dictionary<string, string> Parse(string[] args)
    {
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < args.Length; i += 2)
        {
            if (!args[i].StartsWith("--", StringComparison.Ordinal) || i + 1 >= args.Length)
            {
                throw new ArgumentException("Updater arguments must use --name value pairs.");
            }

            values[args[i][2..]] = args[i + 1];
        }
        return values;
    }

    private static string Required(IReadOnlyDictionary<string, string> values, string name)
    {
        // A value that is empty or only whitespace is treated the same as a missing one.
        if (!values.TryGetValue(name, out string? value) || string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException($"Missing --{name}.");
        }
        return value;
    }

    /// <summary>
    /// Expands %VARIABLE% references, then makes the path absolute against the current directory.
    /// </summary>
    private static string Full(string path) => Path.GetFullPath(Environment.ExpandEnvironmentVariables(path));

    private static void TryDelete(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch
        {
            // Best-effort cleanup of generated handshake files.
        }
    }

    /// <summary>
    /// This is only used for the mutex case, so the entry is always tagged BUSY.
    /// </summary>
    private static int Fail(string log, string message, int code)
    {
        Log(log, "BUSY", message);
        return code;
    }

    private static void Log(string path, string stage, string message)
    {
        // The timestamp uses the round-trip "O" format in local time with its offset. A failed
        // write throws to the caller.
        File.AppendAllText(path, $"{DateTimeOffset.Now:O} [{stage}] {message}{Environment.NewLine}");
    }

    private static void Rotate(string path)
    {
        try
        {
            // A log over 2 MiB (2,097,152 bytes) becomes ".1", replacing any earlier ".1", so at
            // most two log files are kept.
            if (File.Exists(path) && new FileInfo(path).Length > 2_097_152L)
            {
                File.Move(path, path + ".1", overwrite: true);
            }
        }
        catch
        {
            // Diagnostics should not prevent an update.
        }
    }
}
