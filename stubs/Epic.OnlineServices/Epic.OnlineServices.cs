/*
 * Stand-in for the Epic Online Services C# SDK, which no registry serves. It holds only the members
 * that EpicGamesService calls or sets, keeps the SDK's state in this process and talks to no
 * service. No store launcher exists here, so the launcher check answers that the game was not
 * started through one; only the tests may say otherwise.
 */
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("SoldeNix.PlatformServices.EGS.Tests")]

namespace Epic.OnlineServices
{
    public enum Result
    {
        Success,
        NoChange,
        NotFound,
        InvalidParameters,
        AlreadyConfigured
    }

    public class Handle
    {
    }
}

namespace Epic.OnlineServices.Platform
{
    public class InitializeOptions
    {
        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
    }

    public class ClientCredentials
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
    }

    public class Options
    {
        public string ProductId { get; set; }
        public string SandboxId { get; set; }
        public string DeploymentId { get; set; }
        public ClientCredentials ClientCredentials { get; set; }
        public uint TickBudgetInMilliseconds { get; set; }
    }

    public class PlatformInterface : Handle
    {
        internal static bool initialized;

        /// <summary>Whether the game was started through the store launcher: tests alone set it.</summary>
        internal static bool startedThroughLauncher;

        internal static PlatformInterface lastCreated;
        internal int ticks;
        internal bool released;

        public static Result Initialize(InitializeOptions options)
        {
            if (string.IsNullOrEmpty(options.ProductName) || string.IsNullOrEmpty(options.ProductVersion))
            {
                return Result.InvalidParameters;
            }
            if (initialized)
            {
                return Result.AlreadyConfigured;
            }
            initialized = true;
            return Result.Success;
        }

        /// <summary>Null unless the SDK is initialized and the product, sandbox and deployment are named.</summary>
        public static PlatformInterface Create(Options options)
        {
            if (!initialized || string.IsNullOrEmpty(options.ProductId) || string.IsNullOrEmpty(options.SandboxId)
                || string.IsNullOrEmpty(options.DeploymentId))
            {
                return null;
            }
            return lastCreated = new PlatformInterface();
        }

        public static Result Shutdown()
        {
            initialized = false;
            return Result.Success;
        }

        public Result CheckForLauncherAndRestart()
        {
            return startedThroughLauncher ? Result.NoChange : Result.NotFound;
        }

        /// <summary>Counts the tick; the platform has no pending work here.</summary>
        public void Tick()
        {
            ticks++;
        }

        public void Release()
        {
            released = true;
        }
    }
}
