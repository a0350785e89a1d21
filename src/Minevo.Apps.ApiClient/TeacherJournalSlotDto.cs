/*
 * Immutable record for one teacher journal slot by weekday and period; the last three values are
 * optional.
 */
namespace Minevo.Apps.ApiClient;

public sealed record TeacherJournalSlotDto(
    Guid? Id,
    DayOfWeek DayOfWeek,
    int PeriodNumber,
    string SessionType,
    Guid? ClassRoomId,
    string? ClassName,
    string? Notes,
    DateOnly? EffectiveDate = null,
    DateOnly? CalendarDate = null,
    bool IsOverride = false);
