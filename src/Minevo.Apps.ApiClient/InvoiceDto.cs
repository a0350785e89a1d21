/*
 * Positional record for an invoice, with a decimal amount and a date-only due day.
 */
namespace Minevo.Apps.ApiClient;

public sealed record InvoiceDto(Guid Id, Guid StudentId, decimal Amount, string Currency, string Status, DateOnly DueOn);
