// Part of the SchoolApi stand-in (the school's API server): `dotnet run --project stubs/SchoolApi [-- URL | --urls URL]`.
using SchoolApi;

var i = Array.IndexOf(args, "--urls");
var url = i >= 0 && i + 1 < args.Length ? args[i + 1] : args.FirstOrDefault(a => a.StartsWith("http")) ?? SchoolApiServer.DefaultUrl;
var app = await SchoolApiServer.StartAsync(url);
Console.WriteLine($"SchoolApi stand-in listening on {url} (Ctrl+C to stop)");
await app.WaitForShutdownAsync();
