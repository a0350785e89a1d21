/*
 * Record for one student learning insight, holding its status, trend, text, counts and the
 * evidence items behind it.
 */
namespace Minevo.Apps.ApiClient;

/// <summary>
/// Record equality compares Evidence by list reference, not by its items.
/// </summary>
public sealed record LearningInsightDto(
    Guid Id,
    Guid StudentId,
    Guid? LearningObjectiveId,
    Guid? CurriculumLessonId,
    string SubjectNameAr,
    string ObjectiveTitleAr,
    string Status,
    string Trend,
    string Confidence,
    int EvidenceCount,
    double? RecentAveragePercent,
    string SummaryAr,
    string RecommendationAr,
    List<LearningEvidenceItemDto> Evidence,
    string AttendanceContextAr,
    bool SharedWithParent,
    Guid? LinkedSupportDraftId,
    DateTimeOffset GeneratedAt,
    bool CanCreateSupportActivity,
    string? YearCode = null);
