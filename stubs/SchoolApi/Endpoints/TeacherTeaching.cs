// Part of the SchoolApi stand-in (the school's API server): the Teacher app's teaching jobs (grade book, monitoring, journal, seating, curriculum library, activities, insights).
using Minevo.Apps.ApiClient;

namespace SchoolApi;

public static class TeacherTeachingEndpoints
{
    public static void Map(RouteGroupBuilder api)
    {
    }

    /// <summary>Every seat of the grid; for a parent (<paramref name="mine"/> set) the other pupils stay anonymous.</summary>
    public static ClassSeatingDto Seating(State s, ClassRoom c, Guid? mine)
    {
        var g = c.Seating;
        var seats = new List<SeatCellDto>();
        for (var r = 0; r < g.Rows; r++)
            for (var t = 0; t < g.Tables; t++)
                for (var i = 0; i < g.Seats; i++)
                {
                    var a = g.Assign.FirstOrDefault(x => x.RowIndex == r && x.TableIndex == t && x.SeatIndex == i);
                    var p = a is null ? null : s.Pupil(a.StudentId);
                    var presence = p is null ? null : s.AttendanceOn(p.Id, State.Today)?.Status is { Length: > 0 } st ? st : "None";
                    seats.Add(new SeatCellDto(r, t, i, p is null ? null
                        : mine is null || p.Id == mine ? new SeatOccupantDto(p.Id, p.FirstName, p.LastName, p.Id == mine, presence)
                        : new SeatOccupantDto(null, "تلميذ", "", false)));
                }
        var unassigned = mine is not null ? new List<UnassignedStudentDto>() : s.InClass(c.Id).Where(p => g.Assign.All(x => x.StudentId != p.Id))
            .Select(p => new UnassignedStudentDto(p.Id, p.FirstName, p.LastName, s.AttendanceOn(p.Id, State.Today)?.Status)).ToList();
        var my = mine is null ? null : g.Assign.FirstOrDefault(x => x.StudentId == mine);
        return new ClassSeatingDto(c.Id, c.Name, g.Rows, g.Tables, g.Seats, seats, unassigned,
            my is null ? null : $"الصف {my.RowIndex + 1} · الطاولة {my.TableIndex + 1} · المقعد {my.SeatIndex + 1}");
    }

    public static CurriculumMediaDto Media(Content c, int order) =>
        new(c.MediaId!.Value, "Pdf", $"api/v1/curriculum/media/{c.MediaId}/file", c.TitleAr, c.Kind, order, null, c.File, "application/pdf");
}
