/*
 * The platform-services contracts that each store's service implements: the platform itself,
 * storage opened through it, and its users.
 */
using SoldeNix.ServiceLocator;
using System;
using System.Collections;

namespace SoldeNix.PlatformServices
{
    /// <summary>
    /// Outcome of every storage call, delivered through its callback. Success is the first member,
    /// so it is also the default value of a StorageResult.
    /// </summary>
    public enum StorageResult
    {
        Success,
        InvalidArgument,
        FileNotFound,
        /// <summary>
        /// The storage tests expect this when the folder exists but the file does not, and
        /// FileNotFound when the folder itself is missing.
        /// </summary>
        FileNotInDirectory,
        IllegalPath,
        HardDrive,
        InsufficientPermission,
        Unknown
    }

    /// <summary>
    /// Declares no members, so code holding an IUser can pass it to user and storage calls but
    /// reads nothing from it without a cast.
    /// </summary>
    public interface IUser
    {
    }

    /// <summary>
    /// The key that GetUser maps to an IUser; like IUser, it declares nothing.
    /// </summary>
    public interface ILocalID
    {
    }

    /// <summary>
    /// Parameterless signatures for the lifecycle events that IPlatform raises.
    /// </summary>
    public delegate void PlatformSuspendEventHandler();
    public delegate void PlatformResumeEventHandler();
    public delegate void PlatformShutdownEventHandler();
    public delegate void OnUserSignIn(IUser user);
    public delegate void OnUserSignOut(IUser user);
    public delegate void ControllerPairingChangedEventHandler();
    public delegate void OnSignInModalComplete();

    /// <summary>
    /// Storage reports through callbacks rather than return values; this one hands back the opened
    /// IStorage together with the result.
    /// </summary>
    public delegate void OnCreateStorage(StorageResult result, IStorage storage);
    public delegate void OnDeleteComplete(StorageResult result);
    public delegate void OnSaveBlobComplete(StorageResult result);
    public delegate void OnDirectoryCreate(StorageResult result);
    public delegate void OnDirectoryDelete(StorageResult result);
    public delegate void OnDirectoriesEnumerated(StorageResult result, string[] directories);
    public delegate void OnFilesEnumerated(StorageResult result, string[] files);
    public delegate void OnLoadBlobStringComplete(StorageResult result, string contents);
    public delegate void OnLoadBlobBytesComplete(StorageResult result, byte[] contents);
    /// <summary>
    /// Each pair holds a blob's name and its contents; the tests expect the pairs in the order the
    /// names were requested.
    /// </summary>
    public delegate void OnLoadBlobsStringComplete(StorageResult result, (string, string)[] blobs);
    public delegate void OnLoadBlobsBytesComplete(StorageResult result, (string, byte[])[] blobs);
    /// <summary>
    /// Receives a byte count; GetUsedStorageQuota is expected to pass the total size of all files
    /// under the storage root, subfolders included.
    /// </summary>
    public delegate void OnQuotaRemainingCheck(StorageResult result, long bytes);

    /// <summary>
    /// Initialize returns an IEnumerator, so the host runs it as a coroutine across frames and
    /// polls InitializationStatus to learn when it has ended.
    /// </summary>
    public interface IPlatform
    {
        string Name { get; }
        ServiceInitializationStatus InitializationStatus { get; }
        bool SupportsAchievements { get; }
        bool SupportsRichPresence { get; }
        bool SupportsUsers { get; }
        bool SupportsQuit { get; }
        bool SupportsPlayerPrefs { get; }
        bool RequiresAssociatedUser { get; }
        bool RequiresControllerUserBinding { get; }

        event PlatformSuspendEventHandler SuspendEvent;
        event PlatformResumeEventHandler ResumeEvent;
        event PlatformShutdownEventHandler ShutdownEvent;

        IEnumerator Initialize();
        void Quit();
        string GetLanguage();
        void SetupRequiredData(object data);
        /// <summary>
        /// Player prefs can be prepared in one call or through a coroutine that the host steps
        /// frame by frame.
        /// </summary>
        void InitializePlayerPrefs();
        IEnumerator InitializePlayerPrefsAsync();
    }

    /// <summary>
    /// Opens storage either on a named drive or for a user; in both cases the opened IStorage
    /// arrives through the callback, never as a return value.
    /// </summary>
    public interface IStorageService
    {
        void OpenOrCreate(string drive, OnCreateStorage callback);
        void OpenOrCreate(IUser user, string name, OnCreateStorage callback);
        /// <summary>
        /// The tests expect the same result as Path.Combine with the same parts.
        /// </summary>
        string Combine(params string[] paths);
    }

    /// <summary>
    /// A service for a store without users may throw NotSupportedException from these members, as
    /// the tests expect of the Epic service.
    /// </summary>
    public interface IUserService
    {
        event OnUserSignIn UserSignInEvent;
        event OnUserSignOut UserSignOutEvent;
        event ControllerPairingChangedEventHandler ControllerPairingChangedEvent;

        bool SupportsMultipleUsers();
        IUser[] GetActiveUsers();
        IUser GetUser(ILocalID localID);
        IUser GetLaunchUser();
        void ShowSignInModal(bool allowGuests, OnSignInModalComplete callback);
    }

    /// <summary>
    /// An opened storage root: the tests treat every path passed to it as relative to that root. It
    /// can be disposed and compared with other storages.
    /// </summary>
    public interface IStorage : IDisposable, IEquatable<IStorage>
    {
        bool IsMounted { get; }
        IUser AssociatedUser { get; }

        string Combine(params string[] paths);
        void DeleteBlob(string path, OnDeleteComplete callback);
        void DeleteBlobs(string[] paths, OnDeleteComplete callback);
        /// <summary>
        /// These two take Action&lt;StorageResult&gt; rather than a named delegate; Success means
        /// the entry exists.
        /// </summary>
        void DirectoryExists(string path, Action<StorageResult> callback);
        void FileExists(string path, Action<StorageResult> callback);
        void EnumerateDirectories(string path, OnDirectoriesEnumerated callback);
        void EnumerateFiles(string path, OnFilesEnumerated callback);
        /// <summary>
        /// These two overloads differ only in their callback type, so a lambda passed to them must
        /// state its parameter types for the compiler to choose between them.
        /// </summary>
        void LoadBlob(string path, OnLoadBlobStringComplete callback);
        void LoadBlob(string path, OnLoadBlobBytesComplete callback);
        void LoadBlobs(string[] filenames, OnLoadBlobsStringComplete callback);
        void LoadBlobs(string[] paths, OnLoadBlobsBytesComplete callback);
        /// <summary>
        /// Saving to a nested path is expected to create any missing folders, with no
        /// CreateDirectory call first.
        /// </summary>
        void SaveBlob(string path, string contents, OnSaveBlobComplete callback);
        void SaveBlob(string path, byte[] contents, OnSaveBlobComplete callback);
        void SaveBlobs((string, string)[] blobs, OnSaveBlobComplete callback);
        void SaveBlobs((string, byte[])[] blobs, OnSaveBlobComplete callback);
        /// <summary>
        /// The used amount arrives through a callback, while the total is returned at once.
        /// </summary>
        void GetUsedStorageQuota(OnQuotaRemainingCheck callback);
        long GetTotalStorageQuota();
        void CreateDirectory(string path, OnDirectoryCreate callback);
        /// <summary>
        /// Deleting is expected to remove the folder's contents too, and to report InvalidArgument
        /// for a folder that does not exist.
        /// </summary>
        void DeleteDirectory(string path, OnDirectoryDelete callback);
        void DeleteDirectories(string[] paths, OnDirectoryDelete callback);
    }
}
