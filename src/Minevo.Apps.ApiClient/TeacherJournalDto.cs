/*
 * Journal summaries holding session totals, working-day counts and slots.
 */
namespace Minevo.Apps.ApiClient;

/// <summary>
/// The week variant also carries its start and end dates.
/// </summary>
public sealed record TeacherJournalWeekDto(DateOnly WeekStart, DateOnly WeekEnd, int TotalSessions, int WorkingDays, List<TeacherJournalSlotDto> Slots);

public sealed record TeacherJournalDto(int TotalSessions, int WorkingDays, List<TeacherJournalSlotDto> Slots);
