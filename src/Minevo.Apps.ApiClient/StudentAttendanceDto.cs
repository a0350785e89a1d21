/*
 * Attendance status for one student, with nullable check-in and check-out times.
 */
namespace Minevo.Apps.ApiClient;

public sealed record StudentAttendanceDto(Guid StudentId, string Status, DateTimeOffset? CheckInAt, DateTimeOffset? CheckOutAt);
