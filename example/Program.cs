// The host's part of the start: builds the Loading, book and model scenes in code (engine scenes
// are not written), points the reader server settings at --server, hands the host values to the
// ARUtil stand-in, loads "Loading" and runs the player on the commands read from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using com.founder.dps.utils;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static void Main(string[] args)
    {
        Configure(args);
        Player.LoadScene("Loading");
        Player.Run(Console.In);
    }

    /// <summary>Reads the options, sets the host's values and the server address, registers the scenes.</summary>
    public static void Configure(string[] args)
    {
        var opt = new Dictionary<string, string>();
        for (int i = 0; i + 1 < args.Length; i += 2) opt[args[i].TrimStart('-')] = args[i + 1];
        string Get(string key, string fallback) { string v; return opt.TryGetValue(key, out v) ? v : fallback; }

        string data = Path.GetFullPath(Get("data", Path.Combine(Path.GetTempPath(), "arbook")));
        Directory.CreateDirectory(data);
        Application.persistentDataPath = data;
        SetServer(Get("server", "http://127.0.0.1:8080"));

        ARUtil.userName = Get("user", "reader");
        ARUtil.avatarUrl = Get("avatar", "");
        ARUtil.bookPath = opt.ContainsKey("book") ? Path.GetFullPath(opt["book"]) : "";
        ARUtil.scene = Get("scene", "book");
        ARUtil.localPath = Path.Combine(data, "cache") + "/";
        ARUtil.shareFolder = Path.Combine(data, "share");

        Player.RegisterScene("Loading", BuildLoading);
        Player.RegisterScene("book", BuildBook);
        Player.RegisterScene("model", BuildModel);
    }

    /// <summary>WebInterface's URLs keep their paths on this server; downloads come from its /ftp/.</summary>
    public static void SetServer(string server)
    {
        server = server.TrimEnd('/');
        string Move(string url) { return server + new Uri(url).PathAndQuery; }
        WebInterface.GetCommentUrl = Move(WebInterface.GetCommentUrl);
        WebInterface.UpLoadCommentUrl = Move(WebInterface.UpLoadCommentUrl);
        WebInterface.GetNoteUrl = Move(WebInterface.GetNoteUrl);
        WebInterface.UpLoadNoteUrl = Move(WebInterface.UpLoadNoteUrl);
        WebInterface.ARResouceDownLoadDataUrl = Move(WebInterface.ARResouceDownLoadDataUrl);
        WebInterface.ARScanDataUrl = Move(WebInterface.ARScanDataUrl);
        Util.FTPDOWNLOADPATH = server + "/ftp/";
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static GameObject MainCamera()
    {
        var camera = new GameObject("Main Camera");
        camera.AddComponent<Camera>();
        camera.tag = "MainCamera";
        return camera;
    }

    public static void BuildLoading()
    {
        new GameObject("LoadSceneManager").AddComponent<LoadSceneManager>();
    }

    public static void BuildBook()
    {
        // The AR camera's own child; a lost page's overlay comes after it (GetChild(1)).
        Child(MainCamera(), "BackgroundPlane");
        var canvas = new GameObject("UICanvas");
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<CanvasScaler>();
        foreach (PanelLayer layer in Enum.GetValues(typeof(PanelLayer))) Child(canvas, layer.ToString());

        // The sprites that the Inspector would assign: blank placeholders named after their fields.
        var sprites = new GameObject("SpriteManager").AddComponent<SpriteManager>();
        foreach (var field in typeof(SpriteManager).GetFields())
            if (field.FieldType == typeof(Sprite))
            {
                var tex = new Texture2D(4, 4) { name = field.Name };
                field.SetValue(sprites, Sprite.Create(tex, new Rect(0, 0, 4, 4), Vector2.zero));
            }
        new GameObject("Root").AddComponent<Root>();
    }

    public static void BuildModel()
    {
        MainCamera();
        new GameObject("modelparent");
        var canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        Child(canvas, "ScanningPanel").tag = "Scanning";
        var manager = new GameObject("ModelScanManager");
        Child(Child(manager, "Image"), "ReturnButton").AddComponent<Button>();
        var close = Child(canvas, "close");
        close.AddComponent<Button>();
        close.AddComponent<ModelCloseUI>().manager = manager.AddComponent<ModelScanManager>();
    }
}
