/*
 * Drives CloudApiClient over real HTTP against CloudApiStandIn, which is started on a loopback
 * port chosen by the OS, and checks the status codes, normalised inputs and seeded values the
 * client gets back. xUnit builds a new instance for each test and calls InitializeAsync before it
 * and DisposeAsync after it. Each test therefore gets its own scratch directory, its own server
 * and a client signed in as the operator account, so edits made in one test do not reach another.
 * A few tests call FillPercentagePolicy directly with no server. The last test builds signed
 * monitor packages with MonitorReleasePackager and follows one from offer through download to
 * verification.
 */
using System.Net;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using ZALVORIO.SiloWeightManagement.Client.Models;
using ZALVORIO.SiloWeightManagement.Client.Services;
using ZALVORIO.SiloWeightManagement.Cloud.Contracts.Dtos;
using ZALVORIO.SiloWeightManagement.Cloud.Contracts.Updates;

namespace ZALVORIO.SiloWeightManagement.Tests;

/// <summary>CloudApiClient against a fresh cloud API stand-in on a free loopback port for each test.</summary>
public sealed class CloudApiClientTests : IAsyncLifetime
{
    /// <summary>
    /// Set when the instance is constructed, so each test gets a distinct temporary directory, and
    /// DisposeAsync deletes it recursively.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
    private WebApplication _app = null!;
    private CloudApiClient _client = null!;
    /// <summary>
    /// Passed to the server as MonitorPackages. The monitor update test writes its zips here after
    /// the server has started and still expects them to be offered.
    /// </summary>
    private string Packages => Path.Combine(_dir, "packages");

    public async Task InitializeAsync()
    {
        // Created before the server starts, so the folder exists whatever the server does with it
        // at startup.
        Directory.CreateDirectory(Packages);
        // Port 0 lets the OS pick a free port; the address actually bound is then read back
        // through _app.Urls.
        _app = CloudApiStandIn.Create(["--urls", "http://127.0.0.1:0", "--MonitorPackages", Packages]);
        await _app.StartAsync();
        // Most tests act through this operator client, and the installer and customer calls rely
        // on that account's access.
        _client = await SignInAsync("operator@zalvorio.example", "silo-demo-1");
    }

    public async Task DisposeAsync()
    {
        // The app is disposed first because it was given the packages folder inside the directory
        // that is deleted next.
        await _app.DisposeAsync();
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Each call makes a new client on the server's address and stores the returned access token on
    /// it, so every later call it makes is authenticated. A bad login throws from LoginAsync, as
    /// the sign-in test shows.
    /// </summary>
    private async Task<CloudApiClient> SignInAsync(string email, string password)
    {
        var client = new CloudApiClient(_app.Urls.First());
        client.SetAccessToken((await client.LoginAsync(email, password)).AccessToken);
        return client;
    }

    /// <summary>
    /// Passes only if the call throws HttpRequestException carrying exactly this status; no
    /// exception, or any other exception type, fails the test.
    /// </summary>
    private static async Task Refused(HttpStatusCode status, Func<Task> call)
        => Assert.Equal(status, (await Assert.ThrowsAsync<HttpRequestException>(call)).StatusCode);

    [Fact]
    public async Task Sign_in_gives_a_token_for_the_current_user()
    {
        var client = new CloudApiClient(_app.Urls.First());
        // A client that has no token set is refused with 401.
        await Refused(HttpStatusCode.Unauthorized, () => client.GetCurrentUserAsync());
        Assert.Equal("INVALID_LOGIN", (await Assert.ThrowsAsync<UnauthorizedAccessException>(() => client.LoginAsync("viewer@zalvorio.example", "wrong"))).Message);
        // The e-mail is given with spaces around it and a capital letter, yet login succeeds, and
        // the next assertion expects the address back trimmed and in lower case.
        client.SetAccessToken((await client.LoginAsync("  Viewer@zalvorio.example ", "silo-demo-2")).AccessToken);
        var me = await client.GetCurrentUserAsync();
        Assert.Equal(("user-2", "viewer@zalvorio.example"), (me.Id, me.Email));
        // A token the server never issued is refused with 401 on the dashboard too, not only on
        // the current-user call.
        client.SetAccessToken("forged");
        await Refused(HttpStatusCode.Unauthorized, () => client.GetDashboardAsync());
    }

    [Fact]
    public async Task Dashboard_has_a_row_per_scale_of_the_claimed_stations()
    {
        var rows = await _client.GetDashboardAsync();
        // Rows come back ordered by CloudScaleId.
        Assert.Equal([1, 2], rows.Select(x => x.CloudScaleId));
        var first = rows[0];
        Assert.Equal(("Silo 1", 12000m, "Connected", 60m, "North Plant • Mill A"), (first.SiloName, first.CurrentWeightKg, first.ConnectionState, first.FillPercent, first.RegionSite));
        // EffectiveName falls back to the silo name when Name is null; the second row's
        // FillPercent is 0.
        Assert.Equal(("Scale 1", "Silo 1", 0m), (first.EffectiveName, (first with { Name = null }).EffectiveName, rows[1].FillPercent));
        // 12000 kg of 20000 kg gives 60 percent. 30000 kg is clamped to 100 rather than 150, and
        // with both capacities at zero the row shows 0, where Calculate gives null.
        Assert.Equal((20000m, 100m, 0m), (first.EffectiveCapacityKg, (first with { CurrentWeightKg = 30000 }).FillPercent, (first with { SiloCapacityKg = 0, CapacityKg = 0 }).FillPercent));
        // Of the two rows only the first counts, so the totals are 12000 of 20000, which is 60
        // percent. In these results the fourth value is the number of rows counted, the fifth the
        // number given, and the sixth is true because one row was left out.
        Assert.Equal(new WeightedFillResult(12000, 20000, 60, 1, 2, true), FillPercentagePolicy.Aggregate(rows.Select(x => (x.CurrentWeightKg, x.EffectiveCapacityKg))));
    }

    [Theory]
    [InlineData(50, 200, 25)]
    [InlineData(300, 200, 100)]
    [InlineData(-5, 200, 0)]
    [InlineData(null, 200, null)]
    [InlineData(5, 0, null)]
    public void Fill_percent_is_clamped_and_unknown_without_weight_or_capacity(int? weight, int capacity, int? expected)
        => Assert.Equal((decimal?)expected, FillPercentagePolicy.Calculate((decimal?)weight, (decimal)capacity));

    [Fact]
    public void Weighted_fill_counts_only_silos_with_weight_and_capacity()
    {
        // Both pairs count: 150 of 200 gives 75, and the flag is false because nothing was
        // skipped.
        Assert.Equal(new WeightedFillResult(150, 200, 75, 2, 2, false), FillPercentagePolicy.Aggregate([(100m, 100m), (50m, 100m)]));
        // A null weight and a zero capacity each drop their pair, which leaves no percentage, 0
        // counted of 2, and the flag set.
        Assert.Equal(new WeightedFillResult(0, 0, null, 0, 2, true), FillPercentagePolicy.Aggregate([(null, 100m), (5m, 0m)]));
    }

    [Fact]
    public async Task Account_structure_shows_created_and_updated_plants_units_and_silos()
    {
        // With customerId 1 the new plant appears under customer 1, whose name the later assertion
        // expects to be Acme Feeds.
        await _client.CreateRegionAsync("East Plant", "Zone 3", null, customerId: 1);
        var region = (await _client.GetAccountStructureAsync(1)).Regions.Single(x => x.Name == "East Plant");
        await _client.UpdateRegionAsync(region.Id, "East Plant 2", "Zone 3", "new", false);
        await _client.CreateSiteAsync(region.Id, "Mill C", null, null);
        var site = (await _client.GetAccountStructureAsync(1)).Regions.Single(x => x.Id == region.Id).Sites.Single();
        await _client.UpdateSiteAsync(site.Id, "Mill C2", "Hall 3", null, true);
        await _client.CreateSiloAsync(site.Id, "Silo X", "Oats", 5000, null, null);
        await _client.CreateSiloAsync(site.Id, 3, "Silo Y", "Barley", 10000, null, null);
        var silo = (await _client.GetAccountStructureAsync(1)).Regions.Single(x => x.Id == region.Id).Sites.Single().Silos.Single(x => x.Name == "Silo X");
        await _client.UpdateSiloAsync(silo.Id, "Silo X2", "Oats", 6000, "West", null, true);

        var updated = (await _client.GetAccountStructureAsync(1)).Regions.Single(x => x.Id == region.Id);
        Assert.Equal(("East Plant 2", false, "Acme Feeds", "Mill C2"), (updated.Name, updated.IsActive, updated.CustomerName, updated.Sites.Single().Name));
        // Silo Y, created through the overload with the extra 3, is expected to have one assigned
        // scale, and Silo X none.
        Assert.Equal([("Silo X2", 6000m, 0), ("Silo Y", 10000m, 1)], updated.Sites.Single().Silos.Select(x => (x.Name, x.CapacityKg, x.AssignedScaleCount)));
        // Without a customer id the structure also holds River Plant; the customer 1 view leaves
        // it out.
        Assert.Contains((await _client.GetAccountStructureAsync()).Regions, x => x.Name == "River Plant");
        Assert.DoesNotContain((await _client.GetAccountStructureAsync(1)).Regions, x => x.Name == "River Plant");
        // A whitespace-only name is rejected with 400; unknown silo and customer ids give 404.
        await Refused(HttpStatusCode.BadRequest, () => _client.CreateRegionAsync(" ", null, null));
        await Refused(HttpStatusCode.NotFound, () => _client.UpdateSiloAsync(99, "Silo", null, 1, null, null, true));
        await Refused(HttpStatusCode.NotFound, () => _client.GetAccountStructureAsync(99));

        // Entity type names are accepted in singular form and in any case. A missing photo comes
        // back as null, not as an error.
        Assert.NotEmpty((await _client.GetEntityPhotoAsync("unit", 1))!);
        Assert.NotEmpty((await _client.GetEntityPhotoAsync("Silo", 1))!);
        Assert.NotEmpty((await _client.GetEntityPhotoAsync("plant", 1))!);
        Assert.Null(await _client.GetEntityPhotoAsync("silo", 2));
        Assert.Null(await _client.GetEntityPhotoAsync("plant", 2));
    }

    [Fact]
    public async Task Profile_password_and_installer_changes_take_effect()
    {
        var profile = await _client.UpdateProfileAsync("Ops", "ops@zalvorio.example", "ar");
        Assert.Equal(new CurrentUser(profile.Id, "ops@zalvorio.example", "Ops", "ar"), await _client.GetCurrentUserAsync());
        // An e-mail address that another user already has is refused with 409.
        await Refused(HttpStatusCode.Conflict, () => _client.UpdateProfileAsync("Ops", "viewer@zalvorio.example", "ar"));
        // A wrong current password gives 400, not 401.
        await Refused(HttpStatusCode.BadRequest, () => _client.ChangePasswordAsync("wrong", "new-secret-9"));
        await _client.ChangePasswordAsync("silo-demo-1", "new-secret-9");
        // The changed password signs in at once and the old one fails. The operator's e-mail was
        // already changed above, so the new address is used.
        await SignInAsync("ops@zalvorio.example", "new-secret-9");
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => _client.LoginAsync("ops@zalvorio.example", "silo-demo-1"));
        Assert.Equal("Acme Installers", (await _client.UpdateInstallerAsync("Acme Installers")).Name);
        Assert.Equal("Acme Installers", (await _client.GetInstallerAsync()).Name);
    }

    [Fact]
    public async Task Installer_customers_gain_plants_and_their_counts()
    {
        // The name is trimmed before it is stored, as the lookup for "Beta Grain" shows.
        await _client.CreateInstallerCustomerAsync(" Beta Grain ");
        // Assert.Single requires the seeded data to hold exactly one unassigned plant.
        var plant = Assert.Single(await _client.GetUnassignedPlantsAsync());
        var beta = (await _client.GetInstallerCustomersAsync()).Single(x => x.Name == "Beta Grain");
        Assert.Equal((0, 0), (beta.PlantCount, beta.UnitCount));
        await _client.AssignPlantToCustomerAsync(beta.Id, plant.Id);
        Assert.Empty(await _client.GetUnassignedPlantsAsync());
        var counts = (await _client.GetInstallerCustomersAsync()).Select(x => (x.Name, x.PlantCount, x.UnitCount, x.LoggerCount, x.SiloCount));
        // The assigned plant adds one unit to Beta Grain but no logger or silo.
        Assert.Equal([("Acme Feeds", 1, 2, 1, 2), ("Beta Grain", 1, 1, 0, 0)], counts);
        await _client.GrantPlantAccessAsync("viewer@zalvorio.example", plant.Id);
        // An unknown plant id gives 404, and an empty customer name gives 400.
        await Refused(HttpStatusCode.NotFound, () => _client.GrantPlantAccessAsync("viewer@zalvorio.example", 99));
        await Refused(HttpStatusCode.BadRequest, () => _client.CreateInstallerCustomerAsync(""));
    }

    [Fact]
    public async Task Stations_are_previewed_claimed_updated_maintained_and_released()
    {
        // A bare eight-character code, padded with spaces and in lower case, comes back
        // upper-cased as ZALVORIO-JKLM-NPQR.
        var preview = await _client.PreviewStationAsync(" jklmnpqr ");
        Assert.Equal("ZALVORIO-JKLM-NPQR", preview.StationSerial);
        Assert.Equal([3, 4], preview.Scales.Select(x => x.CloudScaleId));
        // The full serial in lower case is accepted. The claim lists one created silo, for scale
        // 3.
        var claim = await _client.ClaimStationAsync("zalvorio-jklm-npqr", 2, [3]);
        Assert.Equal(new CreatedSiloResult(3, 1, "Bin A", "Bin A"), Assert.Single(claim.CreatedSilos));
        // Once a serial is claimed, previewing it gives 409; a serial that is not known gives 404.
        await Refused(HttpStatusCode.Conflict, () => _client.PreviewStationAsync("JKLMNPQR"));
        await Refused(HttpStatusCode.NotFound, () => _client.PreviewStationAsync("ZALVORIO-2222-3333"));

        await _client.UpdateStationAsync(preview.StationUid, 1, "Yard logger", null);
        await _client.UpdateScaleAsync(3, "Bin A1", null);
        var station = (await _client.GetAccountStructureAsync()).Regions[0].Sites[0].Stations.Single(x => x.StationUid == preview.StationUid);
        // After UpdateScaleAsync with a null third argument, the scale reports no silo.
        Assert.Equal(("Yard logger", "Bin A1", null), (station.Name, station.Scales![0].Name, station.Scales[0].SiloId));

        await _client.StartLoggerMaintenanceAsync(1, station.InstallationUid!.Value, "Replace", station.OwnershipRevision, StationIdentity.CreateRandomSerial());
        // Repeating the same maintenance start, with the same ownership revision, is refused with
        // 409.
        await Refused(HttpStatusCode.Conflict, () => _client.StartLoggerMaintenanceAsync(1, station.InstallationUid.Value, "Replace", station.OwnershipRevision, StationIdentity.CreateRandomSerial()));

        await _client.ReleaseStationAsync(preview.StationUid);
        // Releasing the station makes its serial previewable again under the same StationUid, and
        // the dash-only form "jklm-npqr" is accepted too. A second release gives 404.
        Assert.Equal(preview.StationUid, (await _client.PreviewStationAsync("jklm-npqr")).StationUid);
        await Refused(HttpStatusCode.NotFound, () => _client.ReleaseStationAsync(preview.StationUid));
    }

    [Fact]
    public async Task History_is_filtered_by_range_station_scale_and_type_and_cut_at_the_limit()
    {
        var now = DateTime.UtcNow;
        var week = await _client.GetHistoryAsync(now.AddDays(-7), now);
        // Six events fall within the last seven days and seven within thirty with type "All", so
        // the week's range filter leaves one out.
        Assert.Equal((6, 6), (week.Count, week.Events.Count));
        Assert.Equal(7, (await _client.GetHistoryAsync(now.AddDays(-30), now, eventType: "All")).Count);
        var consumption = await _client.GetHistoryAsync(now.AddDays(-7), now, week.Events[0].StationUid, 1, "consumption");
        // Filtering by station, scale 1 and type keeps events 3, 2 and 6, in that order, which is
        // not sorted by id.
        Assert.Equal([3L, 2L, 6L], consumption.Events.Select(x => x.Id));
        // A limit of 1 keeps only the first event of the unfiltered order.
        Assert.Equal([3L], (await _client.GetHistoryAsync(now.AddDays(-7), now, limit: 1)).Events.Select(x => x.Id));
        Assert.Empty((await _client.GetHistoryAsync(now.AddDays(-7), now, scaleId: 3)).Events);

        var used = consumption.Events[0];
        // A consumption event shows a signed text such as "-500 kg" and counts as physical
        // movement.
        Assert.Equal(("-500 kg", true, -500m, "Scale 1", "Silo 1"), (used.ChangeText, used.IsPhysicalMovement, used.PhysicalChangeKg, used.AssetName, used.SiloName));
        var disconnected = week.Events.Single(x => x.EventType == "Disconnected");
        // A disconnection carries no weight change, so its text is a dash and its change is 0.
        Assert.Equal(("—", false, 0m), (disconnected.ChangeText, disconnected.IsPhysicalMovement, disconnected.PhysicalChangeKg));
    }

    [Fact]
    public async Task Todays_activity_sums_consumption_and_filling_per_silo()
    {
        var today = await _client.GetTodayActivityAsync(DateTime.UtcNow.AddHours(-5), DateTime.UtcNow);
        // Rows are sorted by SiloId so the comparison does not depend on the server's order. Silo
        // 1 used 2000 kg and was filled with 8000 kg; silo 2 was only filled, with 3000 kg.
        Assert.Equal([(1, 1, 1, 2000m, 8000m), (1, 1, 2, 0m, 3000m)],
            today.Rows.OrderBy(x => x.SiloId).Select(x => (x.PlantId, x.UnitId, x.SiloId, x.ConsumptionKg, x.FillingKg)));
    }

    [Fact]
    public async Task Alerts_are_dismissed_per_user_and_paged_in_history()
    {
        var active = await _client.GetActiveAlertsAsync();
        Assert.Equal(2, active.Count);
        var details = await _client.GetAlertDetailsAsync(active[0].AlertUid);
        Assert.Equal(("Silo 2", "Mill A", "ZALVORIO-ABCD-EFGH", 15000m), (details.Silo, details.Unit, details.LoggerCode, details.CapacityKgAtTrigger));
        await _client.DismissAlertAsync(active[0].AlertUid);
        Assert.Equal([active[1].AlertUid], (await _client.GetActiveAlertsAsync()).Select(x => x.AlertUid));

        var history = await _client.GetAlertHistoryAsync(page: 0, pageSize: 5);
        // Page 0 and size 5 come back as page 1 and size 10. With 3 alerts in total that is a
        // single page holding all three, so page 2 below is empty.
        Assert.Equal((1, 10, 3, 1, 3), (history.Page, history.PageSize, history.Total, history.Pages, history.Items.Count));
        // The dismissed alert stays in history, marked as dismissed for this user.
        Assert.True(history.Items.Single(x => x.AlertUid == active[0].AlertUid).IsDismissedByCurrentUser);
        Assert.Empty((await _client.GetAlertHistoryAsync(page: 2)).Items);

        await _client.DismissAllAlertsAsync();
        Assert.Empty(await _client.GetActiveAlertsAsync());
        // After the operator dismisses everything, the viewer still sees both alerts, so
        // dismissals belong to each user.
        Assert.Equal(2, (await (await SignInAsync("viewer@zalvorio.example", "silo-demo-2")).GetActiveAlertsAsync()).Count);
        // An unknown alert id gives 404 both for details and for dismissal.
        await Refused(HttpStatusCode.NotFound, () => _client.GetAlertDetailsAsync(Guid.NewGuid()));
        await Refused(HttpStatusCode.NotFound, () => _client.DismissAlertAsync(Guid.NewGuid()));
    }

    [Fact]
    public async Task Quantity_alert_settings_are_explicit_where_set_and_inherited_below()
    {
        // Scope names are accepted as singular or plural and in any case. A silo with nothing set
        // anywhere reports Default.
        Assert.Equal("Default", (await _client.GetQuantityAlertSettingsAsync("silo", 1)).Source);
        await _client.UpdateQuantityAlertSettingsAsync("Plant", 1, new QuantityAlertSettingsRequest(true, 30, true, 15, false, true, 120, false));
        var plant = await _client.GetQuantityAlertSettingsAsync("plants", 1);
        Assert.Equal((true, false, "Explicit", 30m), (plant.HasExplicitOverride, plant.UseParentDefaults, plant.Source, plant.LowLevelWarningPercent));
        var silo = await _client.GetQuantityAlertSettingsAsync("silos", 1);
        // Silo 1 takes the plant's critical level of 15 and its 120-minute reminder, and is
        // reported as inherited from plants.
        Assert.Equal((false, true, "Inherited:plants", 15m, 120), (silo.HasExplicitOverride, silo.UseParentDefaults, silo.Source, silo.CriticalLowLevelPercent, silo.RepeatReminderIntervalMinutes));
        Assert.Equal("Inherited:plants", (await _client.GetQuantityAlertSettingsAsync("unit", 2)).Source);
        await _client.UpdateQuantityAlertSettingsAsync("customer", 1, new QuantityAlertSettingsRequest(true, 40, true, 20, false, false, 60, false));
        Assert.Equal("Explicit", (await _client.GetQuantityAlertSettingsAsync("customers", 1)).Source);
        // Unit 1 still reports the plant as its source after customer 1 gets explicit settings, so
        // the nearer plant wins over the customer.
        Assert.Equal("Inherited:plants", (await _client.GetQuantityAlertSettingsAsync("units", 1)).Source);

        foreach (var (scope, id, percent) in new[] { ("units", 1, 25m), ("units", 3, 25m), ("silos", 1, 50m) })
            await _client.UpdateQuantityAlertSettingsAsync(scope, id, new QuantityAlertSettingsRequest(true, percent, true, 10, false, false, 60, false));
        // With the fifth flag set, silo 2 reports the unit's 25 percent instead of its own 60.
        await _client.UpdateQuantityAlertSettingsAsync("silos", 2, new QuantityAlertSettingsRequest(true, 60, true, 10, true, false, 60, false));
        var unitDefaults = await _client.GetQuantityAlertSettingsAsync("silos", 2);
        Assert.Equal((false, true, true, "Inherited:units", 25m), (unitDefaults.HasExplicitOverride, unitDefaults.UseParentDefaults, unitDefaults.UseUnitDefaults, unitDefaults.Source, unitDefaults.LowLevelWarningPercent));
        // After this plant update with the last flag true, unit 1 and silo 1 drop their explicit
        // values and report the plant's 35, while unit 3 and customer 1 keep their own.
        await _client.UpdateQuantityAlertSettingsAsync("plants", 1, new QuantityAlertSettingsRequest(true, 35, true, 10, false, false, 60, true));
        foreach (var below in new[] { await _client.GetQuantityAlertSettingsAsync("units", 1), await _client.GetQuantityAlertSettingsAsync("silos", 1) })
            Assert.Equal((false, true, "Inherited:plants", 35m), (below.HasExplicitOverride, below.UseParentDefaults, below.Source, below.LowLevelWarningPercent));
        Assert.Equal("Explicit", (await _client.GetQuantityAlertSettingsAsync("units", 3)).Source);
        Assert.Equal("Explicit", (await _client.GetQuantityAlertSettingsAsync("customers", 1)).Source);
        await Refused(HttpStatusCode.NotFound, () => _client.GetQuantityAlertSettingsAsync("silos", 99));
        // An unsupported scope name makes the client throw ArgumentOutOfRangeException rather than
        // return an HTTP status.
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => _client.GetQuantityAlertSettingsAsync("region", 1));
    }

    [Fact]
    public async Task Monitor_update_offer_is_the_newest_for_the_channel_and_downloads_the_signed_package()
    {
        var folder = Directory.CreateDirectory(Path.Combine(_dir, "monitor")).FullName;
        // The file's content is never run; it only gives the packages some payload bytes to hash.
        File.WriteAllText(Path.Combine(folder, "ZALVORIO.SiloWeightManagement.Monitor.exe"), "#!/bin/sh\n");
        using var key = MonitorReleasePackager.DevelopmentKey();
        foreach (var (version, channel) in new[] { ("1.5.0", "stable"), ("2.0.0", "stable"), ("3.0.0", "beta") })
            MonitorReleasePackager.Pack(folder, version, 4, channel, Path.Combine(Packages, $"monitor-{version}.zip"), key);

        // From 1.0.0 on stable the newest package, 2.0.0, is offered, not 1.5.0; at 2.0.0 nothing
        // newer is on stable, and the beta package is offered only on beta.
        var offer = await _client.GetMonitorUpdateAsync("1.0.0", "stable");
        Assert.Equal("2.0.0", offer!.Version);
        Assert.Null(await _client.GetMonitorUpdateAsync("2.0.0", "stable"));
        Assert.Equal("3.0.0", (await _client.GetMonitorUpdateAsync("2.0.0", "beta"))!.Version);

        var target = Path.Combine(_dir, "download.zip");
        var progress = new Recorder();
        await _client.DownloadMonitorUpdateAsync(offer.DownloadUrl, target, progress);
        // PackageSha256 is the hash of the whole downloaded zip, not the payload hash inside the
        // manifest.
        Assert.Equal(offer.PackageSha256, Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(target))));
        Assert.Equal(1d, progress.Values[^1]);
        // Verification uses the public half of the same key and the expected channel and version,
        // and it reads back build 4 from the signed manifest.
        Assert.Equal(4, MonitorUpdatePackageVerifier.Verify(target, key.ExportSubjectPublicKeyInfoPem(), "stable", "2.0.0").Build);
        // Downloading onto a target that already exists throws IOException, so an earlier download
        // is not overwritten.
        await Assert.ThrowsAsync<IOException>(() => _client.DownloadMonitorUpdateAsync(offer.DownloadUrl, target));
    }

    /// <summary>
    /// Keeps every progress value in the order it was reported, so the test can check that the last
    /// one is 1.
    /// </summary>
    private sealed class Recorder : IProgress<double>
    {
        public List<double> Values { get; } = [];

        public void Report(double value) => Values.Add(value);
    }
}
