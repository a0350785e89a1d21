/*
 * Immutable records carrying supervisor dashboard data: attendance counts over a date range with
 * per-day, per-class and per-student breakdowns, per-class rosters of students with a status and
 * optional check-in and check-out times, and alerts.
 */
using System.Collections.Generic;

namespace Minevo.Apps.ApiClient;

/// <summary>
/// ByClass and ByStudent use the same element type, SupervisorPersonStatDto.
/// </summary>
public sealed record SupervisorStatsDto(
    System.DateOnly From,
    System.DateOnly To,
    int Present,
    int Late,
    int Absent,
    int StudentCount,
    List<SupervisorDayStatDto> ByDay,
    List<SupervisorPersonStatDto> ByClass,
    List<SupervisorPersonStatDto> ByStudent);

/// <summary>
/// A null CheckInAt or CheckOutAt means no time is held for it.
/// </summary>
public sealed record SupervisorRosterStudentDto(
    System.Guid Id,
    string FirstName,
    string LastName,
    string Status,
    System.DateTimeOffset? CheckInAt,
    System.DateTimeOffset? CheckOutAt);

public sealed record SupervisorRosterClassDto(
    System.Guid Id,
    string Name,
    int Total,
    int Present,
    int Late,
    int Absent,
    int Out,
    List<SupervisorRosterStudentDto> Students);

public sealed record SupervisorAlertDto(
    string Kind,
    string Title,
    string Body,
    System.DateTimeOffset At);
