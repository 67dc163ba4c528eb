/*
 * Tests the Epic service's file storage against a real folder on disk. Each test points
 * persistentDataPath at a fresh temporary directory, opens a storage on the drive saves, and
 * deletes the directory on dispose. No frames are ever run, and each result is checked straight
 * after the call, so the tests expect every callback to have run before its call returns. All
 * callbacks append to one list in call order, so each test checks its whole sequence of outcomes
 * in one assertion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SoldeNix.PlatformServices;
using SoldeNix.PlatformServices.EGS;
using UnityEngine;
using Xunit;
using static SoldeNix.PlatformServices.StorageResult;

public class StorageTests : IDisposable
{
    readonly string root = Directory.CreateTempSubdirectory().FullName;
    readonly List<StorageResult> results = new List<StorageResult>();
    /// <summary>
    /// Set by the open callback in the constructor; it stays null if that callback never runs.
    /// </summary>
    IStorage storage;

    public StorageTests()
    {
        // Must be set before OpenOrCreate, since the storage folder is expected under this root.
        Application.persistentDataPath = root;
        new EpicGamesService().OpenOrCreate("saves", (opened, created) => storage = created);
    }

    public void Dispose()
    {
        Directory.Delete(root, true);
    }

    [Fact]
    public void OpenOrCreate_RootsAtTheDriveFolder()
    {
        IStorage blank = null;
        // A blank drive name is expected to root storage at persistentDataPath itself, while saves
        // roots it at that subfolder, as the two File.Exists checks show.
        new EpicGamesService().OpenOrCreate(" ", (opened, created) => { results.Add(opened); blank = created; });
        blank.SaveBlob("top.txt", "T", results.Add);
        storage.SaveBlob("slot.txt", "S", results.Add);

        Assert.Equal(new[] { Success, Success, Success }, results);
        Assert.True(File.Exists(Path.Combine(root, "top.txt")));
        Assert.True(File.Exists(Path.Combine(root, "saves", "slot.txt")));
    }

    [Fact]
    public void Blob_SavesAndLoadsTextAndBytes()
    {
        string text = null;
        byte[] bytes = null;
        // No CreateDirectory call comes first, so saving is expected to create missing parent
        // folders.
        storage.SaveBlob("slot/1/game.txt", "hello", results.Add);
        storage.SaveBlob("slot/1/game.bin", new byte[] { 1, 2 }, results.Add);
        // The parameter types are written out because LoadBlob is overloaded on the callback; an
        // untyped lambda could not tell the string form from the byte[] form.
        storage.LoadBlob("slot/1/game.txt", (StorageResult loaded, string contents) => { results.Add(loaded); text = contents; });
        storage.LoadBlob("slot/1/game.bin", (StorageResult loaded, byte[] contents) => { results.Add(loaded); bytes = contents; });
        storage.LoadBlob("slot/1/none.txt", (StorageResult loaded, string contents) => results.Add(loaded));
        storage.LoadBlob("none/game.bin", (StorageResult loaded, byte[] contents) => results.Add(loaded));

        // The first four calls succeed; none.txt lies in the existing slot/1 and gives
        // FileNotInDirectory, while none/game.bin lies in a missing folder and gives FileNotFound.
        Assert.Equal(new[] { Success, Success, Success, Success, FileNotInDirectory, FileNotFound }, results);
        Assert.Equal("hello", text);
        Assert.Equal(new byte[] { 1, 2 }, bytes);
    }

    [Fact]
    public void Blobs_LoadPairedWithTheirNames()
    {
        (string, string)[] texts = null, missing = null;
        (string, byte[])[] bytes = null;
        storage.SaveBlobs(new[] { ("a.txt", "A"), ("b/b.txt", "B") }, results.Add);
        storage.SaveBlobs(new[] { ("c.bin", new byte[] { 3 }) }, results.Add);
        storage.LoadBlobs(new[] { "a.txt", "b/b.txt" }, (StorageResult loaded, (string, string)[] blobs) => { results.Add(loaded); texts = blobs; });
        storage.LoadBlobs(new[] { "c.bin" }, (StorageResult loaded, (string, byte[])[] blobs) => { results.Add(loaded); bytes = blobs; });
        storage.LoadBlobs(new[] { "a.txt", "none.txt" }, (StorageResult loaded, (string, string)[] blobs) => { results.Add(loaded); missing = blobs; });
        // The same name twice in one batch is expected to give InsufficientPermission, for both
        // the text and the byte overloads.
        storage.SaveBlobs(new[] { ("b", "B"), ("b", "B") }, results.Add);
        storage.SaveBlobs(new[] { ("b", new byte[] { 1 }), ("b", new byte[] { 1 }) }, results.Add);

        Assert.Equal(new[] { Success, Success, Success, Success, FileNotInDirectory, InsufficientPermission, InsufficientPermission }, results);
        Assert.Equal(new[] { ("a.txt", "A"), ("b/b.txt", "B") }, texts);
        Assert.Equal("c.bin", bytes[0].Item1);
        Assert.Equal(new byte[] { 3 }, bytes[0].Item2);
        // One missing name makes the whole load fail with FileNotInDirectory and a null array, not
        // a partial one.
        Assert.Null(missing);
    }

    [Fact]
    public void DeleteBlob_RemovesOneOrSeveral()
    {
        storage.SaveBlobs(new[] { ("a", "A"), ("b", "B"), ("c", "C") }, results.Add);
        storage.DeleteBlob("a", results.Add);
        storage.DeleteBlobs(new[] { "b", "c" }, results.Add);

        Assert.Equal(new[] { Success, Success, Success }, results);
        // GetFiles looks only at the top level, which is where all three blobs were saved.
        Assert.Empty(Directory.GetFiles(Path.Combine(root, "saves")));
    }

    [Fact]
    public void Exists_AndEnumerate_AnswerForFilesAndFolders()
    {
        string[] files = null, folders = null;
        storage.SaveBlob("d/e/f.txt", "F", results.Add);
        storage.FileExists("d/e/f.txt", results.Add);
        storage.FileExists("d/f.txt", results.Add);
        storage.DirectoryExists("d/e", results.Add);
        storage.DirectoryExists("x", results.Add);
        storage.EnumerateFiles("d/e", (listed, paths) => { results.Add(listed); files = paths; });
        storage.EnumerateDirectories("d", (listed, paths) => { results.Add(listed); folders = paths; });
        storage.EnumerateDirectories("x", (listed, paths) => results.Add(listed));

        // The results run: save, file found, f.txt missing under d, folder d/e found, folder x
        // missing, the two enumerations succeed, and enumerating x gives FileNotFound.
        Assert.Equal(new[] { Success, Success, FileNotInDirectory, Success, FileNotFound, Success, Success, FileNotFound }, results);
        // Enumeration may return full or relative paths, so only the final name is compared.
        Assert.Equal("f.txt", Path.GetFileName(Assert.Single(files)));
        Assert.Equal("e", Path.GetFileName(Assert.Single(folders)));
    }

    [Fact]
    public void Directories_AreCreatedAndDeleted()
    {
        storage.CreateDirectory("one", results.Add);
        storage.SaveBlob("two/inner/x.txt", "X", results.Add);
        storage.CreateDirectory("three", results.Add);
        storage.DeleteDirectory("two", results.Add);
        storage.DeleteDirectories(new[] { "one", "three" }, results.Add);
        // A missing folder gives InvalidArgument here, unlike the FileNotFound that lookups
        // return.
        storage.DeleteDirectory("none", results.Add);

        Assert.Equal(new[] { Success, Success, Success, Success, Success, InvalidArgument }, results);
        // Deleting two also removed two/inner and x.txt, so no entries remain.
        Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(root, "saves")));
    }

    [Fact]
    public void Quota_CountsSubFoldersAndTheDrive()
    {
        long used = -1;
        storage.SaveBlob("a.bin", new byte[3], results.Add);
        storage.SaveBlob("b/c.bin", new byte[4], results.Add);
        storage.GetUsedStorageQuota((counted, bytes) => { results.Add(counted); used = bytes; });

        Assert.Equal(new[] { Success, Success, Success }, results);
        // 3 bytes in a.bin plus 4 in b/c.bin gives 7, so files in subfolders are counted too.
        Assert.Equal(7, used);
        // The total quota is only checked to be positive, since its size depends on the disk.
        Assert.True(storage.GetTotalStorageQuota() > 0);
    }
}
