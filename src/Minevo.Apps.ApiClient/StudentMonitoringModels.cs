/*
 * Immutable records for one term's class monitoring board, holding the item list and one row per
 * student.
 */
namespace Minevo.Apps.ApiClient;

/// <summary>
/// Each student row holds positive and negative totals, a continuous mark and that student's own
/// item scores.
/// </summary>
public sealed record StudentMonitoringRowDto(
    Guid StudentId,
    string FirstName,
    string LastName,
    int TotalPositive,
    int TotalNegative,
    decimal ContinuousMark,
    List<StudentMonitoringItemScoreDto> Items);

public sealed record ClassMonitoringBoardDto(
    string TermKey,
    List<MonitoringItemDto> Items,
    List<StudentMonitoringRowDto> Students);
