// Starts the licence server stand-in (see Server.cs): dotnet run --project stubs/LicenseServer [port]
using System.Net;

var server = new LicenseServer.Server();
server.Start(args.Length > 0 ? int.Parse(args[0]) : LicenseServer.Server.DefaultPort);
Console.WriteLine($"Licence server stand-in on {IPAddress.Loopback}:{server.Port}; it refuses every login. Ctrl+C stops it.");
Thread.Sleep(Timeout.Infinite);
