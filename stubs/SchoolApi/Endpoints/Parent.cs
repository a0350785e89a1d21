// Part of the SchoolApi stand-in (the school's API server): what only the Parent app asks.
using Minevo.Apps.ApiClient;

namespace SchoolApi;

public static class ParentEndpoints
{
    public static void Map(RouteGroupBuilder api)
    {
    }

    public static ParentHomeworkDto Dto(State s, Homework h) =>
        new(h.Id, h.Title, h.Instructions, h.AssignedOn, h.DueOn, h.StudentId is null ? "واجب القسم" : "واجب خاص بطفلك",
            s.Classes.FirstOrDefault(c => c.Id == h.ClassId)?.Name);
}
