namespace Minevo.Apps.ApiClient;

/// <summary>Teacher classic homework row.</summary>
public sealed record HomeworkDto(
    Guid Id,
    Guid ClassRoomId,
    string Title,
    string Instructions,
    DateOnly AssignedOn,
    DateOnly? DueOn);
