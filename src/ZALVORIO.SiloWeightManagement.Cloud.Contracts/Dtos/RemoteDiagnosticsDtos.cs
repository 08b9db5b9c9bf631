/*
 * Defines the remote command types a request may name, the rules for moving a command between
 * states and for offering it to a claimant, and the records for creating, fetching, acknowledging
 * and completing commands. Types and states are plain strings, so they are compared exactly, with
 * case mattering.
 */
namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Dtos;

public static class RemoteCommandTypes
{
    public const string RestartApp = "RestartApp";
    public const string RestartWindows = "RestartWindows";
    public const string CaptureScreenshot = "CaptureScreenshot";
    public const string GenerateDiagnostics = "GenerateDiagnostics";
    public const string ResetHistory = "ResetHistory";
    public const string PurgeLocalHistory = "PurgeLocalHistory";
    public const string RebuildHistoryFromZero = "RebuildHistoryFromZero";
    public const string DeleteHistoryEvent = "DeleteHistoryEvent";
    public const string CorrectHistoryEvent = "CorrectHistoryEvent";

    /// <summary>
    /// The ordinal comparer makes membership case-sensitive, so a type that differs from one of
    /// these constants only in case is not in the set.
    /// </summary>
    public static readonly IReadOnlySet<string> Allowed = new HashSet<string>(StringComparer.Ordinal)
    {
        RestartApp,
        RestartWindows,
        CaptureScreenshot,
        GenerateDiagnostics,
        ResetHistory,
        PurgeLocalHistory,
        RebuildHistoryFromZero,
        DeleteHistoryEvent,
        CorrectHistoryEvent,
    };
}

/// <summary>Shared lifecycle rules for remote command progress and claiming.</summary>
public static class RemoteCommandRules
{
    /// <summary>
    /// A state may repeat itself, so a second ack with the same state passes. Accepted cannot jump
    /// straight to Succeeded, and any move from another state, such as Succeeded or Failed, returns
    /// false.
    /// </summary>
    public static bool CanTransition(string current, string next)
        => (current, next) switch
        {
            ("Accepted", "Accepted" or "Running" or "Failed") => true,
            ("Running", "Running" or "Succeeded" or "Failed") => true,
            _ => false,
        };

    // A command is claimable while it is still owed AND not expired. Pending is trivially
    // claimable; Accepted only after its lease has lapsed (crash recovery). A Running/terminal command is
    // never re-offered.
    public static bool IsClaimable(string status, DateTime expiresAtUtc, DateTime? leaseExpiresAtUtc, DateTime nowUtc)
        => expiresAtUtc > nowUtc &&
           status switch
           {
               RemoteCommandStatuses.Pending => true,
               RemoteCommandStatuses.Accepted => leaseExpiresAtUtc < nowUtc,
               _ => false,
           };
}

public sealed record CreateRemoteCommandRequest(
    string CommandType,
    string? InstallationUid = null,
    Guid? StationUid = null);

public sealed record CreateRemoteCommandResponse(
    Guid CommandUid,
    string Status,
    DateTime ExpiresAtUtc);

public sealed record PendingRemoteCommandResponse(
    Guid CommandUid,
    string CommandType,
    DateTime RequestedAtUtc,
    DateTime ExpiresAtUtc,
    string? Parameters = null);

/// <summary>Body for POST .../{command_uid}/ack.</summary>
public sealed record AckRemoteCommandRequest(string State); // Accepted|Running|Succeeded|Failed

public sealed record AckRemoteCommandResponse(string? Status);

public sealed record CompleteRemoteCommandRequest(
    int ExitCode,
    string? RemoteLogPath = null,
    string? Error = null);

public sealed record CompleteRemoteCommandResponse(string? Status);
