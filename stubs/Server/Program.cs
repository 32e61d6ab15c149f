// Stand-in for the hospital's REST API and news feed: an ASP.NET Core minimal API on 127.0.0.1
// that does the work of every route the app's services call, on state kept in memory and seeded
// from seed.json beside it.
//   dotnet run --project stubs/Server -- --port 5080     (port 0: any free port; --seed path)
using NorvaTec.Server;

int port = 5080;
string seedPath = null;
for (int i = 0; i + 1 < args.Length; i++)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    if (args[i] == "--seed") seedPath = args[i + 1];
}

var server = await HospitalServer.StartAsync(port, seedPath);
Console.WriteLine("Hospital API stand-in listening on " + server.Url + " (news feed: " + server.Url + "/news/rss.xml)");
await server.App.WaitForShutdownAsync();
