/*
 * Builds update packages as zip files in a temporary folder, each with manifest.json, a signature
 * over the exact manifest bytes and payload/ entries. It checks that the Station and Monitor
 * verifiers accept a package only when signature, contents and metadata agree. The Station and
 * Monitor factories produce consistent manifests, which a callback may then spoil one field at a
 * time. Write serializes and signs them, and each refusal is checked by its exception type.
 * Payload path normalization, Monitor payload extraction and the readiness check are covered too.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using ZALVORIO.SiloWeightManagement.Cloud.Contracts.Updates;

namespace ZALVORIO.SiloWeightManagement.Tests;

public sealed class UpdatePackageTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// A fresh 2048-bit key for each test instance; it signs packages, and its public half verifies
    /// them.
    /// </summary>
    private readonly RSA _key = RSA.Create(2048);
    /// <summary>
    /// Two payload files of 3 and 1 bytes, 4 in total, one of them in a subfolder.
    /// </summary>
    private static readonly Dictionary<string, byte[]> Payload = new() { ["app/Station.exe"] = [1, 2, 3], ["readme.txt"] = [4] };

    public void Dispose()
    {
        _key.Dispose();
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// The Station verifier takes the public key as Base64 of the PEM text, while the Monitor
    /// verifier takes the PEM itself.
    /// </summary>
    private string PublicKeyBase64 => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_key.ExportSubjectPublicKeyInfoPem()));

    /// <summary>
    /// Describes each file by path, byte length and uppercase hex SHA-256, as the manifests list
    /// them.
    /// </summary>
    private static List<StationUpdatePayloadFile> Files(Dictionary<string, byte[]> payload) => payload
        .Select(x => new StationUpdatePayloadFile { Path = x.Key, Size = x.Value.Length, Sha256 = Convert.ToHexString(SHA256.HashData(x.Value)) }).ToList();

    private static StationUpdateManifest Station(Action<StationUpdateManifest>? change = null)
    {
        var files = Files(Payload);
        // Totals come from the real payload: PayloadBytes is 4, and the hash is the verifier's own
        // aggregate.
        var manifest = new StationUpdateManifest
        {
            FormatVersion = 1, Product = StationUpdatePackageVerifier.ProductName, Version = "2.0.0", Build = 7, Platform = "win-x64",
            PayloadBytes = files.Sum(x => x.Size), PayloadSha256 = StationUpdatePackageVerifier.ComputeAggregateHash(files), Files = files,
        };
        // change runs after the totals are set, so an edit such as PayloadBytes++ (4 to 5) leaves
        // the manifest disagreeing with the payload.
        change?.Invoke(manifest);
        return manifest;
    }

    /// <summary>Writes manifest.json, signature.sig and payload/ entries; <paramref name="signer"/> defaults to the test key.</summary>
    private string Write(object manifest, Dictionary<string, byte[]>? payload = null, RSA? signer = null, string? extraEntry = null)
    {
        var path = Path.Combine(_dir, Guid.NewGuid() + ".zip");
        // Serializing with the runtime type keeps every property of the concrete manifest, and the
        // signature covers these same bytes.
        var manifestBytes = JsonSerializer.SerializeToUtf8Bytes(manifest, manifest.GetType());
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        void Add(string name, byte[] data) { using var stream = zip.CreateEntry(name).Open(); stream.Write(data); }
        Add("manifest.json", manifestBytes);
        // RSA-PSS over SHA-256, made with the test key unless another signer is given.
        Add("signature.sig", (signer ?? _key).SignData(manifestBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pss));
        foreach (var (name, data) in payload ?? Payload) Add("payload/" + name, data);
        if (extraEntry is not null) Add(extraEntry, [0]);
        return path;
    }

    [Fact]
    public void Signed_full_station_package_verifies()
    {
        // The platform is matched regardless of case: WIN-X64 accepts a win-x64 manifest.
        var manifest = StationUpdatePackageVerifier.Verify(Write(Station()), PublicKeyBase64, "WIN-X64");
        Assert.Equal("2.0.0", manifest.Version);
        Assert.Equal(["app/Station.exe", "readme.txt"], manifest.Files.Select(x => x.Path));
    }

    [Fact]
    public void Station_packages_are_refused_when_anything_is_off()
    {
        using var other = RSA.Create(2048);
        // Each line spoils one thing: readme bytes that no longer match their hash, a foreign
        // signer (CryptographicException, not InvalidDataException), an unlisted payload file,
        // another platform, another product, a wrong byte total, a path escaping the root, and
        // format 2 as Lite without base data or with no package type.
        Assert.Throws<InvalidDataException>(() => StationUpdatePackageVerifier.Verify(Write(Station(), new(Payload) { ["readme.txt"] = [5] }), PublicKeyBase64, "win-x64"));
        Assert.Throws<CryptographicException>(() => StationUpdatePackageVerifier.Verify(Write(Station(), signer: other), PublicKeyBase64, "win-x64"));
        Assert.Throws<InvalidDataException>(() => StationUpdatePackageVerifier.Verify(Write(Station(), extraEntry: "payload/extra.dll"), PublicKeyBase64, "win-x64"));
        Assert.Throws<InvalidDataException>(() => StationUpdatePackageVerifier.Verify(Write(Station()), PublicKeyBase64, "linux-x64"));
        Assert.Throws<InvalidDataException>(() => StationUpdatePackageVerifier.Verify(Write(Station(m => m.Product = "Other")), PublicKeyBase64, "win-x64"));
        Assert.Throws<InvalidDataException>(() => StationUpdatePackageVerifier.Verify(Write(Station(m => m.PayloadBytes++)), PublicKeyBase64, "win-x64"));
        Assert.Throws<InvalidDataException>(() => StationUpdatePackageVerifier.Verify(Write(Station(m => m.Files[1].Path = "app/../../evil.txt")), PublicKeyBase64, "win-x64"));
        Assert.Throws<InvalidDataException>(() => StationUpdatePackageVerifier.Verify(Write(Station(m => { m.FormatVersion = 2; m.PackageType = "Lite"; })), PublicKeyBase64, "win-x64"));
        Assert.Throws<InvalidDataException>(() => StationUpdatePackageVerifier.Verify(Write(Station(m => m.FormatVersion = 2)), PublicKeyBase64, "win-x64"));
    }

    [Fact]
    public void Lite_station_package_with_complete_metadata_verifies_and_refuses_a_replaced_deleted_path()
    {
        // A valid Lite manifest needs the base version, build and payload hash, plus base and
        // result file lists and deleted paths.
        void Lite(StationUpdateManifest m)
        {
            (m.FormatVersion, m.PackageType, m.BaseVersion, m.BaseBuild, m.BasePayloadSha256) = (2, "Lite", "1.0.0", 1, new string('A', 64));
            (m.BaseFiles, m.ResultFiles, m.DeletedPaths) = (Files(Payload), Files(Payload), ["old.dll"]);
        }
        Assert.Equal("Lite", StationUpdatePackageVerifier.Verify(Write(Station(Lite)), PublicKeyBase64, "win-x64").PackageType);
        // A path cannot be both deleted and delivered: deleting readme.txt while it is still in
        // the result is refused.
        Assert.Throws<InvalidDataException>(() => StationUpdatePackageVerifier.Verify(Write(Station(m => { Lite(m); m.DeletedPaths = ["readme.txt"]; })), PublicKeyBase64, "win-x64"));
    }

    [Theory]
    [InlineData("/app\\x.dll", "app/x.dll")]
    [InlineData("../x.dll", null)]
    [InlineData("a/..", null)]
    [InlineData(" ", null)]
    public void Payload_paths_normalize_or_are_refused(string path, string? expected)
    {
        // Leading slashes are dropped and backslashes become slashes; any ".." segment or a blank
        // path is refused.
        if (expected is null) Assert.Throws<InvalidDataException>(() => StationUpdatePackageVerifier.Normalize(path));
        else Assert.Equal(expected, StationUpdatePackageVerifier.Normalize(path));
    }

    private static MonitorUpdateManifest Monitor(string product = MonitorUpdatePackageVerifier.ProductName)
    {
        var files = Files(Payload);
        return new MonitorUpdateManifest
        {
            Product = product, Channel = "stable", Version = "2.0.0", Build = 7,
            PayloadBytes = files.Sum(x => x.Size), PayloadSha256 = StationUpdatePackageVerifier.ComputeAggregateHash(files), Files = files,
        };
    }

    [Fact]
    public void Monitor_packages_check_product_channel_and_version_and_extract_only_their_files()
    {
        var pem = _key.ExportSubjectPublicKeyInfoPem();
        var package = Write(Monitor());
        // The channel is matched regardless of case ("Stable" against "stable"), and the version
        // must match exactly.
        var manifest = MonitorUpdatePackageVerifier.Verify(package, pem, "Stable", "2.0.0");
        Assert.Throws<InvalidDataException>(() => MonitorUpdatePackageVerifier.Verify(package, pem, "beta", "2.0.0"));
        Assert.Throws<InvalidDataException>(() => MonitorUpdatePackageVerifier.Verify(package, pem, "stable", "2.0.1"));
        // A package naming the Station product is refused by the Monitor verifier.
        Assert.Throws<InvalidDataException>(() => MonitorUpdatePackageVerifier.Verify(Write(Monitor("ZALVORIO.SiloWeightManagement.Station")), pem, "stable", "2.0.0"));

        var target = Path.Combine(_dir, "out");
        // With readme.txt dropped from the manifest, only app/Station.exe is extracted, though the
        // zip still holds both.
        manifest.Files.RemoveAt(1);
        MonitorUpdatePackageVerifier.ExtractVerifiedPayload(package, target, manifest);
        Assert.Equal([Path.Combine(target, "app", "Station.exe")], Directory.GetFiles(target, "*", SearchOption.AllDirectories));
        Assert.Equal([1, 2, 3], File.ReadAllBytes(Path.Combine(target, "app", "Station.exe")));

        // A wrong hash is caught during extraction into a fresh folder.
        manifest.Files[0].Sha256 = new string('0', 64);
        Assert.Throws<InvalidDataException>(() => MonitorUpdatePackageVerifier.ExtractVerifiedPayload(package, Path.Combine(_dir, "bad"), manifest));
        // Extracting again into the already populated target throws an IOException.
        Assert.Throws<IOException>(() => MonitorUpdatePackageVerifier.ExtractVerifiedPayload(package, target, Monitor()));
    }

    /// <summary>
    /// The readiness content counts only if token, version and process id all equal the expected
    /// ones.
    /// </summary>
    [Theory]
    [InlineData("""{"token":"t","version":"2.0.0","processId":42}""", true)]
    [InlineData("""{"token":"x","version":"2.0.0","processId":42}""", false)]
    [InlineData("""{"token":"t","version":"1.0.0","processId":42}""", false)]
    [InlineData("""{"token":"t","version":"2.0.0","processId":43}""", false)]
    public void Monitor_readiness_needs_token_version_and_pid(string content, bool valid)
        => Assert.Equal(valid, MonitorUpdateReadiness.IsValid(content, "t", "2.0.0", 42));

    /// <summary>
    /// Truncated JSON does not yield false; the parse error escapes as a JsonException.
    /// </summary>
    [Fact]
    public void Partial_readiness_handshake_throws_json_exception()
        => Assert.ThrowsAny<JsonException>(() => MonitorUpdateReadiness.IsValid("""{"token":"t","vers""", "t", "2.0.0", 42));
}
