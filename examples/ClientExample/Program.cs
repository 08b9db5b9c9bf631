// Runs CloudApiClient the way the Monitor does: <cloud url> <email> <password> [current Monitor version] [channel]
using ZALVORIO.SiloWeightManagement.Client.Services;

// Accepts three to five arguments: URL, email and password are required, while version and channel
// are optional; any other count prints usage and exits with code 2.
if (args.Length is < 3 or > 5)
{
    Console.Error.WriteLine("usage: ClientExample <cloud-url> <email> <password> [current-version] [channel]");
    return 2;
}

var client = new CloudApiClient(args[0]);
// The token returned by login is stored on the client before any other call is made.
client.SetAccessToken((await client.LoginAsync(args[1], args[2])).AccessToken);
var user = await client.GetCurrentUserAsync();
Console.WriteLine($"Signed in as {user.DisplayName} <{user.Email}>");

var dashboard = await client.GetDashboardAsync();
Console.WriteLine("Dashboard:");
foreach (var scale in dashboard)
{
    // Calculate can return null, which is printed as "fill unknown" instead of a percentage.
    var fill = FillPercentagePolicy.Calculate(scale.CurrentWeightKg, scale.EffectiveCapacityKg);
    // The silo name falls back to EffectiveName when it is null, and a missing weight prints as a
    // dash.
    Console.WriteLine($"  {scale.RegionSite} / {scale.SiloName ?? scale.EffectiveName}: {scale.CurrentWeightKg?.ToString("N0") ?? "—"} of {scale.EffectiveCapacityKg:N0} kg, " +
                      $"{(fill is null ? "fill unknown" : $"{fill:0.#} %")}, {scale.ConnectionState}");
}
// Aggregates every scale's weight and capacity pair into one weighted fill; IsPartial is set when
// CalculatedSiloCount is below TotalSiloCount.
var total = FillPercentagePolicy.Aggregate(dashboard.Select(x => (x.CurrentWeightKg, x.EffectiveCapacityKg)));
Console.WriteLine($"Weighted fill: {(total.FillPercent is null ? "unknown" : $"{total.FillPercent:0.#} %")} " +
                  $"({total.CalculatedSiloCount} of {total.TotalSiloCount} silos{(total.IsPartial ? ", partial" : "")})");

Console.WriteLine("Active alerts:");
foreach (var alert in await client.GetActiveAlertsAsync())
    Console.WriteLine($"  [{alert.Severity}] {alert.Title} ({alert.Plant} / {alert.Unit} / {alert.Silo})");

// The window covers the last seven days in UTC; UtcNow is read twice, so the end lies a moment
// after start plus seven days.
var history = await client.GetHistoryAsync(DateTime.UtcNow.AddDays(-7), DateTime.UtcNow);
Console.WriteLine($"Last seven days: {history.Count} events");
foreach (var item in history.Events)
    Console.WriteLine($"  {item.StartedAtUtc:yyyy-MM-dd HH:mm} {item.AssetName} {item.EventType} {item.ChangeText}");

// Without the optional arguments, version "1.0.0" is checked on channel "stable".
var currentVersion = args.Length > 3 ? args[3] : "1.0.0";
var offer = await client.GetMonitorUpdateAsync(currentVersion, args.Length > 4 ? args[4] : "stable");
// A null offer means no update, and the run ends with code 0.
if (offer is null)
{
    Console.WriteLine($"Monitor {currentVersion} is up to date.");
    return 0;
}
// The "N" GUID gives each download a unique temp file name without hyphens.
var destination = Path.Combine(Path.GetTempPath(), $"monitor-{offer.Version}-{Guid.NewGuid():N}.zip");
Console.WriteLine($"Monitor update {offer.Version}+{offer.Build} ({offer.PackageSizeBytes:N0} bytes), downloading to {destination}");
await client.DownloadMonitorUpdateAsync(offer.DownloadUrl, destination, new ConsoleProgress());
// Prints the file's SHA-256 as uppercase hex next to the offer's hash, so the two can be compared
// by eye.
Console.WriteLine($"Downloaded; SHA-256 {Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(File.ReadAllBytes(destination)))} (offer {offer.PackageSha256})");
return 0;

/// <summary>Prints download progress in quarters, on the downloading thread.</summary>
internal sealed class ConsoleProgress : IProgress<double>
{
    /// <summary>
    /// Starting at -1 means a first report of 0 still prints "0 %".
    /// </summary>
    private int _shown = -1;

    public void Report(double value)
    {
        // Truncation maps 0.6 to quarter 2 (50 %) and 1.0 to quarter 4 (100 %).
        var quarter = (int)(value * 4);
        // Repeated or lower quarters are skipped, so each step prints at most once, in rising
        // order.
        if (quarter <= _shown) return;
        _shown = quarter;
        Console.WriteLine($"  {quarter * 25} %");
    }
}
