/*
 * Immutable records carry supervisor data: student search hits, notes, recess yard state with its
 * issues, and pickup lookups listing guardians.
 */
using System;
using System.Collections.Generic;

namespace Minevo.Apps.ApiClient;

public sealed record SupervisorStudentHitDto(Guid Id, string FirstName, string LastName, string ClassName, string Status, string? PhotoUrl);

public sealed record SupervisorNoteDto(
    Guid Id, Guid StudentId, string StudentName, string Kind, string Body, bool NeedsFollowUp, DateTimeOffset At);

/// <summary>
/// Record equality compares the Issues list by reference, not by its items, so two states holding
/// equal alerts in different lists are unequal.
/// </summary>
public sealed record RecessStateDto(
    Guid? WatchId, string? YardName, int Headcount, DateTimeOffset? StartedAt, List<SupervisorAlertDto> Issues);

public sealed record SupervisorGuardianDto(Guid Id, string Name, string Phone, bool CanPickup, string Kind);

/// <summary>
/// People is a mutable List, so callers can change it even though the record is immutable.
/// </summary>
public sealed record SupervisorPickupLookupDto(Guid StudentId, string StudentName, string ClassName, List<SupervisorGuardianDto> People);
