/*
 * Immutable record summarising a teacher library lesson for a card listing.
 */
namespace Minevo.Apps.ApiClient;

public sealed record TeacherLibraryLessonCardDto(
    Guid Id,
    string TitleAr,
    string UnitTitleAr,
    int GradeLevel,
    int Term,
    string ContentSource,
    List<string> ContentKinds,
    int MediaCount,
    bool AssignedToClass);
