/*
 * Immutable record giving a teacher library lesson's full detail, with content and media lists
 * instead of counts.
 */
namespace Minevo.Apps.ApiClient;

public sealed record TeacherLibraryLessonDetailDto(
    Guid Id,
    string TitleAr,
    string SubjectNameAr,
    string SubjectCode,
    int GradeLevel,
    int Term,
    string UnitTitleAr,
    string ContentSource,
    List<CurriculumContentDto> Contents,
    List<CurriculumMediaDto> Media,
    bool AssignedToClass);
