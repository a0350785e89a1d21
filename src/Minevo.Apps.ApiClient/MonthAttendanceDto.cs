/*
 * Positional record holding one student's attendance counts and rates for a single month, with
 * per-day summaries in Days.
 */
using System;
using System.Collections.Generic;

namespace Minevo.Apps.ApiClient;

public sealed record MonthAttendanceDto(
    Guid StudentId,
    int Year,
    int Month,
    int SchoolDays,
    int PresentDays,
    int LateDays,
    int AbsentDays,
    int UnrecordedDays,
    double PresenceRate,
    double AbsenceRate,
    List<MonthDaySummaryDto> Days
);
