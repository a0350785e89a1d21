/*
 * Immutable records shaping a parent's view of one student's term results: nullable marks and
 * class, behaviour totals, and a list of per-item monitoring counts.
 */
using System;
using System.Collections.Generic;

namespace Minevo.Apps.ApiClient;

/// <summary>
/// One entry of the MonitoringItems list below, keyed by ItemId.
/// </summary>
public sealed record ParentMonitoringItemDto(
    Guid ItemId,
    string TitleAr,
    string PositiveLabelAr,
    string NegativeLabelAr,
    int Positive,
    int Negative,
    int Balance);

public sealed record ParentStudentAcademicsDto(
    Guid StudentId,
    string FirstName,
    string LastName,
    Guid? ClassRoomId,
    string? ClassName,
    string TermKey,
    decimal? ContinuousMark,
    decimal? QuizScore,
    decimal? ExamScore,
    decimal? Average,
    int TotalPositive,
    int TotalNegative,
    List<ParentMonitoringItemDto> MonitoringItems,
    bool HasEnrollment);
