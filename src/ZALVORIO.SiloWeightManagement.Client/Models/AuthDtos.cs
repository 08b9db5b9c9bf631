namespace ZALVORIO.SiloWeightManagement.Client.Models;

/// <summary>
/// Record ToString prints Password along with Email, so this value should not be written to logs.
/// </summary>
public sealed record LoginRequest(
    string Email,
    string Password);

/// <summary>The bearer token that <c>CloudApiClient.SetAccessToken</c> takes.</summary>
public sealed record TokenResponse(
    string AccessToken);

/// <summary>The signed-in user, as <c>api/auth/me</c> returns it.</summary>
public sealed record CurrentUser(
    string Id,
    string? Email,
    string? DisplayName,
    string? PreferredLanguage);
