// Stand-in for the maker's release pipeline, which is not in this repository: packs a folder into a
// Monitor update package (manifest.json, signature.sig, payload/<path>) signed with the development
// private key beside this file, whose public half is the updater's MonitorUpdateTrust.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using ZALVORIO.SiloWeightManagement.Cloud.Contracts.Updates;

// Packs the folder into a zip whose manifest lists every file's forward-slash path, size and
// SHA-256 in ordinal order, and signs the serialized manifest bytes with RSA-PSS SHA-256 using an
// embedded PEM key; a wrong argument count returns 2.
if (args.Length != 5)
{
    Console.Error.WriteLine("usage: ReleaseSigning <folder> <version> <build> <channel> <output.zip>");
    return 2;
}
using var key = MonitorReleasePackager.DevelopmentKey();
MonitorReleasePackager.Pack(args[0], args[1], int.Parse(args[2]), args[3], args[4], key);
Console.WriteLine($"Packed {args[4]}");
return 0;

public static class MonitorReleasePackager
{
    public static RSA DevelopmentKey()
    {
        using var stream = typeof(MonitorReleasePackager).Assembly.GetManifestResourceStream("development-signing-key.pem")!;
        var key = RSA.Create();
        key.ImportFromPem(new StreamReader(stream).ReadToEnd());
        return key;
    }

    public static void Pack(string folder, string version, int build, string channel, string output, RSA key)
    {
        var root = Path.GetFullPath(folder);
        var files = Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories)
            .Select(path => (Path: path, Name: Path.GetRelativePath(root, path).Replace('\\', '/')))
            .OrderBy(x => x.Name, StringComparer.Ordinal)
            .ToList();
        var payload = files.Select(x => new StationUpdatePayloadFile
        {
            Path = x.Name,
            Size = new FileInfo(x.Path).Length,
            Sha256 = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(x.Path))),
        }).ToList();
        var manifest = new MonitorUpdateManifest
        {
            Product = MonitorUpdatePackageVerifier.ProductName,
            Channel = channel,
            Version = version,
            Build = build,
            PayloadBytes = payload.Sum(x => x.Size),
            PayloadSha256 = StationUpdatePackageVerifier.ComputeAggregateHash(payload),
            Files = payload,
        };
        var manifestBytes = JsonSerializer.SerializeToUtf8Bytes(manifest);
        using var zip = ZipFile.Open(output, ZipArchiveMode.Create);
        using (var stream = zip.CreateEntry("manifest.json").Open()) stream.Write(manifestBytes);
        using (var stream = zip.CreateEntry("signature.sig").Open())
            stream.Write(key.SignData(manifestBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pss));
        foreach (var file in files) zip.CreateEntryFromFile(file.Path, "payload/" + file.Name);
    }
}
