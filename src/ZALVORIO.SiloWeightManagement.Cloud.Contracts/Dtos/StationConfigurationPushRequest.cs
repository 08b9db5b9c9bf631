/*
 * Creates and normalizes station serials of the form ZALVORIO-XXXX-XXXX, and defines the records
 * for pushing a station's configuration and scale list, plus history correction commands.
 */
namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Dtos;

public static class StationIdentity
{
    private const string Prefix = "ZALVORIO";
    /// <summary>
    /// Thirty-two symbols with I, O, 0 and 1 left out; since 256 divides evenly by 32, each random
    /// byte maps to every symbol with equal chance.
    /// </summary>
    private const string Alphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    public static string NormalizeSerial(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return string.Empty;
        var raw = new string(value.Trim().ToUpperInvariant().Where(char.IsLetterOrDigit).ToArray());
        // Separators, spaces and case are dropped before the prefix check, so "zalvorio ab12-cd34"
        // becomes AB12CD34 and returns as ZALVORIO-AB12-CD34; any other remaining length yields an
        // empty string.
        if (raw.StartsWith(Prefix, StringComparison.Ordinal)) raw = raw[Prefix.Length..];
        if (raw.Length != 8) return string.Empty;
        return $"{Prefix}-{raw[..4]}-{raw[4..]}";
    }

    public static string CreateRandomSerial()
    {
        Span<byte> bytes = stackalloc byte[8];
        System.Security.Cryptography.RandomNumberGenerator.Fill(bytes);
        Span<char> chars = stackalloc char[8];
        for (var i = 0; i < chars.Length; i++) chars[i] = Alphabet[bytes[i] % Alphabet.Length];
        return $"{Prefix}-{new string(chars[..4])}-{new string(chars[4..])}";
    }
}

public sealed record ScaleConfigurationItem(
    int LocalScaleId,
    int? SiloId,
    Guid? SiloUid,
    string Name,
    string Location,
    string MaterialName,
    decimal CapacityKg,
    bool IsActive,
    long MetadataVersion,
    DateTime MetadataModifiedAtUtc,
    decimal JitterThresholdKg = 10m);

public sealed record StationConfigurationPushRequest(
    Guid StationUid,
    string Name,
    string Location,
    IReadOnlyList<ScaleConfigurationItem> Scales,
    bool IsCompleteSnapshot = false);

public sealed record HistoryCorrectionCommand(
    Guid EventUid,
    string Action,
    string? EventType = null,
    DateTime? StartedAtUtc = null,
    DateTime? EndedAtUtc = null,
    decimal? StartWeightKg = null,
    decimal? EndWeightKg = null,
    int Revision = 1);
