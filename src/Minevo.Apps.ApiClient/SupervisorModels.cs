/*
 * Immutable positional records carrying attendance counts, staff profile details and per-day or
 * per-person tallies, with the today and profile records nesting lists of alert and class records.
 */
namespace Minevo.Apps.ApiClient;

/// <summary>
/// Record equality compares Alerts by list reference, so two instances with equal counts but
/// separate lists are unequal.
/// </summary>
public sealed record SupervisorTodayDto(
    int Present,
    int Late,
    int Absent,
    int FollowUp,
    int MealsEaten,
    int TotalStudents,
    string? OpenYard,
    int OpenYardHeadcount,
    List<SupervisorAlertDto> Alerts
);

public sealed record SupervisorProfileClassDto(Guid Id, string Name, int StudentCount);

public sealed record SupervisorProfileDto(
    Guid StaffId,
    string Name,
    string? StaffType,
    string? PortalCode,
    int ClassCount,
    int StudentCount,
    List<SupervisorProfileClassDto> Classes
);

public sealed record SupervisorDayStatDto(DateOnly Date, int Present, int Late, int Absent);
public sealed record SupervisorPersonStatDto(Guid Id, string Name, int Present, int Late, int Absent);
