/*
 * Positional record for an AI draft; the media list and curriculum lesson ID default to null when
 * omitted.
 */
namespace Minevo.Apps.ApiClient;

public sealed record AiDraftDto(Guid Id, string Action, string Content, string Status, Guid? StudentId, List<AiMediaRefDto>? Media = null, Guid? CurriculumLessonId = null);
