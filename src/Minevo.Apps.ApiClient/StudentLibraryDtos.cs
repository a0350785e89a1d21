/*
 * Immutable records for student library subjects and items.
 */
namespace Minevo.Apps.ApiClient;

public sealed record StudentLibrarySubjectDto(
    string Code,
    string NameAr,
    int ItemCount);

/// <summary>
/// ContentId is nullable, so an item can lack one.
/// </summary>
public sealed record StudentLibraryItemDto(
    Guid LessonId,
    Guid? ContentId,
    string TitleAr,
    string ContentKind,
    string SubjectNameAr,
    int GradeLevel,
    string UnitTitleAr,
    string Source,
    List<CurriculumMediaDto> Media);
