// Plays the engine's and the game's part: starts the platform as the game does, then opens save
// storage on a drive, saves a text under a file name and loads it back.
// Usage: dotnet run --project example -- <drive> <file> <text>
using System;
using SoldeNix.PlatformServices;
using SoldeNix.PlatformServices.EGS;
using SoldeNix.ServiceLocator;
using UnityEngine;

var service = new EpicGamesService();
service.StartCoroutine(service.Initialize());
while (!Application.quitRequested && service.InitializationStatus == ServiceInitializationStatus.NotInitialized)
{
    MonoBehaviour.RunFrame();
}
Console.WriteLine(Application.quitRequested
    ? "Launcher check: not started through the store launcher; the game quits"
    : "Launcher check: started through the store launcher; the platform ticks");
Console.WriteLine("Status: " + service.InitializationStatus);

Console.WriteLine("Persistent data: " + Application.persistentDataPath);
service.OpenOrCreate(args[0], (opened, storage) =>
{
    Console.WriteLine("Open: " + opened);
    storage.SaveBlob(args[1], args[2], saved => Console.WriteLine("Save: " + saved));
    storage.LoadBlob(args[1], (StorageResult loaded, string text) => Console.WriteLine("Load: " + loaded + " " + text));
});
