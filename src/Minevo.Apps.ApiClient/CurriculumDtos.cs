/*
 * Immutable records carry a lesson's curriculum detail, with the lesson record holding lists of
 * content and media records; the last three media fields default to null, so callers may omit
 * them.
 */
namespace Minevo.Apps.ApiClient;

/// <summary>
/// Read-only lesson detail with its contents and media.
/// </summary>
public sealed record CurriculumLessonDetailDto(
    Guid Id, string TitleAr, string? SubjectNameAr, string? SubjectCode,
    int GradeLevel, int Term, string? UnitTitleAr,
    string? Competency, string? Indicators,
    string PublishStatus, string? LessonKind,
    List<CurriculumContentDto> Contents, List<CurriculumMediaDto> Media);

/// <summary>
/// One content entry of a lesson, with its own PublishStatus apart from the lesson's; every text
/// field except PublishStatus may be null.
/// </summary>
public sealed record CurriculumContentDto(
    Guid Id, string? ContentKind, string? TitleAr, string? BodyAr,
    string? SimplifiedForParent, string? SimplifiedForStudent,
    string? IdeaText, string? ExampleText, string? HintsText,
    string PublishStatus);

/// <summary>
/// A media reference.
/// </summary>
public sealed record CurriculumMediaDto(
    Guid Id, string? MediaKind, string Url, string? TitleAr, string? CaptionAr,
    int SortOrder, int? DurationSeconds,
    string? OriginalFileName = null, string? MimeType = null, long? SizeBytes = null);
