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
        ObjectPool.GetInstance().ClearPool();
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

/// <summary>Starts the app the way example/ does: options, scene builders, then "Loading".</summary>
public static class App
{
    public static string Sample(string path) { return Path.Combine(AppContext.BaseDirectory, "sample", path); }

    /// <summary>Starts with the sample book; returns the data folder once the book scene has its page targets.</summary>
    public static string Start(params string[] options)
    {
        var dir = World.Fresh();
        var args = new System.Collections.Generic.List<string> { "--book", Sample("sample.zip"), "--data", dir, "--avatar", "file://" + Sample("files/avatar.png") };
        args.AddRange(options);
        Program.Configure(args.ToArray());
        Player.LoadScene("Loading");
        Xunit.Assert.True(Player.RunUntil(() => GameObject.Find("1") != null && GameObject.Find("UICanvas/Common/scanningpanel") != null));
        return dir;
    }

    /// <summary>Sees the page and waits until its overlay has all its resources; returns the overlay.</summary>
    public static Transform Built(string page, int resources, bool see = true)
    {
        if (see) Player.Execute("see page-0" + page);
        Xunit.Assert.True(Player.RunUntil(() => GameObject.Find(page).transform.childCount > 0
            && System.Linq.Enumerable.Count(Util.ResourcePrefabDic, p => p.Key.StartsWith(page + "_") && p.Value.status == 1) == resources));
        Player.RunFrames(5);
        return GameObject.Find(page).transform.GetChild(0);
    }
}

/// <summary>The reader server replacement on a free loopback port, with the app pointed at it.</summary>
public sealed class Served : IDisposable
{
    public readonly Microsoft.AspNetCore.Builder.WebApplication Server;
    public readonly string Url;

    public Served()
    {
        Server = ReaderServer.Server.Build(new[] { "--urls", "http://127.0.0.1:0", "--files", App.Sample("files") });
        Server.StartAsync().Wait();
        Url = System.Linq.Enumerable.First(Server.Urls);
        Program.SetServer(Url);
    }

    public void Dispose() { Server.StopAsync().Wait(); }
}

/// <summary>Collects what the app and the server write to standard output while it is open.</summary>
public sealed class Captured : IDisposable
{
    readonly System.IO.TextWriter console = Console.Out;
    readonly StringWriter text = new StringWriter();
    readonly System.IO.TextWriter sync;
    public Captured() { sync = System.IO.TextWriter.Synchronized(text); Console.SetOut(sync); }
    // The synchronized writer locks on itself while it writes.
    public string Text { get { lock (sync) return text.ToString(); } }
    public int Count(string what)
    {
        var s = Text;
        int n = 0;
        for (int i = s.IndexOf(what); i >= 0; i = s.IndexOf(what, i + 1)) n++;
        return n;
    }
    public void Dispose() { Console.SetOut(console); }
}
