/*
 * Positional record for a notification whose user and student IDs may both be null.
 */
namespace Minevo.Apps.ApiClient;

public sealed record NotificationDto(
    Guid Id,
    Guid? UserId,
    Guid? StudentId,
    string EventKey,
    string Title,
    string Body,
    DateTimeOffset CreatedAtNotify);
