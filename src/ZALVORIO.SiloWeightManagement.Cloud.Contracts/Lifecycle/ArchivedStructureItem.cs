namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Lifecycle;

/// <summary>
/// Item DTO de la lista de estructuras archivadas.
/// </summary>
/// <param name="OperationUid">UID único del item archivado.</param>
/// <param name="Scope">Alcance jerárquico (Unit/Silo/Logger).</param>
/// <param name="TargetId">ID del target archivado (UnitId/SiloId/LoggerId).</param>
/// <param name="TargetName">Nombre del target archivado.</param>
/// <param name="UnitCount">Cuenta de unidades.</param>
/// <param name="SiloCount">Cuenta de silos.</param>
/// <param name="LoggerCount">Cuenta de loggers.</param>
/// <param name="EventCount">Cuenta de eventos.</param>
/// <param name="ArchivedAtUtc">Timestamp UTC del archival.</param>
/// <param name="Reason">Reason free-form del archival.</param>
/// <param name="ArchivedBy">Operador que archivó.</param>
public sealed record ArchivedStructureItem(
    Guid OperationUid,
    StructureScope Scope,
    int TargetId,
    string TargetName,
    int UnitCount,
    int SiloCount,
    int LoggerCount,
    long EventCount,
    DateTime ArchivedAtUtc,
    string Reason,
    string ArchivedBy);
