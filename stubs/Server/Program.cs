// Start of the web-service replacement: `dotnet run --project stubs/Server -- <port> [seed.json]`, serves until killed.
namespace IxnoServer;

static class Program
{
	static void Main(string[] args)
	{
		var server = new WebServer();
		server.Start(args.Length > 0 ? int.Parse(args[0]) : 8080, args.Length > 1 ? args[1] : null);
		Console.WriteLine("IxnoServer listening on " + server.BaseUrl);
		Thread.Sleep(Timeout.Infinite);
	}
}
