/*
 * Record for one dated observation, with an optional percent score and optional source, objective
 * and lesson ids.
 */
namespace Minevo.Apps.ApiClient;

public sealed record LearningEvidenceItemDto(
    string SourceType,
    string Label,
    double? PercentScore,
    DateOnly ObservedOn,
    Guid? SourceId = null,
    Guid? LearningObjectiveId = null,
    Guid? CurriculumLessonId = null);
