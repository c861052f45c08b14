// Stand-in for the university web server: `dotnet run --project stubs/Server` serves it on https://127.0.0.1:443.
using Server;

ServerApp.Start().WaitForShutdown();
