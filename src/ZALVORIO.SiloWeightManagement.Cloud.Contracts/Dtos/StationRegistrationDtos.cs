namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Dtos;

/// <summary>
/// Solicitud de registro de un Station (terminal físico) al servidor cloud.
/// </summary>
/// <param name="StationUid">UID del Station.</param>
/// <param name="Name">Nombre display del Station.</param>
/// <param name="Location">Ubicación free-form.</param>
/// <param name="MachineName">Nombre del OS host.</param>
public sealed record RegisterStationRequest(
    Guid StationUid,
    string Name,
    string Location,
    string MachineName);

/// <summary>
/// Respuesta del registro de un Station.
/// </summary>
/// <param name="StationUid">UID del Station registrado.</param>
/// <param name="StationSerial">Serial del Station para displayar al operador.</param>
/// <param name="InstallerUid">UID del Installer (nullable).</param>
/// <param name="RegionUid">UID de la Region (nullable).</param>
/// <param name="SiteUid">UID del Site (nullable).</param>
/// <param name="RegisteredAtUtc">Timestamp UTC del registro.</param>
public sealed record RegisterStationResponse(
    Guid StationUid,
    string StationSerial,
    Guid? InstallerUid,
    Guid? RegionUid,
    Guid? SiteUid,
    DateTime RegisteredAtUtc);
