/*
 * One day within a month summary: status text, school-day flag, nullable check-in, check-out and
 * meal times, plus its punches.
 */
using System;
using System.Collections.Generic;

namespace Minevo.Apps.ApiClient;

public sealed record MonthDaySummaryDto(
    DateOnly Date,
    string Status,
    bool IsSchoolDay,
    DateTimeOffset? CheckInAt,
    DateTimeOffset? CheckOutAt,
    DateTimeOffset? MealAt,
    List<MonthDayPunchDto> Punches
);
