/*
 * Verifies and unpacks signed Monitor update packages, and checks the readiness handshake of an
 * updated Monitor. Verify opens the zip and reads the manifest through
 * StationUpdatePackageVerifier. It checks the manifest's fields against what the caller expects,
 * then the signature over the raw manifest bytes, then the payload. ExtractVerifiedPayload reopens
 * the package but does not check the signature itself: it writes the files of whatever manifest it
 * is given, which is meant to be the one Verify returned.
 */
using System.IO.Compression;
using System.Text.Json;

namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Updates;

/// <summary>Manifest of a signed Monitor update package; same package format as a Station update.</summary>
public sealed class MonitorUpdateManifest
{
    public string Product { get; set; } = string.Empty;
    public string Channel { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public int Build { get; set; }
    public long PayloadBytes { get; set; }
    public string PayloadSha256 { get; set; } = string.Empty;
    public List<StationUpdatePayloadFile> Files { get; set; } = [];
}

public static class MonitorUpdatePackageVerifier
{
    public const string ProductName = "ZALVORIO.SiloWeightManagement.Monitor";

    public static MonitorUpdateManifest Verify(string packagePath, string publicKeyPem, string expectedChannel, string expectedVersion)
    {
        using var zip = ZipFile.OpenRead(packagePath);
        var (manifest, manifestBytes, signature) = StationUpdatePackageVerifier.ReadManifest<MonitorUpdateManifest>(zip);
        if (manifest.Product != ProductName) throw new InvalidDataException("Package product mismatch.");
        // The channel matches without regard to case, so "Stable" passes for "stable". The version
        // below must match exactly.
        if (!manifest.Channel.Equals(expectedChannel, StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("Package channel mismatch.");
        if (manifest.Version != expectedVersion) throw new InvalidDataException("Package version mismatch.");
        StationUpdatePackageVerifier.VerifySignature(manifestBytes, signature, publicKeyPem);
        StationUpdatePackageVerifier.VerifyPayload(zip, manifest.Files, manifest.PayloadBytes, manifest.PayloadSha256);
        return manifest;
    }

    /// <summary>Writes the manifest's files, and only those, under <paramref name="destinationDirectory"/>, checking each once written.</summary>
    public static void ExtractVerifiedPayload(string packagePath, string destinationDirectory, MonitorUpdateManifest manifest)
    {
        // The root always ends in exactly one separator. Without it, root "C:\app" would pass the
        // prefix check for a target of "C:\app2\x".
        var root = Path.GetFullPath(destinationDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        using var zip = ZipFile.OpenRead(packagePath);
        foreach (var file in manifest.Files)
        {
            var normalized = StationUpdatePackageVerifier.Normalize(file.Path);
            var target = Path.GetFullPath(Path.Combine(root, normalized));
            // GetFullPath has already collapsed any ".." segments, so a path such as "../x" falls
            // outside root and is refused before anything is written.
            if (!target.StartsWith(root, StringComparison.Ordinal)) throw new InvalidDataException("Unsafe payload path.");
            var entry = zip.GetEntry("payload/" + normalized) ?? throw new InvalidDataException("Missing payload: " + normalized);
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            // With overwrite false, an existing file makes this throw an IOException rather than
            // be replaced.
            entry.ExtractToFile(target, overwrite: false);
            using var written = File.OpenRead(target);
            // The check runs on the file as written to disk, not on the zip entry.
            StationUpdatePackageVerifier.VerifyFile(written, written.Length, file, normalized);
        }
    }
}

/// <summary>
/// The readiness handshake an updated Monitor writes to <c>--update-ready-file</c> when started with
/// <c>--update-ready-token</c>: <c>{"token":…,"version":…,"processId":…}</c>.
/// </summary>
public sealed record MonitorUpdateReadiness(string Token, string Version, int ProcessId)
{
    /// <exception cref="JsonException">The content is not a readiness handshake.</exception>
    public static bool IsValid(string content, string token, string version, int processId)
        => JsonSerializer.Deserialize<MonitorUpdateReadiness>(content, JsonSerializerOptions.Web) == new MonitorUpdateReadiness(token, version, processId);
}
