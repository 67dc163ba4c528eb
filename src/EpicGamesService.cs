/*
 * Connects the game to Epic Online Services. Initialize starts the SDK, creates a platform
 * instance with the product's deployment and client credentials, and asks the SDK whether the game
 * must be relaunched through the store launcher. If a relaunch is needed, the game quits.
 * Otherwise a coroutine ticks the platform until Quit clears the shared m_platform field, which
 * ends the loop. Storage is opened per drive with no user attached, and every user query throws
 * NotSupportedException, matching the capability flags.
 */
using SoldeNix.ServiceLocator;
using UnityEngine;

using Epic.OnlineServices.Platform;
using System.IO;
using System;
using System.Collections;

using Result = Epic.OnlineServices.Result;
using Handle = Epic.OnlineServices.Handle;

namespace SoldeNix.PlatformServices.EGS
{
    public class EpicGamesService : MonoBehaviour, IPlatform, IStorageService, IUserService
    {
        const bool useFileStreams = false;

        static readonly string EPIC_PRODUCTVERSION = Application.version;
        const string EPIC_PRODUCTNAME = "Ooblets";
        const string EPIC_PRODUCTID = "YOUR_PRODUCT_ID";

        // EGS client and secret key.
        const string EPIC_CLIENTID = "YOUR_CLIENT_ID";
        const string EPIC_CLIENTSECRET = "YOUR_CLIENT_SECRET";

        /// <summary>
        /// Set only by Initialize and cleared by Quit. InternalUpdate keeps ticking while this is
        /// non-null, so clearing it is what stops the tick loop.
        /// </summary>
        private Epic.OnlineServices.Platform.PlatformInterface m_platform = null;

        /// <summary>
        /// Releases this platform instance before shutting down the SDK as a whole, then clears the
        /// field so the tick coroutine exits on its next pass. Expects Initialize to have created
        /// the platform; with a null field, Release throws NullReferenceException.
        /// </summary>
        public void Quit()
        {
            m_platform.Release();
            Epic.OnlineServices.Platform.PlatformInterface.Shutdown();
            m_platform = null;
            UnityEngine.Application.Quit();
        }

        const string EPIC_ARGS_AUTHPASSWORD = "-AUTH_PASSWORD=";
        const string EPIC_ARGS_AUTHTYPE = "-AUTH_TYPE=";
        const string EPIC_ARGS_AUTHTYPEVALUE = "exchangecode";

        /// <summary>
        /// Runs as a Unity coroutine but finishes in a single step. Each failure sets the status to
        /// Failed before throwing, so callers polling InitializationStatus see it.
        /// AlreadyConfigured is accepted, so a repeated call still goes on to create a platform.
        /// </summary>
        public System.Collections.IEnumerator Initialize()
        {
           
            Debug.Log("Initializing Epic Platform");

            var initOptions = new Epic.OnlineServices.Platform.InitializeOptions();
            initOptions.ProductName = EPIC_PRODUCTNAME;
            initOptions.ProductVersion = EPIC_PRODUCTVERSION;
            Epic.OnlineServices.Result initResult = Epic.OnlineServices.Platform.PlatformInterface.Initialize(initOptions); 
            if (initResult != Epic.OnlineServices.Result.Success && initResult != Epic.OnlineServices.Result.AlreadyConfigured)
            {
                InitializationStatus = ServiceInitializationStatus.Failed;
                throw new ApplicationException("Epic Online Services did not initialize correctly.");
            }

            const float EPIC_TICKRATE = 0.1f;

            var credentials = new Epic.OnlineServices.Platform.ClientCredentials
            {
                ClientId = EPIC_CLIENTID,
                ClientSecret = EPIC_CLIENTSECRET
            };

            var epicOptions = new Epic.OnlineServices.Platform.Options
            {
                DeploymentId = "YOUR_DEPLOYMENT_ID",
                SandboxId = "YOUR_SANDBOX_ID",
                TickBudgetInMilliseconds = 1,
                ProductId = EPIC_PRODUCTID,
                ClientCredentials = credentials
            };

            m_platform = Epic.OnlineServices.Platform.PlatformInterface.Create(epicOptions);
            if (null == m_platform)
            {
                InitializationStatus = ServiceInitializationStatus.Failed;
                throw new ApplicationException("Epic Online Services Platform could not be created.");
            }

            // NoChange means the game may keep running under the launcher. Any other result makes
            // the game quit.
            initResult = m_platform.CheckForLauncherAndRestart();

            if (initResult != Epic.OnlineServices.Result.NoChange)
            {
                Quit();
            }
            else
            {
                StartCoroutine(InternalUpdate());
            }

            // Set on both branches, so the status also becomes Ready after Quit has been called.
            InitializationStatus = ServiceInitializationStatus.Ready;

            yield break;
        }

        public event PlatformSuspendEventHandler SuspendEvent;
        public event PlatformResumeEventHandler ResumeEvent;
        public event PlatformShutdownEventHandler ShutdownEvent;
        public event OnUserSignIn UserSignInEvent;
        public event OnUserSignOut UserSignOutEvent;
        public event ControllerPairingChangedEventHandler ControllerPairingChangedEvent;

        public bool SupportsAchievements => false;

        public bool SupportsRichPresence => false;

        public bool SupportsUsers => false;

        public bool SupportsQuit => true;

        public string Name => "EGS Service";

        public ServiceInitializationStatus InitializationStatus { get; private set; }
        public bool SupportsPlayerPrefs => true;
        public bool RequiresAssociatedUser => false;

        public bool RequiresControllerUserBinding => false;

        /// <summary>
        /// Reused on every pass, so the platform ticks about every 0.06 seconds of real time,
        /// independent of Time.timeScale.
        /// </summary>
        private UnityEngine.WaitForSecondsRealtime m_wait = new WaitForSecondsRealtime(0.06f);
        private IEnumerator InternalUpdate()
        {
   
            // Tick lets the SDK process pending work and callbacks within the 1 ms budget set in
            // the options.
            while (null != m_platform)
            {
                m_platform.Tick();

                yield return m_wait;
            }
            yield break;
        }

        public void SetupRequiredData(object data)
        {
        }

        /// <summary>
        /// Always reports "en-us", whatever the system or store settings are.
        /// </summary>
        public string GetLanguage()
        {
            return "en-us";
        }

        public void InitializePlayerPrefs()
        {
        }

        public System.Collections.IEnumerator InitializePlayerPrefsAsync()
        {
            yield break;
        }

        public string Combine(params string[] paths)
        {
            return System.IO.Path.Combine(paths);
        }

        /// <summary>
        /// The drive string goes straight to the Storage constructor. The callback is always
        /// invoked synchronously with Success.
        /// </summary>
        public void OpenOrCreate(string drive, OnCreateStorage callback)
        {
            var storage = new Storage(drive);
            callback(StorageResult.Success, storage);
        }

        /// <summary>
        /// Throws instead of invoking the callback, so callers get no StorageResult for this
        /// overload.
        /// </summary>
        public void OpenOrCreate(IUser user, string name, OnCreateStorage callback)
        {
            throw new NotSupportedException("The EGS Service does not support user specific storage objects");
        }

        public bool SupportsMultipleUsers()
        {
            return false;
        }

        public IUser[] GetActiveUsers()
        {
            throw new NotSupportedException();
        }

        public IUser GetUser(ILocalID localID)
        {
            throw new NotSupportedException();
        }

        public IUser GetLaunchUser()
        {
            throw new NotSupportedException();
        }

        public void ShowSignInModal(bool allowGuests, OnSignInModalComplete callback)
        {
            throw new NotSupportedException();
        }
    }
}
