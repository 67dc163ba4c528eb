/*
 * Implements the storage interface on the local file system, keeping blobs under one root folder
 * inside Unity's persistent data path, which the constructor creates if it is missing. Most
 * operations join their relative path onto that root with Combine, run the file or directory call
 * synchronously, and invoke the supplied callback before returning. Read, write and delete
 * failures are caught and turned into StorageResult codes, mostly through HandleException, while
 * the single-file delete and the directory methods use their own mappings. The batch methods stop
 * at the first entry that fails and report only that error.
 */
using System;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;
namespace SoldeNix.PlatformServices.EGS
{
    internal class Storage : IStorage
    {
        /// <summary>
        /// Absolute folder that every relative path is resolved against. It is set once in the
        /// constructor and not changed afterwards.
        /// </summary>
        private string m_rootFolder;
        public bool IsMounted => true;
        public IUser AssociatedUser { get; private set; }
        
        private string RootPath => m_rootFolder;
        /// <summary>
        /// A null, empty or whitespace name makes the persistent data path itself the root; any
        /// other name becomes a subfolder, so "saves" gives persistentDataPath/saves. The folder is
        /// created here so that later enumerations and size queries find an existing directory.
        /// </summary>
        internal Storage(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                m_rootFolder = Application.persistentDataPath;
            }
            else
            {
                m_rootFolder = Combine(Application.persistentDataPath, name);
            }
            if (!Directory.Exists(RootPath))
            {
                Directory.CreateDirectory(RootPath);
            }
        }
        /// <summary>
        /// Thin wrapper over Path.Combine, which joins segments with the platform separator. If a
        /// later segment is rooted, the earlier ones are dropped, so a rooted path passed to any
        /// method is used as given instead of under RootPath.
        /// </summary>
        public string Combine(params string[] paths)
        {
            return System.IO.Path.Combine(paths);
        }
        /// <summary>
        /// Reports exactly one result: an error code from the first matching catch, or Success once
        /// the try completes. File.Delete does not throw for an absent file inside an existing
        /// folder, so that case reports Success; only a missing parent folder yields FileNotFound.
        /// </summary>
        public void DeleteBlob(string path, OnDeleteComplete callback)
        {
            bool success = true;
            path = Combine(RootPath, path);
            // DirectoryNotFoundException and PathTooLongException derive from IOException. Their
            // handlers must stay above the IOException handler, or they would be reported as
            // HardDrive.
            try
            {
                File.Delete(path);
            }
            catch (ArgumentException ex)
            {
                Debug.LogWarning(ex);
                callback.Invoke(StorageResult.InvalidArgument);
                success = false;
            }
            catch (DirectoryNotFoundException ex)
            {
                Debug.LogWarning(ex);
                callback.Invoke(StorageResult.FileNotFound);
                success = false;
            }
            catch (PathTooLongException ex)
            {
                Debug.LogWarning(ex);
                callback.Invoke(StorageResult.IllegalPath);
                success = false;
            }
            catch (IOException ex)
            {
                Debug.LogWarning(ex);
                callback.Invoke(StorageResult.HardDrive);
                success = false;
            }
            catch (NotSupportedException ex)
            {
                Debug.LogWarning(ex);
                callback.Invoke(StorageResult.Unknown);
                success = false;
            }
            catch (UnauthorizedAccessException ex)
            {
                Debug.LogWarning(ex);
                callback.Invoke(StorageResult.InsufficientPermission);
                success = false;
            }
            // The flag stops Success from following an error code that has already been delivered.
            if (success)
            {
                callback.Invoke(StorageResult.Success);
            }
        }
        /// <summary>
        /// Deletes in array order and stops at the first exception, reporting Unknown whatever its
        /// type. Files removed before the failure stay deleted, and an empty array reports Success
        /// straight away.
        /// </summary>
        public void DeleteBlobs(string[] paths, OnDeleteComplete callback)
        {
            for (int i = 0; i < paths.Length; i++)
            {
                try
                {
                    File.Delete(Combine(RootPath, paths[i]));
                }
                catch (Exception)
                {
                    callback.Invoke(StorageResult.Unknown);
                    return;
                }
            }
            callback.Invoke(StorageResult.Success);
        }
        /// <summary>
        /// Directory.Exists returns false rather than throwing for a malformed path, so any problem
        /// with the path shows up as FileNotFound.
        /// </summary>
        public void DirectoryExists(string path, Action<StorageResult> callback)
        {
            if (Directory.Exists(Combine(RootPath, path)))
            {
                callback.Invoke(StorageResult.Success);
            }
            else
            {
                callback.Invoke(StorageResult.FileNotFound);
            }
        }
        /// <summary>
        /// A missing file reports FileNotInDirectory, the same code HandleException gives for
        /// FileNotFoundException. Missing folders report FileNotFound instead.
        /// </summary>
        public void FileExists(string path, Action<StorageResult> callback)
        {
            if (File.Exists(Combine(RootPath, path)))
            {
                callback.Invoke(StorageResult.Success);
            }
            else
            {
                callback.Invoke(StorageResult.FileNotInDirectory);
            }
        }
        /// <summary>
        /// The returned entries are full paths built from the combined root, not names relative to
        /// path. A missing folder passes null as the array.
        /// </summary>
        public void EnumerateDirectories(string path, OnDirectoriesEnumerated callback)
        {
            var rootPath = Combine(RootPath, path);
            if (Directory.Exists(rootPath))
            {
                callback.Invoke(StorageResult.Success, Directory.GetDirectories(rootPath));
            }
            else
            {
                callback.Invoke(StorageResult.FileNotFound, default);
            }
        }
        /// <summary>
        /// Same contract as EnumerateDirectories, but lists only the files directly inside the
        /// folder, without recursing into subfolders.
        /// </summary>
        public void EnumerateFiles(string path, OnFilesEnumerated callback)
        {
            var rootPath = Combine(RootPath, path);
            if (Directory.Exists(rootPath))
            {
                callback.Invoke(StorageResult.Success, Directory.GetFiles(rootPath));
            }
            else
            {
                callback.Invoke(StorageResult.FileNotFound, default);
            }
        }
        /// <summary>
        /// The callback fires once: either from the catch with a mapped error and null text, or
        /// from the finally block when the read completed without throwing. The whole file is read
        /// into memory as one string.
        /// </summary>
        public void LoadBlob(string path, OnLoadBlobStringComplete callback)
        {
            string text = string.Empty;
            bool success = true;
            try
            {
                text = File.ReadAllText(Combine(RootPath, path));
            }
            catch(Exception ex) 
            {
                Debug.LogWarning(ex);
                callback(HandleException(ex), default);
                success = false;
            }
            finally
            {
                if(success)
                {
                    if(text == null)
                    {
                        callback(StorageResult.FileNotInDirectory, text);
                    }
                    else
                    {
                        callback(StorageResult.Success, text);
                    }
                }
            }
        }
        /// <summary>
        /// Byte counterpart of the text overload, with the same single-callback flow. A missing
        /// file ends as FileNotInDirectory through HandleException.
        /// </summary>
        public void LoadBlob(string path, OnLoadBlobBytesComplete callback)
        {
            byte[] bytes = null;
            var success = true;
            try
            {
                bytes = File.ReadAllBytes(Combine(RootPath, path));
            }
            catch (Exception ex)
            {
                Debug.LogWarning(ex);
                callback(HandleException(ex), default);
                success = false;
            }
            finally
            {
                if(success)
                {
                    if(bytes == null)
                    {
                        callback(StorageResult.FileNotInDirectory, bytes);
                    }
                    else
                    {
                        callback(StorageResult.Success, bytes);
                    }
                }
            }
        }
        /// <summary>
        /// Each result pairs the caller's filename, not the full path, with its contents, in input
        /// order. The first failing read discards every earlier result and reports its mapped error
        /// with a null array. Unlike the single loads, no warning is logged.
        /// </summary>
        public void LoadBlobs(string[] filenames, OnLoadBlobsStringComplete callback)
        {
            (string, string)[] blobs = new (string, string)[filenames.Length];
            for(int i = 0; i < filenames.Length; i++)
            {
                try
                {
                    var fullPath = Combine(RootPath, filenames[i]);
                    blobs[i] = (filenames[i], File.ReadAllText(fullPath));
                }
                catch(Exception ex)
                {
                    callback(HandleException(ex), default);
                    return;
                }
            }
            callback(StorageResult.Success, blobs);
        }
        /// <summary>
        /// Same all-or-nothing behaviour as the text overload, returning raw bytes for each entry.
        /// </summary>
        public void LoadBlobs(string[] paths, OnLoadBlobsBytesComplete callback)
        {
            (string, byte[])[] blobs = new (string, byte[])[paths.Length];
            for (int i = 0; i < paths.Length; i++)
            {
                try
                {
                    var fullPath = Combine(RootPath, paths[i]);
                    blobs[i] = (paths[i], File.ReadAllBytes(fullPath));
                }
                catch (Exception ex)
                {
                    callback(HandleException(ex), default);
                    return;
                }
            }
            callback(StorageResult.Success, blobs);
        }
        /// <summary>
        /// Missing parent folders are created before writing, so "slot1/data.json" works in a fresh
        /// root, and an existing file is overwritten. The Success callback sits in the finally
        /// block behind the flag, so it runs only when nothing threw.
        /// </summary>
        public void SaveBlob(string path, string contents, OnSaveBlobComplete callback)
        {
            var success = true;
            try
            {
                var fullPath = Combine(RootPath, path);
                // GetDirectoryName of the full path gives the folder that holds the file.
                // Directory.CreateDirectory does nothing when that folder already exists.
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fullPath));
                File.WriteAllText(fullPath, contents);
            }
            catch (Exception ex)
            {
                success = false;
                Debug.LogWarning(ex);
                callback(HandleException(ex));
            }
            finally
            {
                if(success)
                {
                    callback(StorageResult.Success);
                }
            }
        }
        /// <summary>
        /// Byte overload following the same create-folder, write, single-callback steps as the text
        /// version.
        /// </summary>
        public void SaveBlob(string path, byte[] contents, OnSaveBlobComplete callback)
        {
            var success = true;
            try
            {
                var fullPath = Combine(RootPath, path);
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fullPath));
                File.WriteAllBytes(fullPath, contents);
            }
            catch (Exception ex)
            {
                success = false;
                Debug.LogWarning(ex);
                callback(HandleException(ex));
            }
            finally
            {
                if (success)
                {
                    callback(StorageResult.Success);
                }
            }
        }
        /// <summary>
        /// Writes in order and breaks on the first failure after reporting its mapped error. Blobs
        /// written before the failure stay on disk, later ones are not attempted, and an empty
        /// array reports Success.
        /// </summary>
        public void SaveBlobs((string, string)[] blobs, OnSaveBlobComplete callback)
        {
            var success = true;
            foreach ((var path, var contents) in blobs)
            {
                try
                {
                    var fullPath = Combine(RootPath, path);
                    Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                    File.WriteAllText(fullPath, contents);
                }
                catch (Exception ex)
                {
                    success = false;
                    callback(HandleException(ex));
                    break;
                }
            }
            if (success)
            {
                callback(StorageResult.Success);
            }
        }
        /// <summary>
        /// Byte counterpart of the batch text save, with the same stop-at-first-failure rule.
        /// </summary>
        public void SaveBlobs((string, byte[])[] blobs, OnSaveBlobComplete callback)
        {
            var success = true;
            foreach ((var path, var contents) in blobs)
            {
                try
                {
                    var fullPath = Combine(RootPath, path);
                    Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                    File.WriteAllBytes(fullPath, contents);
                }
                catch (Exception ex)
                {
                    success = false;
                    callback(HandleException(ex));
                    break;
                }
            }
            if (success)
            {
                callback(StorageResult.Success);
            }
        }
        /// <summary>
        /// Nothing is held open between calls: each File and Directory call opens and closes its
        /// own handles.
        /// </summary>
        public void Dispose()
        {
            return;
        }
        
        /// <summary>
        /// Reports the total bytes of every file under the root, counted recursively by
        /// GetDirectorySize, with the callback invoked synchronously.
        /// </summary>
        public void GetUsedStorageQuota(OnQuotaRemainingCheck callback)
        {
            callback(StorageResult.Success, GetDirectorySize(RootPath));
        }
        
        /// <summary>
        /// Returns the free space, not the capacity, of the drive whose name equals the root of the
        /// persistent data path. For example, a path on C:\ matches the drive named "C:\". If no
        /// drive name matches, the result is 0.
        /// </summary>
        public long GetTotalStorageQuota()
        {
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            foreach (DriveInfo d in allDrives)
            {
                if(d.Name == Path.GetPathRoot(Path.GetFullPath(Application.persistentDataPath)))
                {
                    return d.AvailableFreeSpace;
                }
            }
            return 0;
        }
        public bool Equals(IStorage other)
        {
            return true;
        }
        /// <returns>Returns directory size in bytes</returns>
        private static long GetDirectorySize(string path)
        {
            return GetDirectorySize(new DirectoryInfo(path));
        }
        /// <returns>Returns directory size in bytes</returns>
        private static long GetDirectorySize(DirectoryInfo directoryInfo)
        {
            // Adds the lengths of the files directly in the folder, then the recursive size of
            // each subfolder. A root holding a 100-byte file and a subfolder with a 50-byte file
            // gives 150.
            long size = 0;
            FileInfo[] fileInfos = directoryInfo.GetFiles();
            foreach (FileInfo info in fileInfos)
            {
                size += info.Length;
            }
            DirectoryInfo[] subDirectories = directoryInfo.GetDirectories();
            foreach (DirectoryInfo subDirectory in subDirectories)
            {
                size += GetDirectorySize(subDirectory);
            }
            return size;
        }
        /// <summary>
        /// Picks a code by the first matching type test, so subclasses must come before their base.
        /// DirectoryNotFoundException, FileNotFoundException and PathTooLongException all derive
        /// from IOException and must stay above it. ArgumentNullException falls under
        /// ArgumentException, and any unlisted type yields Unknown.
        /// </summary>
        private StorageResult HandleException(Exception exception)
        {
            if (exception is ArgumentException)
            {
                return StorageResult.InvalidArgument;
            }
            else if (exception is DirectoryNotFoundException)
            {
                return StorageResult.FileNotFound;
            }
            else if (exception is FileNotFoundException)
            {
                return StorageResult.FileNotInDirectory;
            }
            else if (exception is PathTooLongException)
            {
                return StorageResult.IllegalPath;
            }
            else if (exception is IOException)
            {
                return StorageResult.HardDrive;
            }
            else if (exception is NotSupportedException)
            {
                return StorageResult.Unknown;
            }
            else if (exception is UnauthorizedAccessException)
            {
                return StorageResult.InsufficientPermission;
            }
            else if (exception is System.Security.SecurityException)
            {
                return StorageResult.InsufficientPermission;
            }
            else
            {
                return StorageResult.Unknown;
            }
        }

        /// <summary>
        /// Missing intermediate folders are created too, and an existing folder gives Success. The
        /// mapping differs from HandleException: an IOException, such as a path that names an
        /// existing file, reports InvalidArgument rather than HardDrive. PathTooLongException is
        /// tested first because it is itself an IOException.
        /// </summary>
        public void CreateDirectory(string path, OnDirectoryCreate callback)
        {
            var success = true;
            try
            {
                var fullPath = Combine(RootPath, path);
                Directory.CreateDirectory(fullPath);
            }
            catch(Exception ex)
            {
                success = false;
                if (ex is UnauthorizedAccessException)
                {
                    callback.Invoke(StorageResult.InsufficientPermission);
                }
                else if(ex is PathTooLongException)
                {
                    callback.Invoke(StorageResult.IllegalPath);
                }
                else if(ex is ArgumentException || ex is IOException)
                {
                    callback.Invoke(StorageResult.InvalidArgument);
                }
                else
                {
                    callback.Invoke(StorageResult.Unknown);
                }
            }
            finally
            {
                if(success)
                {
                    callback.Invoke(StorageResult.Success);
                }
            }
        }

        /// <summary>
        /// Deletes the folder recursively, contents included. A missing folder throws
        /// DirectoryNotFoundException, which is an IOException, so it reports InvalidArgument here.
        /// </summary>
        public void DeleteDirectory(string path, OnDirectoryDelete callback)
        {
            var success = true;
            try
            {
                var fullPath = Combine(RootPath, path);
                Directory.Delete(fullPath, true);
            }
            catch (Exception ex)
            {
                success = false;
                if (ex is UnauthorizedAccessException)
                {
                    callback.Invoke(StorageResult.InsufficientPermission);
                }
                else if (ex is PathTooLongException)
                {
                    callback.Invoke(StorageResult.IllegalPath);
                }
                else if (ex is ArgumentException || ex is IOException)
                {
                    callback.Invoke(StorageResult.InvalidArgument);
                }
                else
                {
                    callback.Invoke(StorageResult.Unknown);
                }
            }
            finally
            {
                if (success)
                {
                    callback.Invoke(StorageResult.Success);
                }
            }
        }

        /// <summary>
        /// Deletes in order using the same mapping as DeleteDirectory and returns after reporting
        /// the first failure. Folders removed before that failure stay removed, and an empty array
        /// reports Success.
        /// </summary>
        public void DeleteDirectories(string[] paths, OnDirectoryDelete callback)
        {
            for(int i = 0; i < paths.Length; i++)
            {
                try
                {
                    var path = Combine(RootPath, paths[i]);
                    Directory.Delete(path, true);
                }
                catch (Exception ex)
                {
                    if (ex is UnauthorizedAccessException)
                    {
                        callback.Invoke(StorageResult.InsufficientPermission);
                    }
                    else if (ex is PathTooLongException)
                    {
                        callback.Invoke(StorageResult.IllegalPath);
                    }
                    else if (ex is ArgumentException || ex is IOException)
                    {
                        callback.Invoke(StorageResult.InvalidArgument);
                    }
                    else
                    {
                        callback.Invoke(StorageResult.Unknown);
                    }
                    return;
                }
            }
            callback.Invoke(StorageResult.Success);
        }
    }
}
