/*
 * One message in a thread; AuthorRole and AuthorName default to null when omitted.
 */
using System;

namespace Minevo.Apps.ApiClient;

public sealed record NotebookMessageDto(
    Guid Id,
    Guid ThreadId,
    string Body,
    bool IsImportant,
    DateTimeOffset SentAt,
    string? AuthorRole = null,
    string? AuthorName = null
);
