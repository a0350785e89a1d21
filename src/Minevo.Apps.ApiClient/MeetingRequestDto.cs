/*
 * Immutable meeting request for one student, with preferred date and time; note and staff reply
 * may be null.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Minevo.Apps.ApiClient;

public sealed record MeetingRequestDto(Guid Id, Guid StudentId, string StudentName, DateOnly PreferredDate, string PreferredTime, string? Note, string Status, string? StaffReply);
