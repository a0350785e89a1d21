/*
 * Immutable class-room record; QR code and teacher name are optional and default to null.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Minevo.Apps.ApiClient;

public sealed record ClassRoomDto(Guid Id, string Name, int GradeLevel, Guid AcademicYearId, string? QrCode = null, string? TeacherName = null);
