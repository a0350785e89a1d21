/*
 * Records describing one student's school date and that day's timestamped events.
 */
namespace Minevo.Apps.ApiClient;

public sealed record ChildDayEventDto(Guid Id, string Type, DateTimeOffset OccurredAt, string Title, string? Body, string IconKey);

public sealed record ChildDayDto(Guid StudentId, DateOnly SchoolDate, List<ChildDayEventDto> Events);
