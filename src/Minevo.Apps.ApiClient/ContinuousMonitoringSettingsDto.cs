/*
 * Carries the monitoring mark settings that the client reads and saves as one record.
 */
namespace Minevo.Apps.ApiClient;

public sealed record ContinuousMonitoringSettingsDto(
    decimal BaseMark,
    decimal MaxMark,
    decimal PointCoefficient,
    decimal CeilingNeg0To3,
    decimal CeilingNeg4To7,
    decimal CeilingNeg8To11,
    decimal CeilingNeg12Plus);
