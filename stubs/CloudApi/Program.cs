// Stand-in for the ZALVORIO cloud API, which is not in this repository (it is the server that commands the
// stations). An in-memory ASP.NET Core minimal API that serves every route CloudApiClient calls, seeded at
// start from seed.json beside it; each answer is computed from the seed and from what earlier calls changed.
// Start: dotnet run --project stubs/CloudApi -- --urls http://127.0.0.1:5080 [--MonitorPackages <folder of Monitor update packages>]
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using ZALVORIO.SiloWeightManagement.Client.Models;
using ZALVORIO.SiloWeightManagement.Cloud.Contracts.Dtos;
using ZALVORIO.SiloWeightManagement.Cloud.Contracts.Lifecycle;
using ZALVORIO.SiloWeightManagement.Cloud.Contracts.Updates;

CloudApiStandIn.Create(args).Run();

public static class CloudApiStandIn
{
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        var store = JsonSerializer.Deserialize<Store>(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "seed.json")), JsonSerializerOptions.Web)!;
        store.Start(DateTime.UtcNow);
        var packages = builder.Configuration["MonitorPackages"];
        var gate = new SemaphoreSlim(1);

        app.Use(async (context, next) =>
        {
            await gate.WaitAsync();
            try
            {
                if (context.Request.Path != "/api/auth/login" && store.UserOf(context) is null)
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                else
                    await next();
            }
            finally
            {
                gate.Release();
            }
        });

        var api = app.MapGroup("api");
        api.MapPost("auth/login", (LoginRequest request) =>
        {
            var user = store.Users.FirstOrDefault(x => x.Email.Equals(request.Email.Trim(), StringComparison.OrdinalIgnoreCase) && x.Password == request.Password);
            if (user is null) return Results.Unauthorized();
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            store.Tokens[token] = user.Id;
            return Results.Ok(new TokenResponse(token));
        });
        api.MapGet("auth/me", (HttpContext context) =>
        {
            var user = store.UserOf(context)!;
            return new CurrentUser(user.Id, user.Email, user.DisplayName, user.PreferredLanguage);
        });
        api.MapGet("dashboard", () => store.Dashboard());

        api.MapGet("account/structure", (int? customerId) => store.Structure(customerId) is { } structure ? Results.Ok(structure) : Results.NotFound());
        api.MapGet("account/installer", () => new InstallerInfo(store.Installer.Id, store.Installer.Name, store.Installer.IsActive));
        api.MapPut("account/installer", (NameBody body) =>
        {
            if (string.IsNullOrWhiteSpace(body.Name)) return Results.BadRequest("name is required");
            store.Installer = store.Installer with { Name = body.Name.Trim() };
            return Results.Ok(new InstallerInfo(store.Installer.Id, store.Installer.Name, store.Installer.IsActive));
        });
        api.MapPut("account/profile", (HttpContext context, ProfileBody body) =>
        {
            var user = store.UserOf(context)!;
            if (string.IsNullOrWhiteSpace(body.Email)) return Results.BadRequest("email is required");
            if (store.Users.Any(x => x != user && x.Email.Equals(body.Email.Trim(), StringComparison.OrdinalIgnoreCase)))
                return Results.Conflict("email is taken");
            user.Email = body.Email.Trim();
            user.DisplayName = body.DisplayName?.Trim() ?? user.DisplayName;
            user.PreferredLanguage = body.Language ?? user.PreferredLanguage;
            return Results.Ok(new ProfileResult(user.Id, user.Email, user.DisplayName, user.PreferredLanguage));
        });
        api.MapPut("account/password", (HttpContext context, PasswordBody body) =>
        {
            var user = store.UserOf(context)!;
            if (body.CurrentPassword != user.Password) return Results.BadRequest("wrong current password");
            if (string.IsNullOrWhiteSpace(body.NewPassword)) return Results.BadRequest("new password is required");
            user.Password = body.NewPassword;
            return Results.NoContent();
        });

        api.MapPost("account/regions", (PlaceBody body) =>
        {
            if (string.IsNullOrWhiteSpace(body.Name)) return Results.BadRequest("name is required");
            if (body.CustomerId is { } customerId && store.Customers.All(x => x.Id != customerId)) return Results.NotFound();
            store.Plants.Add(new Plant { Id = Store.Next(store.Plants.Select(x => x.Id)), Uid = Guid.NewGuid(), CustomerId = body.CustomerId });
            body.ApplyTo(store.Plants[^1]);
            return Results.Created($"/api/account/regions/{store.Plants[^1].Id}", null);
        });
        api.MapPut("account/regions/{id:int}", (int id, PlaceBody body) =>
            store.Plants.FirstOrDefault(x => x.Id == id) is not { } plant ? Results.NotFound()
            : string.IsNullOrWhiteSpace(body.Name) ? Results.BadRequest("name is required")
            : body.ApplyTo(plant));
        api.MapPost("account/regions/{id:int}/sites", (int id, PlaceBody body) =>
        {
            if (store.Plants.All(x => x.Id != id)) return Results.NotFound();
            if (string.IsNullOrWhiteSpace(body.Name)) return Results.BadRequest("name is required");
            store.Units.Add(new Unit { Id = Store.Next(store.Units.Select(x => x.Id)), Uid = Guid.NewGuid(), PlantId = id });
            body.ApplyTo(store.Units[^1]);
            return Results.Created($"/api/account/sites/{store.Units[^1].Id}", null);
        });
        api.MapPut("account/sites/{id:int}", (int id, PlaceBody body) =>
            store.Units.FirstOrDefault(x => x.Id == id) is not { } unit ? Results.NotFound()
            : string.IsNullOrWhiteSpace(body.Name) ? Results.BadRequest("name is required")
            : body.ApplyTo(unit));
        api.MapPost("account/sites/{id:int}/silos", (int id, SiloBody body) =>
        {
            if (store.Units.All(x => x.Id != id)) return Results.NotFound();
            if (string.IsNullOrWhiteSpace(body.Name) || body.CapacityKg <= 0) return Results.BadRequest("name and capacity are required");
            var scale = body.ScaleId is { } scaleId ? store.Scales.FirstOrDefault(x => x.Id == scaleId) : null;
            if (body.ScaleId is not null && scale is null) return Results.NotFound();
            var silo = new Silo { Id = Store.Next(store.Silos.Select(x => x.Id)), Uid = Guid.NewGuid(), UnitId = id };
            body.ApplyTo(silo);
            store.Silos.Add(silo);
            if (scale is not null) scale.SiloId = silo.Id;
            return Results.Created($"/api/account/silos/{silo.Id}", null);
        });
        api.MapPut("account/silos/{id:int}", (int id, SiloBody body) =>
            store.Silos.FirstOrDefault(x => x.Id == id) is not { } silo ? Results.NotFound()
            : string.IsNullOrWhiteSpace(body.Name) || body.CapacityKg <= 0 ? Results.BadRequest("name and capacity are required")
            : body.ApplyTo(silo));
        api.MapGet("account/regions/{id:int}/photo", (int id) => Photo(store.Plants.FirstOrDefault(x => x.Id == id)?.Photo));
        api.MapGet("account/sites/{id:int}/photo", (int id) => Photo(store.Units.FirstOrDefault(x => x.Id == id)?.Photo));
        api.MapGet("account/silos/{id:int}/photo", (int id) => Photo(store.Silos.FirstOrDefault(x => x.Id == id)?.Photo));

        api.MapGet("account/stations/preview/{serial}", (string serial) =>
        {
            var station = store.StationBySerial(serial);
            if (station is null) return Results.NotFound();
            if (station.UnitId is not null) return Results.Conflict("station is already claimed");
            return Results.Ok(new StationPreview(station.Uid, station.Serial, station.Online, station.LastSeenAtUtc,
                store.ScalesOf(station).Select(x => new StationPreviewScale(x.Id, x.LocalScaleId, x.Name, x.Location, x.Material, x.CapacityKg, x.ConnectionState, x.PortName)).ToList()));
        });
        api.MapPost("account/stations/claim", (ClaimStationCloudRequest request) =>
        {
            var station = store.StationBySerial(request.StationSerial);
            if (station is null || store.Units.All(x => x.Id != request.SiteId)) return Results.NotFound();
            if (station.UnitId is not null) return Results.Conflict("station is already claimed");
            var scales = store.ScalesOf(station).Where(x => request.SelectedScaleIds.Contains(x.Id)).ToList();
            if (scales.Count != request.SelectedScaleIds.Distinct().Count()) return Results.BadRequest("unknown scale");
            station.UnitId = request.SiteId;
            station.InstallationUid = Guid.NewGuid();
            station.OwnershipRevision++;
            var created = new List<CreatedSiloResult>();
            foreach (var scale in scales)
            {
                var silo = new Silo
                {
                    Id = Store.Next(store.Silos.Select(x => x.Id)), Uid = Guid.NewGuid(), UnitId = request.SiteId,
                    Name = scale.Name, Material = scale.Material, CapacityKg = scale.CapacityKg, Location = scale.Location,
                };
                store.Silos.Add(silo);
                scale.SiloId = silo.Id;
                created.Add(new CreatedSiloResult(scale.Id, scale.LocalScaleId, scale.Name, silo.Name));
            }
            return Results.Ok(new ClaimStationResult(station.Uid, station.Serial, request.SiteId, station.Name, created));
        });
        api.MapPut("account/stations/{uid:guid}", (Guid uid, StationBody body) =>
        {
            var station = store.Stations.FirstOrDefault(x => x.Uid == uid);
            if (station?.UnitId is null || store.Units.All(x => x.Id != body.SiteId)) return Results.NotFound();
            station.UnitId = body.SiteId;
            station.Name = string.IsNullOrWhiteSpace(body.Name) ? station.Name : body.Name.Trim();
            station.Location = body.Location ?? station.Location;
            return Results.NoContent();
        });
        api.MapDelete("account/stations/{uid:guid}/claim", (Guid uid) =>
        {
            var station = store.Stations.FirstOrDefault(x => x.Uid == uid);
            if (station?.UnitId is null) return Results.NotFound();
            station.UnitId = null;
            station.InstallationUid = null;
            station.OwnershipRevision++;
            foreach (var scale in store.ScalesOf(station)) scale.SiloId = null;
            return Results.NoContent();
        });
        api.MapPut("account/scales/{id:int}", (int id, ScaleBody body) =>
        {
            var scale = store.Scales.FirstOrDefault(x => x.Id == id);
            if (scale is null || body.SiloId is { } siloId && store.Silos.All(x => x.Id != siloId)) return Results.NotFound();
            if (string.IsNullOrWhiteSpace(body.Name)) return Results.BadRequest("name is required");
            scale.Name = body.Name.Trim();
            scale.SiloId = body.SiloId;
            return Results.NoContent();
        });
        api.MapPost("account/units/{unitId:int}/loggers/{installationUid:guid}/maintenance", (int unitId, Guid installationUid, LoggerMaintenanceRequest request, HttpContext context) =>
        {
            var key = context.Request.Headers["Idempotency-Key"].ToString();
            if (string.IsNullOrWhiteSpace(key)) return Results.BadRequest("Idempotency-Key is required");
            if (store.Maintenance.TryGetValue(key, out var replay)) return Results.Accepted(null, new { transitionUid = replay });
            var station = store.Stations.FirstOrDefault(x => x.UnitId == unitId && x.InstallationUid == installationUid);
            if (station is null) return Results.NotFound();
            if (request.ExpectedOwnershipRevision != station.OwnershipRevision) return Results.Conflict("stale ownership revision");
            if (request.Operation == LoggerMaintenanceOperation.Replace && string.IsNullOrWhiteSpace(StationIdentity.NormalizeSerial(request.NewLoggerSerial)))
                return Results.BadRequest("a valid new logger serial is required");
            station.OwnershipRevision++;
            store.Maintenance[key] = Guid.NewGuid();
            return Results.Accepted(null, new { transitionUid = store.Maintenance[key] });
        });

        api.MapGet("installer/customers", () => store.Customers.Select(store.Summary).ToList());
        api.MapPost("installer/customers", (NameBody body) =>
        {
            if (string.IsNullOrWhiteSpace(body.Name)) return Results.BadRequest("name is required");
            store.Customers.Add(new Customer { Id = Store.Next(store.Customers.Select(x => x.Id)), Uid = Guid.NewGuid(), Name = body.Name.Trim() });
            return Results.Created($"/api/installer/customers/{store.Customers[^1].Id}", null);
        });
        api.MapGet("installer/unassigned-plants", () =>
            store.Plants.Where(x => x.CustomerId is null).Select(x => new InstallerPlantSummary(x.Id, x.Uid, x.Name, x.Location)).ToList());
        api.MapPut("installer/customers/{customerId:int}/plants/{plantId:int}", (int customerId, int plantId) =>
        {
            var plant = store.Plants.FirstOrDefault(x => x.Id == plantId);
            if (plant is null || store.Customers.All(x => x.Id != customerId)) return Results.NotFound();
            plant.CustomerId = customerId;
            return Results.NoContent();
        });
        api.MapPost("installer/grants", (GrantBody body) =>
        {
            if (store.Plants.All(x => x.Id != body.RegionId)) return Results.NotFound();
            if (string.IsNullOrWhiteSpace(body.Email) || !body.Email.Contains('@')) return Results.BadRequest("a valid email is required");
            store.Grants.Add((body.Email.Trim().ToLowerInvariant(), body.RegionId));
            return Results.NoContent();
        });

        api.MapGet("history", (DateTime fromUtc, DateTime toUtc, int limit, Guid? stationUid, int? scaleId, string? eventType) =>
        {
            var events = store.History(fromUtc.ToUniversalTime(), toUtc.ToUniversalTime())
                .Where(x => (stationUid is null || x.StationUid == stationUid) && (scaleId is null || x.ScaleId == scaleId) &&
                            (eventType is null || x.EventType.Equals(eventType, StringComparison.OrdinalIgnoreCase)))
                .Take(limit).ToList();
            return new HistoryResponse(fromUtc.ToUniversalTime(), toUtc.ToUniversalTime(), events.Count, events);
        });
        api.MapGet("today-activity", (DateTime fromUtc, DateTime toUtc) => new TodayActivityResponse(fromUtc.ToUniversalTime(), toUtc.ToUniversalTime(),
            store.History(fromUtc.ToUniversalTime(), toUtc.ToUniversalTime())
                .Where(x => x.IsPhysicalMovement && x.SiloId is not null)
                .GroupBy(x => x.SiloId!.Value)
                .Select(g =>
                {
                    var unit = store.Units.First(u => u.Id == store.Silos.First(s => s.Id == g.Key).UnitId);
                    return new TodayActivityRow(unit.PlantId, unit.Id, g.Key,
                        g.Where(x => x.EventType == "Consumption").Sum(x => Math.Abs(x.PhysicalChangeKg)),
                        g.Where(x => x.EventType == "Filling").Sum(x => x.PhysicalChangeKg));
                }).ToList()));

        api.MapGet("alerts/active", (HttpContext context) => store.Alerts.Where(x => x.Status == "Active")
            .Select(x => store.ToAlert(x, store.UserOf(context)!.Id)).Where(x => !x.IsDismissedByCurrentUser).ToList());
        api.MapGet("alerts/history", (HttpContext context, int page, int pageSize) =>
        {
            page = Math.Max(1, page);
            pageSize = Math.Clamp(pageSize, 10, 100);
            var items = store.Alerts.OrderByDescending(x => x.StartedAtUtc).Select(x => store.ToAlert(x, store.UserOf(context)!.Id)).ToList();
            return new CloudAlertHistoryResponse(page, pageSize, items.Count, (items.Count + pageSize - 1) / pageSize,
                items.Skip((page - 1) * pageSize).Take(pageSize).ToList());
        });
        api.MapGet("alerts/{uid:guid}", (HttpContext context, Guid uid) =>
            store.Alerts.FirstOrDefault(x => x.Uid == uid) is { } alert ? Results.Ok(store.Details(alert, store.UserOf(context)!.Id)) : Results.NotFound());
        api.MapPost("alerts/{uid:guid}/dismiss", (HttpContext context, Guid uid) =>
        {
            if (store.Alerts.All(x => x.Uid != uid)) return Results.NotFound();
            store.Dismissals.TryAdd((uid, store.UserOf(context)!.Id), DateTime.UtcNow);
            return Results.NoContent();
        });
        api.MapPost("alerts/dismiss-all", (HttpContext context) =>
        {
            foreach (var alert in store.Alerts.Where(x => x.Status == "Active"))
                store.Dismissals.TryAdd((alert.Uid, store.UserOf(context)!.Id), DateTime.UtcNow);
            return Results.NoContent();
        });

        api.MapGet("account/{scope}/{id:int}/quantity-alerts", (string scope, int id) =>
            store.Exists(scope, id) ? Results.Ok(store.QuantityAlerts(scope, id)) : Results.NotFound());
        api.MapPut("account/{scope}/{id:int}/quantity-alerts", (string scope, int id, QuantityAlertSettingsRequest settings) =>
        {
            if (!store.Exists(scope, id)) return Results.NotFound();
            if (settings.CriticalLowLevelPercent is < 0 or > 100 || settings.LowLevelWarningPercent is < 0 or > 100)
                return Results.BadRequest("percent must be within 0-100");
            if (settings.ApplyToDescendants)
                foreach (var key in store.AlertSettings.Keys.Where(key => store.IsBelow(key, (scope, id))).ToList()) store.AlertSettings.Remove(key);
            store.AlertSettings[(scope, id)] = settings;
            return Results.NoContent();
        });

        api.MapGet("monitor/releases/current", (string currentVersion, string channel) =>
        {
            if (!Version.TryParse(currentVersion, out var current)) return Results.BadRequest("invalid currentVersion");
            var offer = MonitorOffers(packages)
                .Where(x => x.Offer.Channel.Equals(channel, StringComparison.OrdinalIgnoreCase) && Version.TryParse(x.Offer.Version, out var v) && v > current)
                .OrderByDescending(x => Version.Parse(x.Offer.Version)).ThenByDescending(x => x.Offer.Build)
                .Select(x => x.Offer).FirstOrDefault();
            return offer is null ? Results.NoContent() : Results.Ok(offer);
        });
        api.MapGet("monitor/releases/{uid:guid}/package", (Guid uid) =>
            MonitorOffers(packages).FirstOrDefault(x => x.Offer.ReleaseUid == uid) is { Path: { } path } ? Results.File(path, "application/zip") : Results.NotFound());
        return app;
    }

    private static IResult Photo(byte[]? photo) => photo is null ? Results.NotFound() : Results.Bytes(photo, "image/png");

    /// <summary>Offers built from each package's own manifest, size and SHA-256.</summary>
    private static IEnumerable<(MonitorReleaseOffer Offer, string Path)> MonitorOffers(string? folder)
    {
        if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder)) yield break;
        foreach (var path in Directory.EnumerateFiles(folder, "*.zip"))
        {
            MonitorUpdateManifest manifest;
            using (var zip = ZipFile.OpenRead(path))
            using (var stream = zip.GetEntry("manifest.json")!.Open())
                manifest = JsonSerializer.Deserialize<MonitorUpdateManifest>(stream, JsonSerializerOptions.Web)!;
            var sha = SHA256.HashData(File.ReadAllBytes(path));
            var uid = new Guid(sha.AsSpan(0, 16));
            yield return (new MonitorReleaseOffer(uid, manifest.Version, manifest.Build, manifest.Channel, false, "", "", null, null,
                new FileInfo(path).Length, Convert.ToHexString(sha), $"api/monitor/releases/{uid}/package", "", File.GetLastWriteTimeUtc(path)), path);
        }
    }
}

public sealed record NameBody(string? Name);
public sealed record ProfileBody(string? DisplayName, string? Email, string? Language);
public sealed record PasswordBody(string? CurrentPassword, string? NewPassword);
public sealed record GrantBody(string? Email, int RegionId);
public sealed record StationBody(int SiteId, string? Name, string? Location);
public sealed record ScaleBody(string? Name, int? SiloId);

public sealed record PlaceBody(string? Name, string? Location, string? Description, int? CustomerId, bool? IsActive)
{
    public IResult ApplyTo(Place place)
    {
        place.Name = Name!.Trim();
        place.Location = Location ?? "";
        place.Description = Description ?? "";
        place.IsActive = IsActive ?? place.IsActive;
        return Results.NoContent();
    }
}

public sealed record SiloBody(string? Name, string? Material, decimal CapacityKg, string? Location, string? Description, bool? IsActive, int? ScaleId)
{
    public IResult ApplyTo(Silo silo)
    {
        silo.Name = Name!.Trim();
        silo.Material = Material ?? "";
        silo.CapacityKg = CapacityKg;
        silo.Location = Location;
        silo.Description = Description;
        silo.IsActive = IsActive ?? silo.IsActive;
        return Results.NoContent();
    }
}

public sealed class User
{
    public string Id { get; set; } = "";
    public string Email { get; set; } = "";
    public string Password { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string PreferredLanguage { get; set; } = "en";
}

public sealed class Customer
{
    public int Id { get; set; }
    public Guid Uid { get; set; }
    public string Name { get; set; } = "";
    public bool IsActive { get; set; } = true;
    public string OwnershipType { get; set; } = "Installer";
}

/// <summary>A plant (region) or a unit (site).</summary>
public abstract class Place
{
    public int Id { get; set; }
    public Guid Uid { get; set; }
    public string Name { get; set; } = "";
    public string Location { get; set; } = "";
    public string Description { get; set; } = "";
    public bool IsActive { get; set; } = true;
    public byte[]? Photo { get; set; }
}

public sealed class Plant : Place
{
    public int? CustomerId { get; set; }
}

public sealed class Unit : Place
{
    public int PlantId { get; set; }
}

public sealed class Silo
{
    public int Id { get; set; }
    public Guid Uid { get; set; }
    public int UnitId { get; set; }
    public string Name { get; set; } = "";
    public string Material { get; set; } = "";
    public decimal CapacityKg { get; set; }
    public string? Location { get; set; }
    public string? Description { get; set; }
    public bool IsActive { get; set; } = true;
    public byte[]? Photo { get; set; }
}

public sealed class Station
{
    public int Id { get; set; }
    public Guid Uid { get; set; }
    public string Serial { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Location { get; set; }
    public string? MachineName { get; set; }
    public bool Online { get; set; }
    public DateTime? LastSeenAtUtc { get; set; }
    public int? UnitId { get; set; }
    public Guid? InstallationUid { get; set; }
    public long OwnershipRevision { get; set; }
}

public sealed class Scale
{
    public int Id { get; set; }
    public int StationId { get; set; }
    public int LocalScaleId { get; set; }
    public string Name { get; set; } = "";
    public string? Location { get; set; }
    public string Material { get; set; } = "";
    public decimal CapacityKg { get; set; }
    public string ConnectionState { get; set; } = "Connected";
    public string? PortStatus { get; set; }
    public string? PortName { get; set; }
    public int? SiloId { get; set; }
    public decimal? WeightKg { get; set; }
    public bool? IsStable { get; set; }
    public DateTime? LastLiveAtUtc { get; set; }
}

/// <summary>A scale event; the seed gives its start as minutes before the stand-in started.</summary>
public sealed class ScaleEvent
{
    public long Id { get; set; }
    public Guid Uid { get; set; }
    public int ScaleId { get; set; }
    public string EventType { get; set; } = "";
    public int MinutesAgo { get; set; }
    public int DurationMinutes { get; set; }
    public decimal? StartWeightKg { get; set; }
    public decimal? EndWeightKg { get; set; }
    public string? Details { get; set; }
    public DateTime StartedAtUtc { get; set; }
}

public sealed class Alert
{
    public Guid Uid { get; set; }
    public string AlertType { get; set; } = "";
    public string Severity { get; set; } = "";
    public string Title { get; set; } = "";
    public string Message { get; set; } = "";
    public string Status { get; set; } = "Active";
    public int MinutesAgo { get; set; }
    public int? ResolvedMinutesAgo { get; set; }
    public int ScaleId { get; set; }
    public decimal? TriggerPercent { get; set; }
    public DateTime StartedAtUtc { get; set; }
    public DateTime? ResolvedAtUtc { get; set; }
}

public sealed class Store
{
    private static readonly QuantityAlertSettingsRequest DefaultAlertSettings = new(true, 20m, true, 10m, false, false, 60, false);

    public List<User> Users { get; set; } = [];
    public AccountInstaller Installer { get; set; } = new(1, Guid.Empty, "", true);
    public List<Customer> Customers { get; set; } = [];
    public List<Plant> Plants { get; set; } = [];
    public List<Unit> Units { get; set; } = [];
    public List<Silo> Silos { get; set; } = [];
    public List<Station> Stations { get; set; } = [];
    public List<Scale> Scales { get; set; } = [];
    public List<ScaleEvent> Events { get; set; } = [];
    public List<Alert> Alerts { get; set; } = [];

    public Dictionary<string, string> Tokens { get; } = [];
    public Dictionary<(Guid Alert, string User), DateTime> Dismissals { get; } = [];
    public Dictionary<(string Scope, int Id), QuantityAlertSettingsRequest> AlertSettings { get; } = [];
    public Dictionary<string, Guid> Maintenance { get; } = [];
    public List<(string Email, int PlantId)> Grants { get; } = [];

    public static int Next(IEnumerable<int> ids) => ids.DefaultIfEmpty().Max() + 1;

    public void Start(DateTime nowUtc)
    {
        foreach (var item in Events) item.StartedAtUtc = nowUtc.AddMinutes(-item.MinutesAgo);
        foreach (var alert in Alerts)
        {
            alert.StartedAtUtc = nowUtc.AddMinutes(-alert.MinutesAgo);
            alert.ResolvedAtUtc = alert.ResolvedMinutesAgo is { } resolved ? nowUtc.AddMinutes(-resolved) : null;
        }
        foreach (var station in Stations.Where(x => x.Online)) station.LastSeenAtUtc = nowUtc;
    }

    public User? UserOf(HttpContext context)
    {
        var header = context.Request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.Ordinal) && Tokens.TryGetValue(header[7..], out var id)
            ? Users.FirstOrDefault(x => x.Id == id)
            : null;
    }

    public Station? StationBySerial(string serial)
    {
        var normalized = StationIdentity.NormalizeSerial(serial);
        return normalized.Length == 0 ? null : Stations.FirstOrDefault(x => StationIdentity.NormalizeSerial(x.Serial) == normalized);
    }

    public IEnumerable<Scale> ScalesOf(Station station) => Scales.Where(x => x.StationId == station.Id).OrderBy(x => x.LocalScaleId);

    private (Station Station, Silo? Silo, Unit? Unit, Plant? Plant, Customer? Customer) Placement(Scale scale)
    {
        var station = Stations.First(x => x.Id == scale.StationId);
        var unit = Units.FirstOrDefault(x => x.Id == station.UnitId);
        var plant = Plants.FirstOrDefault(x => x.Id == unit?.PlantId);
        return (station, Silos.FirstOrDefault(x => x.Id == scale.SiloId), unit, plant, Customers.FirstOrDefault(x => x.Id == plant?.CustomerId));
    }

    public List<DashboardScale> Dashboard() => Scales
        .Select(scale => (Scale: scale, At: Placement(scale)))
        .Where(x => x.At.Unit is not null)
        .OrderBy(x => x.At.Station.Id).ThenBy(x => x.Scale.LocalScaleId)
        .Select(x => new DashboardScale(x.At.Customer?.Name ?? "", x.At.Plant!.Id, x.At.Plant.Name, x.At.Unit!.Name, x.At.Unit.Id, x.At.Unit.Location,
            x.At.Station.Name, x.At.Station.Uid, x.At.Station.Serial, x.At.Station.Online, x.At.Station.LastSeenAtUtc,
            x.Scale.LocalScaleId, x.Scale.Id, x.Scale.Name, x.Scale.Location, x.Scale.Material, x.Scale.CapacityKg,
            x.At.Silo?.Id, x.At.Silo?.Uid, x.At.Silo?.Name, x.At.Silo?.Material, x.At.Silo?.CapacityKg, x.At.Silo?.Location,
            x.Scale.WeightKg, x.Scale.IsStable, x.Scale.ConnectionState, x.Scale.PortStatus, x.Scale.PortName, x.Scale.LastLiveAtUtc, x.At.Customer?.Id))
        .ToList();

    public AccountStructure? Structure(int? customerId)
    {
        var customer = customerId is null ? Customers.FirstOrDefault() : Customers.FirstOrDefault(x => x.Id == customerId);
        if (customer is null) return null;
        var regions = Plants.Where(x => customerId is null || x.CustomerId == customerId).Select(plant =>
        {
            var owner = Customers.FirstOrDefault(x => x.Id == plant.CustomerId);
            var sites = Units.Where(x => x.PlantId == plant.Id).Select(unit => new AccountSite(unit.Id, unit.Uid, unit.Name, unit.Location, unit.Description,
                unit.IsActive, unit.Photo is not null, unit.Photo is null ? 0 : 1, 0,
                Silos.Where(x => x.UnitId == unit.Id).Select(silo => new AccountSilo(silo.Id, silo.Uid, silo.Name, silo.Material, silo.CapacityKg,
                    silo.Location, silo.Description, silo.IsActive, silo.Photo is not null, silo.Photo is null ? 0 : 1, Scales.Count(x => x.SiloId == silo.Id))).ToList(),
                Stations.Where(x => x.UnitId == unit.Id).Select(station => new AccountStation(station.Id, station.Uid, station.Serial, station.Name,
                    station.Location, station.MachineName, station.LastSeenAtUtc, station.Online,
                    ScalesOf(station).Select(scale => new AccountScale(scale.Id, scale.LocalScaleId, scale.Name, scale.Location, scale.Material, scale.CapacityKg,
                        scale.ConnectionState, scale.PortStatus, scale.PortName, scale.SiloId, Silos.FirstOrDefault(x => x.Id == scale.SiloId)?.Name)).ToList(),
                    OwnershipRevision: station.OwnershipRevision, InstallationUid: station.InstallationUid)).ToList())).ToList();
            return new AccountRegion(plant.Id, plant.Uid, plant.Name, plant.Location, plant.Description, plant.IsActive, plant.Photo is not null,
                plant.Photo is null ? 0 : 1, 0, "Owner", true, true, plant.CustomerId, owner?.Name, sites);
        }).ToList();
        return new AccountStructure(Installer, new AccountCustomer(customer.Id, customer.Uid, customer.Name, customer.IsActive), regions, []);
    }

    public InstallerCustomerSummary Summary(Customer customer)
    {
        var plants = Plants.Where(x => x.CustomerId == customer.Id).Select(x => x.Id).ToHashSet();
        var units = Units.Where(x => plants.Contains(x.PlantId)).Select(x => x.Id).ToHashSet();
        return new InstallerCustomerSummary(customer.Id, customer.Uid, customer.Name, customer.IsActive, plants.Count, units.Count,
            Stations.Count(x => x.UnitId is { } unit && units.Contains(unit)), Silos.Count(x => units.Contains(x.UnitId)), customer.OwnershipType);
    }

    /// <summary>Events that started inside the range, newest first, placed where their scale is now.</summary>
    public IEnumerable<HistoryEvent> History(DateTime fromUtc, DateTime toUtc) => Events
        .Where(x => x.StartedAtUtc >= fromUtc && x.StartedAtUtc <= toUtc)
        .OrderByDescending(x => x.StartedAtUtc)
        .Select(item =>
        {
            var scale = Scales.First(x => x.Id == item.ScaleId);
            var at = Placement(scale);
            var endedAt = item.StartedAtUtc.AddMinutes(item.DurationMinutes);
            return new HistoryEvent(item.Id, item.Uid, at.Customer?.Name, at.Plant?.Name, at.Unit?.Name, at.Unit?.Location, at.Station.Name,
                at.Station.Uid, at.Station.Serial, scale.LocalScaleId, scale.Id, scale.Name, scale.Location, scale.Material, scale.CapacityKg,
                at.Silo?.Id, at.Silo?.Name, item.EventType, item.StartedAtUtc, endedAt, item.StartWeightKg, item.EndWeightKg,
                item.EndWeightKg - item.StartWeightKg, item.StartWeightKg is not null && item.EndWeightKg is not null, item.Details, endedAt);
        });

    public CloudAlert ToAlert(Alert alert, string userId)
    {
        var scale = Scales.First(x => x.Id == alert.ScaleId);
        var at = Placement(scale);
        var dismissed = Dismissals.TryGetValue((alert.Uid, userId), out var dismissedAt);
        return new CloudAlert(alert.Uid, alert.AlertType, alert.Severity, alert.Title, alert.Message, alert.Status, dismissed, dismissed ? dismissedAt : null,
            alert.StartedAtUtc, alert.ResolvedAtUtc, scale.LastLiveAtUtc, alert.TriggerPercent, at.Customer?.Id, at.Plant?.Id ?? 0, at.Unit?.Id, at.Silo?.Id,
            at.Station.Uid, at.Station.Name, at.Station.Serial, scale.Name, at.Silo?.Name ?? "", at.Unit?.Name ?? "", at.Plant?.Name ?? "", at.Customer?.Name ?? "");
    }

    public CloudAlertDetails Details(Alert alert, string userId)
    {
        var item = ToAlert(alert, userId);
        var scale = Scales.First(x => x.Id == alert.ScaleId);
        var at = Placement(scale);
        var settings = at.Silo is null ? null : QuantityAlerts("silos", at.Silo.Id);
        return new CloudAlertDetails(item.AlertUid, item.AlertType, item.Severity, item.Title, item.Message, item.Status, item.IsDismissedByCurrentUser,
            item.DismissedAtUtc, item.StartedAtUtc, item.ResolvedAtUtc, item.LastObservedAtUtc, item.StartedAtUtc, 1,
            settings?.RepeatReminderEnabled ?? false, settings?.RepeatReminderIntervalMinutes,
            alert.AlertType == "CriticalLowLevel" ? settings?.CriticalLowLevelPercent : settings?.LowLevelWarningPercent,
            scale.WeightKg, item.TriggerPercent, at.Silo?.CapacityKg ?? scale.CapacityKg, item.Plant, item.Unit, item.Station, item.StationSerial,
            at.Station.LastSeenAtUtc, item.Silo, item.SiloId, item.UnitId, at.Silo?.Material ?? scale.Material, scale.LastLiveAtUtc, scale.WeightKg, scale.ConnectionState);
    }

    public bool Exists(string scope, int id) => scope switch
    {
        "customers" => Customers.Any(x => x.Id == id),
        "plants" => Plants.Any(x => x.Id == id),
        "units" => Units.Any(x => x.Id == id),
        "silos" => Silos.Any(x => x.Id == id),
        _ => false,
    };

    /// <summary>The explicit setting of the object, else the nearest parent's (silo, unit, plant, customer), else the defaults.
    /// A silo set to use its unit's defaults reads its unit's effective setting.</summary>
    public QuantityAlertSettings QuantityAlerts(string scope, int id)
    {
        var unitDefaults = scope == "silos" && AlertSettings.TryGetValue((scope, id), out var own) && own.UseUnitDefaults;
        (string Scope, int Id)? at = unitDefaults ? Parent(scope, id) : (scope, id);
        var source = "Default";
        var settings = DefaultAlertSettings;
        while (at is { } key)
        {
            if (AlertSettings.TryGetValue(key, out var found))
            {
                settings = found;
                source = key == (scope, id) ? "Explicit" : "Inherited:" + key.Scope;
                break;
            }
            at = Parent(key.Scope, key.Id);
        }
        var explicitly = source == "Explicit";
        return new QuantityAlertSettings(id, explicitly, !explicitly, unitDefaults || settings.UseUnitDefaults, settings.LowLevelWarningEnabled, settings.LowLevelWarningPercent,
            settings.CriticalLowLevelEnabled, settings.CriticalLowLevelPercent, settings.RepeatReminderEnabled, settings.RepeatReminderIntervalMinutes, source);
    }

    /// <summary>Whether the object lies below the ancestor (customer, plant, unit, silo).</summary>
    public bool IsBelow((string Scope, int Id) key, (string Scope, int Id) ancestor)
    {
        for (var at = Parent(key.Scope, key.Id); at is { } parent; at = Parent(parent.Scope, parent.Id))
            if (parent == ancestor) return true;
        return false;
    }

    private (string Scope, int Id)? Parent(string scope, int id) => scope switch
    {
        "silos" => ("units", Silos.First(x => x.Id == id).UnitId),
        "units" => ("plants", Units.First(x => x.Id == id).PlantId),
        "plants" when Plants.First(x => x.Id == id).CustomerId is { } customerId => ("customers", customerId),
        _ => null,
    };
}
