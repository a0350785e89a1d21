/*
 * Inbox row per student: the last message's body, time and author, plus a count.
 */
using System;

namespace Minevo.Apps.ApiClient;

public sealed record NotebookInboxItemDto(
    Guid StudentId,
    string StudentName,
    string LastBody,
    DateTimeOffset LastAt,
    string LastAuthorName,
    int Count
);
