/*
 * Immutable records for a lite activity draft, a library scope, and a browse tree of grades,
 * subjects and per-kind counts.
 */
using System;
using System.Collections.Generic;

namespace Minevo.Apps.ApiClient;

public sealed record ActivityDraftLiteDto(
    Guid Id,
    string Title,
    string Status,
    string ActivityType,
    Guid SourceLessonId);

public sealed record TeacherLibraryScopeDto(
    bool Unrestricted,
    bool Empty,
    List<int>? GradeLevels,
    List<string>? SubjectNamesAr,
    string? SummaryAr);

public sealed record CurriculumBrowseKindCountDto(string Kind, int Count);

public sealed record CurriculumBrowseSubjectDto(
    string Code,
    string NameAr,
    int Count,
    List<CurriculumBrowseKindCountDto>? Kinds);

/// <summary>
/// Root of the browse tree: each grade carries a count and possibly null subject entries, which may
/// themselves list kind counts.
/// </summary>
public sealed record CurriculumBrowseGradeDto(
    int GradeLevel,
    int Count,
    List<CurriculumBrowseSubjectDto>? Subjects);
