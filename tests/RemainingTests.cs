/*
 * Covers the rest of the app: the drawing board, the separate model scene, pinch and turn gestures
 * on the full-screen photo and on page models, the scan line, the share box, and the local JSON
 * stores and Util helpers. Touch input is fed through Input.SetTouches followed by a frame, as
 * Stroke does for a drawn path. StartModelScene configures and loads the model scene with a fresh
 * data directory. Each fact starts from App.Start, StartModelScene or World.Fresh before it
 * touches scene objects or stores.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.founder.dps.utils;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;
using Xunit;

public class RemainingTests
{
    const string Board = "UICanvas/Common/drawingboardpanel/";

    static void Stroke(params Vector2[] path)
    {
        // Each point is one frame with a single touch, and a frame with no touches ends the
        // stroke.
        foreach (var p in path) { Input.SetTouches(p); Player.Frame(); }
        Input.SetTouches();
        Player.Frame();
    }

    [Fact]
    public void TheDrawingBoardDrawsClearsSavesAndCancels()
    {
        App.Start();
        Player.Execute("click UICanvas/Common/mainpanel/Bottom/DrawingBtn");
        Player.RunFrames(3);
        // Opening the board takes a screenshot into Util.ShareTexture, shows it behind the
        // drawing, and stops the tracker.
        Assert.NotNull(Util.ShareTexture);
        Assert.Same(Util.ShareTexture, GameObject.Find(Board + "DrawImage/ScreenshotsImage").GetComponent<RawImage>().texture);
        var drawing = (RenderTexture)GameObject.Find(Board + "DrawImage/RawImageBackGround").GetComponent<RawImage>().texture;
        Assert.False(TrackerManager.Instance.GetTracker<ObjectTracker>().IsActive);

        Player.Execute("click " + Board + "Top/red");
        // The selected colour is marked by a cloned border under its button.
        Assert.NotNull(GameObject.Find(Board + "Top/red/paintboder(Clone)"));
        Player.Execute("press " + Board + "DrawImage/RawImageBackGround");
        Stroke(new Vector2(100, 100), new Vector2(200, 150));
        // The pixel halfway between the two touch points is red, so the stroke is drawn as a line
        // between successive touches; a far pixel stays transparent.
        Assert.Equal(Color.red.ToString(), drawing.GetPixel(150, 125).ToString());
        Assert.Equal(0, drawing.GetPixel(500, 500).a);

        Player.Execute("click " + Board + "Top/ClearButton");
        Assert.Equal(0, drawing.GetPixel(150, 125).a);
        Player.Execute("click " + Board + "Top/white");
        Assert.NotNull(GameObject.Find(Board + "Top/white/paintboder(Clone)"));
        // A single-point stroke still leaves a white dot.
        Stroke(new Vector2(600, 900));
        Assert.Equal(Color.white.ToString(), drawing.GetPixel(600, 900).ToString());

        ARUtil.lastShared = null;
        Player.Execute("click " + Board + "Top/SaveButton");
        Player.RunFrames(3);
        var shot = StbImageSharp.ImageResult.FromMemory(File.ReadAllBytes(ARUtil.lastShared), StbImageSharp.ColorComponents.RedGreenBlue);
        // The decoded image starts at the top row while the screen's y starts at the bottom, so
        // row y=900 is at Screen.height-1-900; each pixel takes three bytes.
        int at = ((Screen.height - 1 - 900) * Screen.width + 600) * 3;
        // The saved screenshot includes the white dot drawn on the board.
        Assert.True(shot.Data[at] > 200 && shot.Data[at + 1] > 200 && shot.Data[at + 2] > 200);

        Player.Execute("click " + Board + "Top/CancelButton");
        Player.Frame();
        Assert.Null(GameObject.Find("UICanvas/Common/drawingboardpanel"));
        // Cancel closes the board, returns to scanning and restarts the tracker.
        Assert.NotNull(GameObject.Find("UICanvas/Common/scanningpanel"));
        Assert.True(TrackerManager.Instance.GetTracker<ObjectTracker>().IsActive);
        Assert.Empty(Player.Errors);
    }

    static void StartModelScene(string server)
    {
        var dir = World.Fresh();
        // The scene option selects the model scene, and the fresh data directory means nothing is
        // cached.
        Program.Configure(new[] { "--scene", "model", "--server", server, "--data", dir });
        Player.LoadScene("Loading");
    }

    [Fact]
    public void TheModelSceneShowsItsModelsOnTheirTargets()
    {
        using (var server = new Served())
        {
            StartModelScene(server.Url);
            Assert.True(Player.RunUntil(() => GameObject.Find("zhu-02") != null));
            Player.Frame();
            var target = GameObject.Find("zhu-01").transform;
            var model = target.GetChild(0);
            var close = GameObject.Find("Canvas/close");
            // Each model starts hidden under its target.
            Assert.False(model.gameObject.activeSelf);

            Player.Execute("see zhu-01");
            Assert.True(model.gameObject.activeSelf);
            // A seen model is shown at scale 2.5 and turned 90 degrees about x, the close button
            // stays hidden, and no object tagged Scanning remains.
            Assert.Equal(Vector3.one * 2.5f, model.localScale);
            Assert.Equal(90, model.localEulerAngles.x, 2);
            Assert.False(close.activeSelf);
            Assert.Null(GameObject.FindGameObjectWithTag("Scanning"));

            Player.Execute("lose zhu-01");
            // A lost model moves under modelparent and the close button appears.
            Assert.Same(GameObject.Find("modelparent").transform, model.parent);
            Assert.True(close.activeSelf);

            Player.Execute("click Canvas/close");
            Assert.True(GameObject.Find("Canvas").transform.Find("ScanningPanel").gameObject.activeSelf);
            Assert.False(close.activeSelf);
            // Close shows the scanning panel again and returns the model, hidden, to its target.
            Assert.Same(target, model.parent);
            Assert.False(model.gameObject.activeSelf);

            // Models lost out of the dictionary's order each go back to their own target.
            var target2 = GameObject.Find("zhu-02").transform;
            var model2 = target2.GetChild(0);
            foreach (var command in new[] { "see zhu-01", "see zhu-02", "lose zhu-02", "lose zhu-01", "click Canvas/close" }) Player.Execute(command);
            Assert.Same(target, model.parent);
            Assert.Same(target2, model2.parent);
            Assert.False(model.gameObject.activeSelf || model2.gameObject.activeSelf);

            // A target with two models hands both to the model parent when it is lost.
            var second = new GameObject("second").transform;
            // A second child added under zhu-02 checks that every child is handed over, not only
            // the first.
            second.SetParent(target2);
            Player.Execute("see zhu-02");
            Player.Execute("lose zhu-02");
            Assert.Same(GameObject.Find("modelparent").transform, model2.parent);
            Assert.Same(GameObject.Find("modelparent").transform, second.parent);

            Player.Execute("click ModelScanManager/Image/ReturnButton");
            Player.Frame();
            // The return button stops the player and goes back to the Loading scene.
            Assert.True(Player.Stopped);
            Assert.Equal("Loading", Player.ActiveScene);
        }
    }

    [Fact]
    public void AFailedModelDownloadLogsItsError()
    {
        string url;
        using (var server = new Served()) url = server.Url;
        using (var log = new Captured())
        {
            StartModelScene(url);
            // The server is already stopped, so the download fails and the refused connection is
            // logged.
            Assert.True(Player.RunUntil(() => log.Text.Contains("Connection refused")));
            Player.RunFrames(3);
            Assert.Null(GameObject.Find("zhu-01"));
            // After the failure no target exists and no model.zip is written under
            // persistentDataPath.
            Assert.False(File.Exists(Application.persistentDataPath + "\\model.zip"));
        }
    }

    [Fact]
    public void TheFullScreenPhotoPinchesWithinItsBoundsAndStaysInItsParent()
    {
        using (var server = new Served())
        {
            App.Start("--server", server.Url);
            App.Built("3", 1);
            Player.Execute("lose page-03");
            Player.RunFrames(2);
            Player.Execute("click Main Camera/New Game Object/0/ResCanvas(Clone)/Photo/PhotoImage");
            Player.Frame();
            var photo = GameObject.Find("UICanvas/Toast/fullscreenpanel/Photo/Photo").transform;
            Func<float, float> pinch = x => { Input.SetTouches(new Vector2(100, 100), new Vector2(x, 100)); Player.Frame(); return photo.localScale.x; };

            pinch(300);
            // Before the photo is pressed, pinching leaves the scale at 1.
            Assert.Equal(1, pinch(330));
            Player.Execute("press UICanvas/Toast/fullscreenpanel/Photo/Photo");
            pinch(300);
            // Widening the fingers from 200 to 230 apart gives 1.3; the step to 300 apart leaves
            // 1.3.
            Assert.Equal(1.3f, pinch(330), 3);
            Assert.Equal(1.3f, pinch(400), 3);
            photo.localPosition = new Vector3(200, -300, 0);
            // Narrowing from 300 to 280 apart gives 1.1, and the moved position is pulled back
            // inside the bounds.
            Assert.Equal(1.1f, pinch(380), 3);
            // 1024x768 at 1.1 in a 1024x768 parent: it may move 51.2 and 38.4 from the centre.
            Assert.Equal(51.2f, photo.localPosition.x, 2);
            Assert.Equal(-38.4f, photo.localPosition.y, 2);
            Player.Execute("release UICanvas/Toast/fullscreenpanel/Photo/Photo");
            // After release, a pinch no longer changes the scale.
            Assert.Equal(1.1f, pinch(450), 3);
        }
    }

    [Fact]
    public void APageModelTurnsWithOneFingerAndScalesWithTwo()
    {
        using (var server = new Served())
        {
            App.Start("--server", server.Url);
            var model = App.Built("6", 1).Find("0/model").GetChild(0).GetChild(0);
            Func<Vector2[], Transform> touch = points => { Input.SetTouches(points); Player.Frame(); return model; };

            touch(new[] { new Vector2(500, 500) });
            // Moving one finger 60 pixels right turns the model to 330 degrees about y and leaves
            // x at 0.
            Assert.Equal(330, touch(new[] { new Vector2(560, 520) }).localEulerAngles.y, 2);
            Assert.Equal(0, model.localEulerAngles.x, 2);
            touch(new[] { new Vector2(100, 100), new Vector2(300, 100) });
            // The fingers widen from 200 to 250 apart and the scale is expected at 0.15 plus 0.5.
            Assert.Equal(0.15f + 0.5f, touch(new[] { new Vector2(100, 100), new Vector2(350, 100) }).localScale.x, 3);
            // With both fingers on one point the scale stays at 0.65.
            Assert.Equal(0.65f, touch(new[] { new Vector2(100, 100), new Vector2(100, 100) }).localScale.x, 3);
        }
    }

    [Fact]
    public void TheScanLineMovesDownAndStartsAgainAndAutoRotateTurns()
    {
        App.Start();
        var line = GameObject.Find("UICanvas/Common/scanningpanel/ScanLine").transform;
        var ys = new List<float>();
        // The line's y is sampled once per frame for 60 frames.
        for (int i = 0; i < 60; i++) { Player.Frame(); ys.Add(line.localPosition.y); }
        var steps = ys.Zip(ys.Skip(1), (a, b) => b - a).ToList();
        // Nearly every step moves 8 down; one jump of more than 300 up shows a restart from the
        // top.
        Assert.True(steps.Count(s => s == -8) >= 55);
        Assert.Contains(steps, s => s > 300);
        Assert.InRange(ys.Min(), -187, -180);
        Assert.InRange(ys.Max(), 190, 197);

        var spinner = new GameObject("spinner").AddComponent<RenderHeads.Media.AVProVideo.Demos.AutoRotate>();
        Player.RunFrames(10);
        // AutoRotate turns its object within ten frames.
        Assert.NotEqual(Vector3.zero, spinner.transform.localEulerAngles);
    }

    [Fact]
    public void ShareBoxShowsTheScreenshotAndClosesWithItsButton()
    {
        App.Start();
        // An 8x8 texture stands in as the screenshot the share box shows.
        Util.ShareTexture = new Texture2D(8, 8);
        PanelMgs.Instance.OpenPanel<ShareBox>();
        Assert.Same(Util.ShareTexture, GameObject.Find("UICanvas/PopUI/sharebox/ShareImage").GetComponent<RawImage>().texture);
        Player.Execute("click UICanvas/PopUI/sharebox/CloseButton");
        Player.Frame();
        Assert.Null(GameObject.Find("UICanvas/PopUI/sharebox"));
    }

    [Fact]
    public void LocalStoresAndHelpersKeepTheirRules()
    {
        var dir = World.Fresh();
        var res = new GameObject("Root").AddComponent<ResMgs>();
        File.WriteAllText(Path.Combine(dir, "a.png"), "abc");
        res.WriteCachedJson(Util.SerializeObject(new LocalJsonList { localJsonList = new List<ResourceInfo> {
            new ResourceInfo { type = ImageTargetResourceType.Photo, md5 = "1", cache_path = Path.Combine(dir, "a.png") },
            new ResourceInfo { type = ImageTargetResourceType.Audio, md5 = "2", cache_path = Path.Combine(dir, "gone.wav") } } }));
        // The entry whose cached file is gone is dropped on reading, so only md5 "1" is left.
        Assert.Equal(new[] { "1" }, res.GetLocalCatchRes().Select(i => i.md5).ToArray());

        res.WriteNoteJson(Util.SerializeObject(new LocalNoteList { booklist = new List<BookNote> { new BookNote {
            bookName = "样书", page = new List<int> { 3 },
            content = new List<PageContentList> { new PageContentList { contentList = new List<PageContent> { new PageContent { time = 5, noteContent = "笔记" } } } } } } }));
        var book = res.GetNote().Single();
        Assert.Equal("样书", book.bookName);
        Assert.Equal("笔记", book.content[0].contentList[0].noteContent);

        // Each MD5 byte gives two hex digits: 0x00 becomes "00".
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Util.GetFileMD5(Path.Combine(dir, "a.png")));
        // A missing file gives an empty string.
        Assert.Equal(string.Empty, Util.GetFileMD5(Path.Combine(dir, "none.png")));
        var now = new DateTime(2026, 12, 18, 9, 30, 15, 250);
        // Converting to a long and back keeps the value down to the millisecond.
        Assert.Equal(now, Util.ConvertLongToDateTime(Util.ConvertDataTimeToLong(now)));
        // Every byte is percent-encoded, letters included.
        Assert.Equal("%41%42", Util.UrlEnCode("AB", "utf-8"));
        // Empty input gives null.
        Assert.Null(Util.UrlEnCode("", "utf-8"));
        Assert.Equal("好 书", Util.UrlDeCode("%E5%A5%BD%20%E4%B9%A6", "utf-8"));

        Log.Init();
        Log.Debug("one");
        Log.Warning("two");
        Log.Error("three");
        var lines = File.ReadAllLines(Path.Combine(dir, "Log", SystemInfo.deviceUniqueIdentifier + ".txt"));
        // Each log line starts with its level and a colon, in the order written, in a file named
        // after the device identifier under Log.
        Assert.Equal(new[] { "Debug:", "Warning:", "Error:" }, lines.Select(l => l.Substring(0, l.IndexOf(':') + 1)).ToArray());
        // The message follows the level's prefix after a space.
        Assert.EndsWith(" three", lines[2]);
    }
}
