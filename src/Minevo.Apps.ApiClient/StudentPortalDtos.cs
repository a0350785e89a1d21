/*
 * Immutable records for behaviour monitoring items and for a student's positive and negative
 * counts per item.
 */
using System;

namespace Minevo.Apps.ApiClient;

/// <summary>أداة تقييم سلوكي (إيجابي / سلبي).</summary>
public sealed record MonitoringItemDto(
    Guid Id,
    int SortOrder,
    string TitleAr,
    string PositiveLabelAr,
    string NegativeLabelAr,
    bool IsActive);

/// <summary>
/// Carries the same counts as the parent item record, without the labels.
/// </summary>
public sealed record StudentMonitoringItemScoreDto(
    Guid ItemId,
    string TitleAr,
    int Positive,
    int Negative,
    int Balance);
