/*
 * Positional records carry class seating layouts, seat writes and QR lookup results, with no logic
 * of their own; trailing optional parameters default to null so callers may omit them.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;

namespace Minevo.Apps.ApiClient;

public sealed record UnassignedStudentDto(Guid StudentId, string FirstName, string LastName, string? Presence = null);

/// <summary>
/// Row, table and seat indices place one student; the record itself enforces no range on them.
/// </summary>
public sealed record SeatAssignmentWrite(Guid StudentId, int RowIndex, int TableIndex, int SeatIndex);

/// <summary>
/// Seats and Unassigned stay mutable lists even though the record's properties are init-only.
/// </summary>
public sealed record ClassSeatingDto(
    Guid ClassRoomId,
    string ClassName,
    int RowCount,
    int TableCount,
    int SeatsPerTable,
    List<SeatCellDto> Seats,
    List<UnassignedStudentDto> Unassigned,
    string? MySeatLabel = null);

public sealed record QrResolveRosterStudentDto(
    Guid StudentId,
    string FirstName,
    string LastName,
    string Status,
    string? PhotoUrl = null,
    string? GuardianName = null);

/// <summary>
/// Every field after Code defaults to null, so a caller sets only those it has.
/// </summary>
public sealed record QrResolveResult(
    string Kind,
    string Code,
    Guid? StudentId = null,
    string? StudentName = null,
    Guid? ClassRoomId = null,
    string? ClassName = null,
    Guid? StaffId = null,
    string? StaffName = null,
    List<QrResolveRosterStudentDto>? Roster = null);
