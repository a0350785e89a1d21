/*
 * Immutable records describe a classroom's weekly timetable as a list of timed subject slots.
 */
namespace Minevo.Apps.ApiClient;

/// <summary>
/// DayOfWeek is a plain int, and SubjectName and WeekCycle default to null and 0 when omitted.
/// </summary>
public sealed record ScheduleSlotDto(
    int DayOfWeek,
    TimeOnly StartsAt,
    TimeOnly EndsAt,
    Guid SubjectId,
    Guid? StaffId,
    string? SubjectName = null,
    int WeekCycle = 0);

public sealed record WeeklyScheduleDto(
    Guid Id,
    Guid ClassRoomId,
    List<ScheduleSlotDto> Slots);
