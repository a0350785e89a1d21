/*
 * Defines sealed positional records that hold data for a user, a school and a student, each with
 * value-based equality and init-only properties.
 */
using System;
using System.Collections.Generic;

namespace Minevo.Apps.ApiClient;

/// <summary>
/// Equality compares Roles and Permissions by list reference rather than contents, so two instances
/// holding separate but identical lists are unequal.
/// </summary>
public sealed record MeDto(
    Guid UserId,
    string Email,
    string DisplayName,
    string Locale,
    Guid? SchoolId,
    List<string> Roles,
    List<string> Permissions,
    bool IsPlatformAdmin);

public sealed record SchoolDto(
    Guid Id,
    string NameAr,
    string NameFr,
    string Wilaya,
    string Commune,
    string DefaultLocale,
    bool IsActive);

/// <summary>
/// Every parameter after QrCode defaults to null, so callers may pass only the six required values.
/// </summary>
public sealed record StudentDto(
    Guid Id,
    string FirstName,
    string LastName,
    DateOnly DateOfBirth,
    int GradeLevel,
    string QrCode,
    Guid? ClassRoomId = null,
    string? ClassName = null,
    string? PhotoUrl = null,
    string? Gender = null,
    string? Allergies = null,
    string? MedicalNotes = null,
    string? EmergencyPhone = null,
    string? NationalId = null,
    string? PreferredName = null,
    string? Wilaya = null,
    string? Neighborhood = null,
    DateOnly? EnrollmentDate = null);
