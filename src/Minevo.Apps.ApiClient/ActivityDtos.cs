/*
 * Positional records for a draft activity and its questions; a draft nests its question records
 * and refers to its source lesson and chunks by id.
 */
namespace Minevo.Apps.ApiClient;

using System;
using System.Collections.Generic;

public sealed record ActivityQuestionDto(
    Guid Id,
    string Type,
    string Text,
    List<string> Options,
    string ExpectedAnswer,
    string Explanation,
    string LearningObjective,
    string Difficulty);

/// <summary>
/// Record equality compares the List members by reference, not by contents; the last three
/// parameters default to null and may be omitted.
/// </summary>
public sealed record ActivityDraftDto(
    Guid Id,
    string Title,
    string Instructions,
    List<string> LearningObjectives,
    List<ActivityQuestionDto> Questions,
    string Difficulty,
    int EstimatedDurationMinutes,
    Guid SourceLessonId,
    List<Guid> SourceChunkIds,
    bool AiGenerated,
    string Status,
    string ActivityType,
    string Language,
    string? TeacherNotes = null,
    string? FriendlySourceLabel = null,
    Guid? LinkedHomeworkId = null);
