/*
 * Immutable records for session types and one dated day's plan of numbered teaching periods.
 */
namespace Minevo.Apps.ApiClient;

public sealed record TeacherSessionTypeDto(Guid Id, string Code, string LabelAr, string ColorClass, int SortOrder);

/// <summary>
/// Both class fields are nullable, so a period may have no class.
/// </summary>
public sealed record TeacherDaySessionDto(int PeriodNumber, string SessionType, Guid? ClassRoomId, string? ClassName, string? Notes);

public sealed record TeacherDayPlanDto(string DayNameAr, DateOnly Date, List<TeacherDaySessionDto> Sessions);
