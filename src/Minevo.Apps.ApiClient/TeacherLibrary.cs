/*
 * Records describing teacher library subjects and units, each carrying its lesson count.
 */
namespace Minevo.Apps.ApiClient;

public sealed record TeacherLibrarySubjectDto(
    string Code,
    string NameAr,
    int LessonCount);

public sealed record TeacherLibraryUnitDto(
    Guid Id,
    string TitleAr,
    int GradeLevel,
    int Term,
    int LessonCount);
