/*
 * Immutable positional record grouping an insight id, two required texts, optional titles and
 * labels, and the time it was shared.
 */
using System;
using System.Collections.Generic;

namespace Minevo.Apps.ApiClient;

public sealed record ParentLearningGuidanceDto(
    Guid InsightId,
    string SummaryAr,
    string RecommendationAr,
    string? ObjectiveTitleAr,
    string? SubjectNameAr,
    List<string>? EvidenceLabels,
    DateTimeOffset SharedAt);
