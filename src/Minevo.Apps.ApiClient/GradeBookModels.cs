/*
 * Immutable records holding one term's grade book as per-student rows; quiz, exam and average may
 * be null.
 */
namespace Minevo.Apps.ApiClient;

public sealed record GradeBookRowDto(
    Guid StudentId,
    string FirstName,
    string LastName,
    decimal ContinuousMark,
    decimal? QuizScore,
    decimal? ExamScore,
    decimal? Average);

public sealed record GradeBookDto(
    string TermKey,
    List<GradeBookRowDto> Rows);
