/*
 * Positional record for one media reference, ordered by its integer SortOrder.
 */
namespace Minevo.Apps.ApiClient;

public sealed record AiMediaRefDto(string MediaKind, string Url, string TitleAr, string CaptionAr, int SortOrder);
