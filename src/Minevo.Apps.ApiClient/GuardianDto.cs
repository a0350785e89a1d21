/*
 * Immutable guardian record with id, names, phone and email, compared by value.
 */
namespace Minevo.Apps.ApiClient;

public sealed record GuardianDto(Guid Id, string FirstName, string LastName, string Phone, string Email);
