/*
 * Immutable records with value equality that hold lesson data: teacher lessons, family catalog
 * subjects with their lessons, and curriculum lesson list entries.
 */
using System;
using System.Collections.Generic;

namespace Minevo.Apps.ApiClient;

public sealed record TeacherLessonDto(
    Guid Id, Guid ClassRoomId, string Subject, string Title, string Summary, string Goal,
    string TeacherMethod, string WorkedExample, string PracticePrompt, string ParentTip, string LessonKind);

/// <summary>
/// Lessons is a List, so record equality compares the list reference rather than its items.
/// </summary>
public sealed record FamilyCatalogSubjectDto(string Subject, List<FamilyCatalogLessonDto> Lessons);
/// <summary>
/// Both ids default to null, so either, both or neither may be set.
/// </summary>
public sealed record FamilyCatalogLessonDto(string Title, string LessonKind, Guid? TeacherLessonId = null, Guid? CurriculumLessonId = null);

public sealed record CurriculumLessonListDto(Guid Id, string TitleAr, string SubjectNameAr, int GradeLevel, int Term, string UnitTitleAr, string PublishStatus, string LessonKind, int MediaCount, int ContentCount);
