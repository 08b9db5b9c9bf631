/*
 * Checks a signed Station update zip package and returns its manifest. Verify reads manifest.json
 * and signature.sig, then checks product, format version and platform. It then checks the RSA-PSS
 * SHA-256 signature over the raw manifest bytes, the size and hash of each file under payload/,
 * that no extra entries exist, the total byte count and the aggregate hash, and last the Lite
 * metadata. Every failed check throws, so a returned manifest has passed them all. Normalize and
 * ComputeAggregateHash are public helpers that these checks share.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.IO.Compression;

namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Updates;

public sealed class StationUpdateManifest
{
    public int FormatVersion { get; set; }
    public string Product { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public int Build { get; set; }
    public string? MinimumVersion { get; set; }
    public string Platform { get; set; } = string.Empty;
    public DateTimeOffset CreatedAtUtc { get; set; }
    public long PayloadBytes { get; set; }
    public string PayloadSha256 { get; set; } = string.Empty;
    /// <summary>
    /// Each entry must exist in the archive as "payload/" plus its normalized path, with a matching
    /// length and hash.
    /// </summary>
    public List<StationUpdatePayloadFile> Files { get; set; } = [];

    /// <summary>
    /// Package format 2 distinguishes a Lite package from a full base package.
    /// Older format 1 packages are full Station packages by definition.
    /// </summary>
    public string PackageType { get; set; } = "Full";

    /// <summary>The exact installed Station base required by a Lite package.</summary>
    public string? BaseVersion { get; set; }
    public int? BaseBuild { get; set; }
    public string? BasePayloadSha256 { get; set; }
    /// <summary>
    /// BaseFiles and ResultFiles are checked only for unique paths, non-negative sizes and
    /// 64-character hashes, not against archive contents.
    /// </summary>
    public List<StationUpdatePayloadFile> BaseFiles { get; set; } = [];
    public List<StationUpdatePayloadFile> ResultFiles { get; set; } = [];
    /// <summary>
    /// For a Lite package, no path here may also appear in Files.
    /// </summary>
    public List<string> DeletedPaths { get; set; } = [];
}

public sealed class StationUpdatePayloadFile
{
    public string Path { get; set; } = string.Empty;
    public long Size { get; set; }
    public string Sha256 { get; set; } = string.Empty;
}

public static class StationUpdatePackageVerifier
{
    public const string ProductName = "ZALVORIO.SiloWeightManagement.Station";
    /// <summary>
    /// Binds manifest properties regardless of casing, so "formatVersion" and "FormatVersion" both
    /// fill FormatVersion.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    /// <summary>
    /// publicKeyBase64 is Base64 of UTF-8 PEM text and is decoded before import.
    /// </summary>
    public static StationUpdateManifest Verify(string packagePath, string publicKeyBase64, string expectedPlatform)
    {
        using var zip = ZipFile.OpenRead(packagePath);
        var (manifest, manifestBytes, signature) = ReadManifest<StationUpdateManifest>(zip);

        // Format 1 and 2 both pass here, and ValidateLiteMetadata later ties format 2 to Lite
        // packages only.
        if (manifest.FormatVersion is < 1 or > 2 || manifest.Product != ProductName)
            throw new InvalidDataException("Package product/format mismatch.");
        if (!manifest.Platform.Equals(expectedPlatform, StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("Package platform mismatch.");

        // The signature covers the manifest bytes exactly as stored in the archive, not a
        // re-serialized form.
        VerifySignature(manifestBytes, signature, Encoding.UTF8.GetString(Convert.FromBase64String(publicKeyBase64)));
        VerifyPayload(zip, manifest.Files, manifest.PayloadBytes, manifest.PayloadSha256);

        ValidateLiteMetadata(manifest);

        return manifest;
    }

    internal static (T Manifest, byte[] ManifestBytes, byte[] Signature) ReadManifest<T>(ZipArchive zip)
    {
        // The entry count is capped before any content is read.
        if (zip.Entries.Count > 2500) throw new InvalidDataException("Package contains too many entries.");

        var manifestEntry = zip.GetEntry("manifest.json") ?? throw new InvalidDataException("manifest.json is missing.");
        var signatureEntry = zip.GetEntry("signature.sig") ?? throw new InvalidDataException("signature.sig is missing.");
        var manifestBytes = Read(manifestEntry);
        var signature = Read(signatureEntry);
        // A manifest whose JSON is the literal null deserializes to null and is rejected.
        var manifest = JsonSerializer.Deserialize<T>(manifestBytes, JsonOptions)
            ?? throw new InvalidDataException("Invalid manifest.");
        return (manifest, manifestBytes, signature);
    }

    internal static void VerifySignature(byte[] manifestBytes, byte[] signature, string publicKeyPem)
    {
        using var rsa = RSA.Create();
        rsa.ImportFromPem(publicKeyPem);
        // A bad signature throws CryptographicException rather than InvalidDataException, so
        // callers must handle both.
        if (!rsa.VerifyData(manifestBytes, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pss))
            throw new CryptographicException("Invalid update signature.");
    }

    internal static void VerifyPayload(ZipArchive zip, List<StationUpdatePayloadFile> files, long payloadBytes, string payloadSha256)
    {
        // Seeded with the two metadata names, and every listed payload entry is added, so any
        // other file in the archive fails the check below.
        var expectedEntries = new HashSet<string>(StringComparer.Ordinal) { "manifest.json", "signature.sig" };
        var normalizedPaths = new HashSet<string>(StringComparer.Ordinal);
        foreach (var file in files)
        {
            var normalized = Normalize(file.Path);
            // Duplicates are detected after normalization, so "a\\b" and "/a/b" collide.
            if (!normalizedPaths.Add(normalized)) throw new InvalidDataException("Duplicate payload file: " + normalized);
            var entryName = "payload/" + normalized;
            expectedEntries.Add(entryName);
            var entry = zip.GetEntry(entryName) ?? throw new InvalidDataException("Missing payload: " + normalized);
            using var stream = entry.Open();
            VerifyFile(stream, entry.Length, file, normalized);
        }

        // Directory entries are skipped, and backslashes are converted so that entries stored with
        // '\' still match.
        foreach (var entry in zip.Entries.Where(x => !x.FullName.EndsWith('/')))
        {
            var name = entry.FullName.Replace('\\', '/');
            if (!expectedEntries.Contains(name)) throw new InvalidDataException("Unexpected package entry: " + name);
        }
        // Each declared Size has already matched its entry length, so this compares the real
        // payload total with PayloadBytes.
        if (files.Sum(x => x.Size) != payloadBytes) throw new InvalidDataException("Payload byte count mismatch.");
        if (!ComputeAggregateHash(files).Equals(payloadSha256, StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("Aggregate payload hash mismatch.");
    }

    internal static void VerifyFile(Stream stream, long length, StationUpdatePayloadFile file, string normalized)
    {
        // The whole stream is hashed, giving uppercase hex that matches lowercase manifest hashes
        // through the case-insensitive comparison.
        var hash = Convert.ToHexString(SHA256.HashData(stream));
        if (length != file.Size || !hash.Equals(file.Sha256, StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("Payload verification failed: " + normalized);
    }

    private static void ValidateLiteMetadata(StationUpdateManifest manifest)
    {
        // Any type other than "Lite" (default "Full") must use format 1.
        if (!string.Equals(manifest.PackageType, "Lite", StringComparison.OrdinalIgnoreCase))
        {
            if (manifest.FormatVersion != 1) throw new InvalidDataException("Only Lite packages may use format version 2.");
            return;
        }
        // Lite needs format 2, base version, build and hash, and non-empty base and result lists;
        // DeletedPaths may be empty.
        if (manifest.FormatVersion != 2 || string.IsNullOrWhiteSpace(manifest.BaseVersion) ||
            manifest.BaseBuild is null || string.IsNullOrWhiteSpace(manifest.BasePayloadSha256) ||
            manifest.BaseFiles == null || manifest.ResultFiles == null || manifest.DeletedPaths == null ||
            manifest.BaseFiles.Count == 0 || manifest.ResultFiles.Count == 0)
            throw new InvalidDataException("Lite package base/result metadata is incomplete.");
        ValidateMetadataPaths(manifest.BaseFiles, "base");
        ValidateMetadataPaths(manifest.ResultFiles, "result");
        // Case-insensitive, so "A.dll" and "a.dll" count as duplicates, and the overlap test below
        // also ignores case.
        var deleted = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var path in manifest.DeletedPaths)
            if (!deleted.Add(Normalize(path))) throw new InvalidDataException("Duplicate deleted path: " + path);
        if (manifest.Files.Any(x => deleted.Contains(Normalize(x.Path))))
            throw new InvalidDataException("A Lite path cannot be both replaced and deleted.");
    }

    private static void ValidateMetadataPaths(IEnumerable<StationUpdatePayloadFile> files, string label)
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var file in files)
        {
            // Only the length of the hash is checked (64 hex characters for SHA-256), and
            // Normalize throws on a rejected path.
            if (!seen.Add(Normalize(file.Path)) || file.Size < 0 || file.Sha256.Length != 64)
                throw new InvalidDataException("Invalid or duplicate " + label + " file metadata: " + file.Path);
        }
    }

    public static string Normalize(string path)
    {
        // Example: "\\bin\\app.dll" becomes "bin/app.dll", while "a/../b" contains "../" and
        // throws.
        var normalized = (path ?? string.Empty).Replace('\\', '/').TrimStart('/');
        if (string.IsNullOrWhiteSpace(normalized) ||
            normalized.Contains("../", StringComparison.Ordinal) ||
            normalized.Contains("/..", StringComparison.Ordinal))
            throw new InvalidDataException("Unsafe payload path.");
        return normalized;
    }

    public static string ComputeAggregateHash(IEnumerable<StationUpdatePayloadFile> files)
    {
        var builder = new StringBuilder();
        // Example: a file bin/a.dll of size 10 adds the line "bin/a.dll|10|" plus its hash and a
        // newline, and lines are sorted ordinally by path before the SHA-256 of the joined text is
        // taken.
        foreach (var file in files.OrderBy(x => x.Path.Replace('\\', '/'), StringComparer.Ordinal))
            builder.Append(file.Path.Replace('\\', '/')).Append('|').Append(file.Size).Append('|').Append(file.Sha256).Append('\n');
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(builder.ToString())));
    }

    private static byte[] Read(ZipArchiveEntry entry)
    {
        // Buffers the entire entry in memory.
        using var stream = entry.Open();
        using var ms = new MemoryStream();
        stream.CopyTo(ms);
        return ms.ToArray();
    }
}
