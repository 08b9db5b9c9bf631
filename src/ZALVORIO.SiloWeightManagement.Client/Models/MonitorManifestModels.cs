/*
 * Holds one offered release as an immutable record with its version, build, channel, minimum
 * versions, bilingual notes, package size and hash, and download links.
 */
using System.Text.Json.Serialization;

namespace ZALVORIO.SiloWeightManagement.Client.Models;

/// <summary>
/// As a positional record, two offers are equal only when every field matches by value.
/// </summary>
public sealed record MonitorReleaseOffer(
    Guid ReleaseUid,
    string Version,
    int Build,
    string Channel,
    bool Mandatory,
    string MinimumVersion,
    string MinimumIncrementalVersion,
    string? ReleaseNotesArabic,
    string? ReleaseNotesEnglish,
    long PackageSizeBytes,
    string PackageSha256,
    string DownloadUrl,
    string InstallerUrl,
    DateTimeOffset PublishedAtUtc);
