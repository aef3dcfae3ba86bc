// Test helpers: a clean engine, a fresh data folder and the book archives that tests make.
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public static class World
{
    /// <summary>Forgets every scene object and returns a new data folder set as persistentDataPath.</summary>
    public static string Fresh()
    {
        Player.Reset();
        Player.Paced = false;
        var dir = Path.Combine(Path.GetTempPath(), "arbook-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Application.persistentDataPath = dir;
        ResMgs.mode = RESMODE.RES;
        ResMgs.resPathRoot = "UIPrefabs";
        return dir;
    }

    /// <summary>Writes a zip of (entry name, text) pairs.</summary>
    public static string Zip(string path, params (string name, string text)[] entries)
    {
        using (var zip = new ZipOutputStream(File.Create(path)))
            foreach (var e in entries)
            {
                zip.PutNextEntry(new ZipEntry(e.name));
                var bytes = System.Text.Encoding.UTF8.GetBytes(e.text);
                zip.Write(bytes, 0, bytes.Length);
            }
        return path;
    }
}
