/*
 * Records placing a seat by row, table and seat index, with an optional occupant.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Minevo.Apps.ApiClient;

/// <summary>
/// StudentId may be null; IsMine defaults to false and Presence to null.
/// </summary>
public sealed record SeatOccupantDto(Guid? StudentId, string FirstName, string LastName, bool IsMine = false, string? Presence = null);

public sealed record SeatCellDto(int RowIndex, int TableIndex, int SeatIndex, SeatOccupantDto? Occupant);
