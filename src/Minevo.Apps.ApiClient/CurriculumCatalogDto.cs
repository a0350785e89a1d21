/*
 * Records holding a curriculum browse tree for one year code and a paged slice of lesson items.
 */
namespace Minevo.Apps.ApiClient;

public sealed record CurriculumBrowseTreeDto(
    string YearCode,
    List<CurriculumBrowseGradeDto> Grades);

/// <summary>
/// Content, media and file fields are nullable, so an item may lack them.
/// </summary>
public sealed record CurriculumBrowseItemDto(
    Guid LessonId,
    Guid? ContentId,
    Guid? MediaId,
    string TitleAr,
    string Kind,
    string SubjectNameAr,
    int GradeLevel,
    string PublishStatus,
    bool NeedsManualReview,
    string? OriginalFileName,
    string? MimeType,
    string? MediaUrl);

public sealed record CurriculumBrowseItemsDto(
    int Total,
    int Skip,
    int Take,
    List<CurriculumBrowseItemDto> Items);
