/*
 * Immutable records carry one student's school-day progress: whether they are in school, check-in
 * and check-out times, per-period steps, and timestamped punches.
 */
namespace Minevo.Apps.ApiClient;

/// <summary>
/// Times and status are plain strings, so nothing here parses or checks their format.
/// </summary>
public sealed record DayPeriodStepDto(
    int PeriodNumber,
    string SubjectName,
    string StartsAt,
    string EndsAt,
    string Status);

public sealed record ChildDayProgressDto(
    Guid StudentId,
    DateOnly Date,
    bool InSchool,
    DateTimeOffset? CheckInAt,
    DateTimeOffset? CheckOutAt,
    List<DayPeriodStepDto> Periods);

public sealed record MonthDayPunchDto(string Type, DateTimeOffset At, string Title);
