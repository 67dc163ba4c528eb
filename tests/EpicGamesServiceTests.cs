/*
 * Tests how the Epic service starts up against the SDK and engine classes in this process, and
 * expects its user queries to throw. Whether Initialize quits the game or keeps ticking depends on
 * the launcher flag. The constructor clears the launcher flag and quitRequested before each test,
 * because both are static and would otherwise carry over from the previous test.
 */
using System;
using System.IO;
using System.Threading;
using Epic.OnlineServices.Platform;
using SoldeNix.PlatformServices;
using SoldeNix.PlatformServices.EGS;
using SoldeNix.ServiceLocator;
using UnityEngine;
using Xunit;

// The engine and SDK stand-ins keep their state process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EpicGamesServiceTests
{
    readonly EpicGamesService service = new EpicGamesService();

    public EpicGamesServiceTests()
    {
        Application.quitRequested = false;
        PlatformInterface.startedThroughLauncher = false;
    }

    /// <summary>
    /// Runs the engine's frames for a span of wall-clock time, sleeping 1 ms between frames so the
    /// loop does not spin; a coroutine waiting on WaitForSecondsRealtime moves on only once its
    /// time has passed.
    /// </summary>
    static void RunFrames(double seconds)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (DateTime.UtcNow < end)
        {
            MonoBehaviour.RunFrame();
            Thread.Sleep(1);
        }
    }

    [Fact]
    public void Initialize_OutsideTheLauncher_QuitsAndEndsReady()
    {
        // StartCoroutine steps Initialize to its first yield before returning, so these assertions
        // read the state it reached without any frame being run.
        service.StartCoroutine(service.Initialize());
        var platform = PlatformInterface.lastCreated;

        Assert.True(platform.released);
        Assert.False(PlatformInterface.initialized);
        Assert.True(Application.quitRequested);
        Assert.Equal(ServiceInitializationStatus.Ready, service.InitializationStatus);
        // No frame ran, so the released platform was never ticked.
        Assert.Equal(0, platform.ticks);
    }

    [Fact]
    public void Initialize_ThroughTheLauncher_TicksUntilQuit()
    {
        PlatformInterface.startedThroughLauncher = true;
        service.StartCoroutine(service.Initialize());
        var platform = PlatformInterface.lastCreated;
        RunFrames(0.3);

        Assert.False(Application.quitRequested);
        // About 300 frames run in 0.3 s, yet only 2 to 7 ticks are allowed, so ticking must repeat
        // and be paced rather than happen once per frame; the width of the range absorbs
        // scheduling delays.
        Assert.InRange(platform.ticks, 2, 7);
        service.Quit();
        var ticks = platform.ticks;
        RunFrames(0.2);
        // The count read right after Quit must not grow while more frames run.
        Assert.Equal(ticks, platform.ticks);
    }

    [Fact]
    public void Initialize_WhileTheSdkIsUp_StillCreatesAPlatform()
    {
        PlatformInterface.startedThroughLauncher = true;
        service.StartCoroutine(service.Initialize());
        var second = new EpicGamesService();
        second.StartCoroutine(second.Initialize());

        // The SDK's Initialize answers AlreadyConfigured here, because the first service already
        // started it, yet the second service is expected to reach Ready and keep its platform
        // unreleased.
        Assert.Equal(ServiceInitializationStatus.Ready, second.InitializationStatus);
        Assert.False(PlatformInterface.lastCreated.released);
        second.Quit();
        service.Quit();
    }

    [Fact]
    public void Describe_NamesTheStoreWithoutUsers()
    {
        Assert.Equal("EGS Service", service.Name);
        Assert.False(service.SupportsUsers || service.SupportsMultipleUsers());
        Assert.True(service.SupportsQuit);
        Assert.Equal("en-us", service.GetLanguage());
        Assert.Equal(Path.Combine("a", "b"), service.Combine("a", "b"));
    }

    [Fact]
    public void UserQueries_AreNotSupported()
    {
        Assert.Throws<NotSupportedException>(() => service.GetActiveUsers());
        Assert.Throws<NotSupportedException>(() => service.GetUser(null));
        Assert.Throws<NotSupportedException>(() => service.GetLaunchUser());
        Assert.Throws<NotSupportedException>(() => service.ShowSignInModal(false, null));
        Assert.Throws<NotSupportedException>(() => service.OpenOrCreate((IUser)null, "save", null));
    }
}
