// Stand-in for the launcher's account and store web API, which can't be had here.
// Start: dotnet run --project stubs/GameLauncherApi -- --urls http://127.0.0.1:5080
GameLauncherApi.StandInServer.Build(args).Run();
