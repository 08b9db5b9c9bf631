namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Dtos;

/// <summary>
/// Одна детектированная операция с одного весоустройства. Текущее состояние операции
/// (Started/Finished) передаётся в поле EventType — без поля Status.
/// </summary>
/// <param name="StationUid">Идентификатор станции.</param>
/// <param name="LocalScaleId">Локальный integer Id весовой.</param>
/// <param name="ScaleName">Название весовой.</param>
/// <param name="ScaleLocation">Место расположения весовой в производстве.</param>
/// <param name="MaterialName">Материал.</param>
/// <param name="CapacityKg">Вместимость весовой в кг.</param>
/// <param name="EventUid">Локальный uid операции.</param>
/// <param name="EventType">
/// Текущее состояние операции: "Started" — операция идёт сейчас (создаётся/обновляется запись с
/// неполными данными); "Finished" — операция закончена (запись закрывается финальными полями).
/// </param>
/// <param name="StartedAtUtc">Начало операции в UTC.</param>
/// <param name="EndedAtUtc">Конец операции в UTC (для Started — null).</param>
/// <param name="StartWeightKg">Вес в начале операции, кг.</param>
/// <param name="EndWeightKg">Вес после операции (для Started — null).</param>
/// <param name="ChangeKg">Изменение веса (для Started — null).</param>
/// <param name="IsDataComplete">Признак полноты и достоверности данных операции.</param>
/// <param name="Details">Произвольное текстовое примечание.</param>
/// <param name="CreatedAtUtc">Момент создания события.</param>
public sealed record ScaleEventUploadRequest(
    Guid StationUid,
    int LocalScaleId,
    string ScaleName,
    string ScaleLocation,
    string MaterialName,
    decimal CapacityKg,
    Guid EventUid,
    string EventType,
    DateTime StartedAtUtc,
    DateTime? EndedAtUtc,
    decimal? StartWeightKg,
    decimal? EndWeightKg,
    decimal? ChangeKg,
    bool IsDataComplete,
    string? Details,
    DateTime CreatedAtUtc);
