/*
 * Checks that WOutTextToTxtFile writes text into the folder each DirType maps to, names its files
 * by the suffix rule, and deletes a file or a whole folder on request. The constructor points HOME
 * at a folder under root and creates its Desktop and Documents subfolders, so the Desktop and
 * Document cases land under root. Dispose restores the saved HOME before the base cleanup runs.
 * Writer builds each writer, optionally under a WormholeSrc parent, sets its fields and runs one
 * frame before any message is sent.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Wormhole;
using Xunit;

/// <summary>Text files written into the folders that DirType resolves to, under a temp root and a temp HOME.</summary>
public class WormholeFileTests : SceneTest
{
    /// <summary>
    /// Field initializers run before the constructor body replaces HOME, so this holds the earlier
    /// value for Dispose to restore. It is null if HOME was unset.
    /// </summary>
    readonly string oldHome = Environment.GetEnvironmentVariable("HOME");

    public WormholeFileTests()
    {
        Environment.SetEnvironmentVariable("HOME", Path.Combine(root, "home"));
        Directory.CreateDirectory(Path.Combine(root, "home", "Desktop"));
        Directory.CreateDirectory(Path.Combine(root, "home", "Documents"));
    }

    public override void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", oldHome);
        base.Dispose();
    }

    WOutTextToTxtFile Writer(DirType type, SuffixType suffix, string srcMainDir = null)
    {
        Transform parent = null;
        // A null srcMainDir means the writer has no parent. An empty string leaves mainDirPath
        // empty instead of combining it with root, and the MainWormholeDir row with "" then
        // expects the writer to fall back to Assets/StreamingAssets/out.
        if (srcMainDir != null)
        {
            var src = Make<WormholeSrc>();
            src.mainDirPath = srcMainDir == "" ? "" : Path.Combine(root, srcMainDir);
            parent = src.transform;
        }
        var w = Make<WOutTextToTxtFile>("writer", parent);
        w.outDirType = type;
        w.suffixType = suffix;
        // The tests expect note.txt from this name, so the part after the last dot is treated as
        // an extension and replaced by .txt.
        w.fileNameWithoutExtName = "note.old";
        // For Absolute, middlePath is the full target folder (root/abs). Every other type appends
        // "out" to its own base folder.
        w.middlePath = type == DirType.Absolute ? Path.Combine(root, "abs") : "out";
        // Runs one frame so the new objects are updated once before any message reaches them.
        EngineLoop.Frame();
        return w;
    }

    [Theory]
    [InlineData(DirType.Desktop, null, "home/Desktop/Wormhole/out")]
    [InlineData(DirType.Document, null, "home/Documents/Wormhole/out")]
    [InlineData(DirType.AppPersistantPath, null, "Persistent/out")]
    [InlineData(DirType.StreamingAssets, null, "Assets/StreamingAssets/out")]
    [InlineData(DirType.AppRootPath, null, "Assets/out")]
    [InlineData(DirType.Absolute, null, "abs")]
    [InlineData(DirType.MainWormholeDir, "proj", "proj/out")]
    [InlineData(DirType.MainWormholeDir, "", "Assets/StreamingAssets/out")]
    [InlineData(DirType.MulDisc, null, "Assets/StreamingAssets/out")]
    public void TextIsWrittenAndAddedIntoTheFolderOfItsDirType(DirType type, string srcMainDir, string folder)
    {
        // Out writes the first text and Add appends the second, each followed by a newline, which
        // gives "hello\nmore\n".
        var w = Writer(type, SuffixType.None, srcMainDir);
        w.SendMessage("Out", "hello");
        w.SendMessage("Add", "more");
        Assert.Equal("hello\nmore\n", File.ReadAllText(Path.Combine(root, folder, "note.txt")));
    }

    [Theory]
    [InlineData(SuffixType.None, "note.txt")]
    [InlineData(SuffixType.Number, "note_1.txt|note_2.txt")]
    public void SuffixNumbersEachFileOrKeepsOneName(SuffixType suffix, string names)
    {
        var w = Writer(DirType.AppPersistantPath, suffix);
        w.SendMessage("Out", "a");
        w.SendMessage("Out", "b");
        string dir = Path.Combine(root, "Persistent", "out");
        // With None, both writes go to note.txt and "b" overwrites "a". With Number, each Out
        // makes a new file (note_1, then note_2), so the last name holds "b".
        Assert.Equal(names.Split('|'), Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
        Assert.Equal("b", File.ReadAllText(Path.Combine(dir, names.Split('|').Last())));
    }

    [Fact]
    public void TimeSuffixIsTheLocal24HourTime()
    {
        var w = Writer(DirType.AppPersistantPath, SuffixType.Time);
        DateTime before = DateTime.Now;
        w.SendMessage("Out", "a");
        string name = Path.GetFileNameWithoutExtension(Directory.GetFiles(Path.Combine(root, "Persistent", "out")).Single());
        // The file name is "note_" followed by the time stamp, so Substring(5) skips those five
        // characters before parsing yyyyMMddHHmmssfff.
        DateTime at = DateTime.ParseExact(name.Substring(5), "yyyyMMddHHmmssfff", null);
        Assert.InRange((at - before).TotalSeconds, -0.01, 2);
    }

    [Fact]
    public void DeleteRemovesTheLastFileAndClearRemovesTheFolder()
    {
        var w = Writer(DirType.AppPersistantPath, SuffixType.Number);
        string dir = Path.Combine(root, "Persistent", "out");
        w.SendMessage("Out", "a");
        w.SendMessage("Out", "b");
        // DeleteTargetFile removes only the file last written (note_2.txt). ClearTargetDirectory
        // then removes the whole out folder, and a later Out recreates it and starts numbering
        // from 1 again.
        w.SendMessage("DeleteTargetFile");
        Assert.Equal(new[] { "note_1.txt" }, Directory.GetFiles(dir).Select(Path.GetFileName));
        w.SendMessage("ClearTargetDirectory");
        Assert.False(Directory.Exists(dir));
        w.SendMessage("Out", "c");
        Assert.Equal("c", File.ReadAllText(Path.Combine(dir, "note_1.txt")));
    }
}
