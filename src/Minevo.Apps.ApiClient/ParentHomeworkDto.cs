namespace Minevo.Apps.ApiClient;

/// <summary>Homework row for parent portal (no free-text source string).</summary>
public sealed record ParentHomeworkDto(
    Guid Id,
    string Title,
    string Instructions,
    DateOnly AssignedOn,
    DateOnly? DueOn,
    /// <summary>Safe friendly label from teacher source kind; never raw DB or server-path text.</summary>
    string? FriendlySourceLabel = null,
    string? ClassName = null);
