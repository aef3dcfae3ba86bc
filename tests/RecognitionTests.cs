/*
 * Plays page recognition end to end. The Player commands see and lose stand for the tracker
 * finding and losing a page target. The tests check the overlay built under the page's object, the
 * resource cache on disk, the media viewers and their full-screen views, and how a lost page's
 * overlay is handed to the camera and back. The helpers walk the built hierarchy: the page
 * object's first child holds one child per box, named by its box number, each with a cloned
 * ResCanvas whose scroll view holds the resource buttons. The last two facts call NetMgs directly
 * for the cache lookup and for failed loads.
 */
using System;
using System.IO;
using System.Linq;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;
using Xunit;

public class RecognitionTests
{
    /// <summary>
    /// The overlay is taken as the first child of the page's object.
    /// </summary>
    static Transform Overlay(string page) { return GameObject.Find(page).transform.GetChild(0); }
    /// <summary>
    /// Box children are named by their index from 0, so box 1 is found under "1".
    /// </summary>
    static Transform Canvas(Transform overlay, int box = 0) { return overlay.Find(box + "/ResCanvas(Clone)"); }
    static T Get<T>(Transform canvas, string path) { return canvas.Find(path).GetComponent<T>(); }
    static void Click(Transform t) { t.GetComponent<Button>().onClick.Invoke(); }
    static string[] Buttons(Transform canvas)
    {
        // A button without a Text child is reported as "(hidden)", which is how a single-resource
        // box shows its only button.
        return canvas.Find("MyScrollView/Viewport/Content").Cast<Transform>().Select(b => b.GetComponentInChildren<Text>() == null ? "(hidden)" : b.GetComponentInChildren<Text>().text).ToArray();
    }

    [Fact]
    public void SeeingAPageBuildsItsOverlayAndCachesItsMedia()
    {
        using (var log = new Captured())
        using (var server = new Served())
        {
            var dir = App.Start("--server", server.Url);
            // A page turned in the world: each canvas still lies in its board's plane.
            GameObject.Find("7").transform.localRotation = Quaternion.Euler(0, 0, 30);
            Player.Execute("see page-07");
            // Seeing the target sets the found flag and the page number at once, before the
            // overlay is built.
            Assert.True(Util.IsFound);
            Assert.Equal(7, Util.CurrentPageNum);
            Player.RunSeconds(0.5f);
            // While resources download, the load panel is shown and the scanning panel is closed.
            Assert.NotNull(GameObject.Find("UICanvas/Toast/loadpanel"));
            Assert.Null(GameObject.Find("UICanvas/Common/scanningpanel"));
            // Found again while the overlay is being built: one overlay all the same.
            Player.Execute("see page-07");

            var overlay = App.Built("7", 4, false);
            Player.RunSeconds(1.5f);
            // After the double see there is still one child under the page and one dictionary
            // entry.
            Assert.Equal(1, GameObject.Find("7").transform.childCount);
            Assert.Single(Util.TargetAndResDic);
            // A quaternion whose w has magnitude 1 is an identity rotation, so the canvas lies
            // flat in its box.
            Assert.Equal(1, Math.Abs(Canvas(overlay).localRotation.w), 3);
            Assert.Equal(2, overlay.childCount);
            // Box 1 sits at the x position given by the box's boxPositionX.
            Assert.Equal(0.1f, overlay.Find("1").localPosition.x, 3);
            Assert.Equal(new Vector2(300, 200), ((RectTransform)Canvas(overlay).transform).sizeDelta);
            // Resource keys are page_box_resource: box 0 of page 7 has three resources and box 1
            // has one.
            Assert.Equal(new[] { "7_0_0", "7_0_1", "7_0_2", "7_1_0" }, Util.ResourcePrefabDic.Keys.OrderBy(k => k).ToArray());
            // Both sides are sorted with ordinal order, so only the set of button labels is
            // compared.
            Assert.Equal(new[] { "图片", "文字", "链接" }.OrderBy(b => b, StringComparer.Ordinal), Buttons(Canvas(overlay)).OrderBy(b => b, StringComparer.Ordinal));
            Assert.Equal("第七页的文字", Get<Text>(Canvas(overlay), "TextScrollView/Viewport/Content/MyText").text);
            // The text viewer is opened by default, showing the page's text.
            Assert.True(Canvas(overlay).Find("TextScrollView").gameObject.activeSelf);
            Assert.Equal(new[] { "(hidden)" }, Buttons(Canvas(overlay, 1)));
            // A box whose only resource is audio shows the audio viewer with its button hidden.
            Assert.True(Canvas(overlay, 1).Find("Audio").gameObject.activeSelf);
            Assert.Null(GameObject.Find("UICanvas/Toast/loadpanel"));

            var cache = Path.Combine(dir, "cache");
            Assert.True(File.Exists(Path.Combine(cache, "photo.png")) && File.Exists(Path.Combine(cache, "sound.wav")));
            // The photo and the sound are cached, so the local cache list holds two entries.
            Assert.Equal(2, Util.localCatchList.Count);
            // One download record is sent per resource, four for page 7.
            Assert.True(Player.RunUntil(() => log.Count("saveArDownloadRecord.do") == 4));

            // The video is handed back as its URL at once, then cached with the index written.
            var video = App.Built("5", 1);
            // The video prefab's text is the server's /ftp/ URL, used before the local copy is
            // ready.
            Assert.StartsWith(server.Url + "/ftp/", Util.ResourcePrefabDic["5_0_0"].text);
            Assert.True(Player.RunUntil(() => File.Exists(Path.Combine(cache, "clip.mp4")) && File.Exists(Path.Combine(dir, "localcache.json"))));
            Assert.Contains("clip.mp4", File.ReadAllText(Path.Combine(dir, "localcache.json")));

            // Page 7 lost while page 5 is the page found: nothing of page 7 moves.
            Player.Execute("lose page-07");
            Player.RunFrames(2);
            // A lose for a page that is no longer the current page leaves its overlay parented to
            // the page and keeps page 5 as found.
            Assert.Same(GameObject.Find("7").transform, overlay.parent);
            Assert.True(Util.IsFound);
            Assert.Equal(5, Util.CurrentPageNum);
            Assert.Empty(Player.Errors);
        }
    }

    [Fact]
    public void TheOverlayShowsEachMediaInItsViewer()
    {
        using (var log = new Captured())
        using (var server = new Served())
        {
            App.Start("--server", server.Url);
            var canvas = Canvas(App.Built("7", 4));
            var buttons = canvas.Find("MyScrollView/Viewport/Content");
            Click(buttons.Find("7_0_1"));
            // Tapping the photo button loads the 64-pixel-wide sample into the photo viewer and
            // hides the text viewer.
            Assert.Equal(64, Get<Image>(canvas, "Photo/PhotoImage").sprite.texture.width);
            Assert.True(canvas.Find("Photo").gameObject.activeSelf);
            Assert.False(canvas.Find("TextScrollView").gameObject.activeSelf);
            Click(buttons.Find("7_0_2"));
            Click(canvas.Find("Link"));
            // The link button calls Application.OpenURL, which the captured log records.
            Assert.Contains("OpenURL: https://www.example.com/book/page-7", log.Text);

            var audio = Canvas(App.Built("4", 1));
            // The two-second sample sound shows its length as 00:02 before playing.
            Assert.Equal("00:02", Get<Text>(audio, "Audio/Progress/LengTimeText").text);
            Click(audio.Find("Audio/Audio"));
            Player.RunSeconds(1.1f);
            Assert.Equal("00:01", Get<Text>(audio, "Audio/Progress/ProgressTimeText").text);
            // After 1.1 seconds of a 2-second clip, the slider is about 0.55.
            Assert.InRange(Get<Slider>(audio, "Audio/Progress/Slider").value, 0.5f, 0.6f);
            Click(audio.Find("Audio/Audio"));
            Assert.False(Get<AudioSource>(audio, "Audio/Audio").isPlaying);
            // A second tap pauses playback and switches the button back to its play sprite.
            Assert.Equal("audioPlaySp", Get<Image>(audio, "Audio/Audio").sprite.name);

            var video = Canvas(App.Built("5", 1));
            // The video button only appears once the load indicator is hidden.
            Assert.True(Player.RunUntil(() => video.Find("Video/VideoButton").gameObject.activeSelf));
            Assert.False(video.Find("Video/Load").gameObject.activeSelf);
            var player = Get<MediaPlayer>(video, "Video/VideoPlayer");
            Click(video.Find("Video/VideoButton"));
            Player.RunFrames(3);
            Assert.True(player.Control.IsPlaying());
            Click(video.Find("Video/VideoButton"));
            Assert.False(player.Control.IsPlaying());
            // Played to its end, it plays again from the start at the next tap.
            Click(video.Find("Video/VideoButton"));
            // 3.2 seconds plays the 3-second clip to its end, so the next tap must restart it.
            Player.RunSeconds(3.2f);
            Click(video.Find("Video/VideoButton"));
            Player.RunFrames(3);
            Assert.True(player.Control.IsPlaying());
            // Restarting from the start puts the playback position under half a second.
            Assert.InRange(player.Control.GetCurrentTimeMs(), 1, 500);

            var model = App.Built("6", 1).Find("0/model");
            // The model prefab is instantiated two levels under the box's model node.
            var tree = model.GetChild(0).GetChild(0);
            Assert.Equal("tree(Clone)", tree.name);
            Assert.NotNull(tree.GetComponent<ModelTouchMe>());
            Assert.Equal(2, tree.childCount);
            Click(Canvas(Overlay("6")).Find("MyScrollView/Viewport/Content/6_0_0"));
            // Tapping the model button again keeps one model instead of adding another.
            Assert.Equal(1, model.childCount);
            Assert.True(tree.gameObject.activeSelf);
            Assert.Empty(Player.Errors);
        }
    }

    [Fact]
    public void TheNextStartReadsCachedCopies()
    {
        using (var log = new Captured())
        using (var server = new Served())
        {
            var dir = App.Start("--server", server.Url);
            App.Built("5", 1);
            // The video is cached first, so its index write happens before the photo is
            // downloaded.
            Assert.True(Player.RunUntil(() => File.Exists(Path.Combine(dir, "cache", "clip.mp4"))));
            // The photo comes after the video's index write; quitting writes the index again.
            App.Built("4", 1);
            App.Built("7", 4);
            Player.Execute("quit");
            Assert.Contains("photo.png", File.ReadAllText(Path.Combine(dir, "localcache.json")));

            // The app is configured again on the same data directory, so the second start reads
            // the cache index written by quit.
            Program.Configure(new[] { "--server", server.Url, "--book", App.Sample("sample.zip"), "--data", dir });
            Player.Reset();
            Player.Paced = false;
            // The download count is taken before the reload; the count must not grow, so every
            // resource comes from the cache.
            int downloads = log.Count("GET /ftp/");
            Player.LoadScene("Loading");
            Assert.True(Player.RunUntil(() => GameObject.Find("4") != null));
            App.Built("4", 1);
            App.Built("5", 1);
            App.Built("7", 4);
            Assert.StartsWith("file://", Util.ResourcePrefabDic["4_0_0"].resWWW.url);
            Assert.StartsWith("file://", Util.ResourcePrefabDic["7_0_1"].resWWW.url);
            Assert.StartsWith("file://", Util.ResourcePrefabDic["5_0_0"].text);
            Assert.Equal(downloads, log.Count("GET /ftp/"));
        }
    }

    [Fact]
    public void AResourceMissingOnTheServerTearsTheOverlayDown()
    {
        using (var server = new Served())
        {
            App.Start("--server", server.Url);
            App.Built("3", 1);
            // Page 8 names a resource the server does not have, so its download fails.
            Player.Execute("see page-08");
            Assert.True(Player.RunUntil(() => GameObject.Find("UICanvas/Toast/hintbox") != null));
            Player.RunFrames(2);
            // The hint text is checked in the hintbox's dumped tree.
            Assert.Contains("\"下载失败，请检查网络是否连接\"", Player.Tree("UICanvas/Toast/hintbox"));
            Assert.Equal(0, GameObject.Find("8").transform.childCount);
            // Page 3's overlay is not page 8's to tear down.
            Assert.Equal(1, GameObject.Find("3").transform.childCount);
            // Only page 3's resources and its one dictionary entry remain after page 8 is torn
            // down.
            Assert.Equal(new[] { "3_0_0" }, Util.ResourcePrefabDic.Keys);
            Assert.Single(Util.TargetAndResDic);
            // The failure clears the found flag and brings back the scanning panel.
            Assert.False(Util.IsFound);
            Assert.NotNull(GameObject.Find("UICanvas/Common/scanningpanel"));
        }
    }

    [Fact]
    public void ABrokenFirstVideoTearsDownAPageThatHasMore()
    {
        App.Start();
        // Page 2 opens with a video whose cached copy is gone, then its link.
        Util.PageInfoDic["2"].boxDescribe[0].resourceDescribe.Insert(0, new ImageTargetResourceDescribe { type = ImageTargetResourceType.Video, path = "arFileUpload/clip.mp4", md5 = "v1" });
        // A cache entry of the same type and md5 points at a file that does not exist, so the
        // video loads from that path and fails.
        Util.localCatchList.Add(new ResourceInfo { type = ImageTargetResourceType.Video, md5 = "v1", cache_path = "/no/such/clip.mp4" });
        Player.Execute("see page-02");
        Assert.True(Player.RunUntil(() => GameObject.Find("UICanvas/Toast/hintbox") != null));
        Player.RunFrames(2);
        Assert.Contains("资源加载错误，请清空缓存后重试！", Player.Tree("UICanvas/Toast/hintbox"));
        // The whole page is torn down, although its link resource is fine.
        Assert.Equal(0, GameObject.Find("2").transform.childCount);
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void LosingAPageHandsTheOverlayToTheCameraAndItsViewersGoFullScreen()
    {
        using (var log = new Captured())
        using (var server = new Served())
        {
            App.Start("--server", server.Url);
            var overlay = App.Built("7", 4);
            Player.Execute("lose page-07");
            Player.RunFrames(2);
            // A read record is sent for each of the four resources when the page is lost.
            Assert.True(Player.RunUntil(() => log.Count("saveArReadRecord.do") == 4));
            Assert.Same(Camera.main.transform, overlay.parent);
            // The lost overlay is moved in front of the camera, 0.55 units along its z axis.
            Assert.Equal(new Vector3(0, 0, 0.55f), overlay.localPosition);
            Assert.NotNull(GameObject.Find("UICanvas/Forward/imagetargetcontrolpanel"));
            // The control panel opens and the object tracker is stopped while the overlay is held
            // by the camera.
            Assert.False(TrackerManager.Instance.GetTracker<ObjectTracker>().IsActive);

            var canvas = Canvas(overlay);
            Click(canvas.Find("MyScrollView/Viewport/Content/7_0_1"));
            Player.Execute("click Main Camera/New Game Object/0/ResCanvas(Clone)/Photo/PhotoImage");
            var full = GameObject.Find("UICanvas/Toast/fullscreenpanel").transform;
            // The full-screen photo fills a 1024x768 area.
            Assert.Equal(new Vector2(1024, 768), ((RectTransform)full.Find("Photo/Photo")).sizeDelta);
            Assert.Null(GameObject.Find("UICanvas/Forward"));
            // While the full-screen view is open, the Forward layer is closed and the overlay
            // hidden. ReturnButton restores both.
            Assert.False(overlay.gameObject.activeSelf);
            Player.Execute("click UICanvas/Toast/fullscreenpanel/ReturnButton");
            Player.Frame();
            Assert.Null(GameObject.Find("UICanvas/Toast/fullscreenpanel"));
            Assert.NotNull(GameObject.Find("UICanvas/Forward"));
            Assert.True(overlay.gameObject.activeSelf);
            // A photo without a picture opens an empty full-screen view.
            PanelMgs.Instance.OpenPanel<FullScreenPanel>(true, null);
            Assert.NotNull(GameObject.Find("UICanvas/Toast/fullscreenpanel/Photo/Photo"));
            Player.Execute("click UICanvas/Toast/fullscreenpanel/ReturnButton");
            Player.Frame();
            Assert.NotNull(GameObject.Find("UICanvas/Forward"));

            // QuitButton puts the overlay back on its page, hidden, and tracking starts again.
            Player.Execute("click UICanvas/Forward/imagetargetcontrolpanel/QuitButton");
            Player.Frame();
            Assert.Same(GameObject.Find("7").transform, overlay.parent);
            // Going back hides the first box but keeps the overlay under its page.
            Assert.False(overlay.GetChild(0).gameObject.activeSelf);
            Assert.NotNull(GameObject.Find("UICanvas/Common/scanningpanel"));
            Assert.True(TrackerManager.Instance.GetTracker<ObjectTracker>().IsActive);
            Player.Execute("see page-07");
            Player.Frame();
            // Seeing the page again reuses the same overlay and shows both boxes, and nothing is
            // rebuilt, as the count of four prefabs shows.
            Assert.Same(overlay, Overlay("7"));
            Assert.True(overlay.GetChild(0).gameObject.activeSelf && overlay.GetChild(1).gameObject.activeSelf);
            Assert.Equal(4, Util.ResourcePrefabDic.Count);

            // Notes and their ReturnButton put a lost page's overlay back on its page too.
            Player.Execute("lose page-07");
            Assert.True(Player.RunUntil(() => overlay.parent == Camera.main.transform));
            Player.Execute("click UICanvas/Common/mainpanel/Bottom/NotesBtn");
            Assert.True(Player.RunUntil(() => GameObject.Find("UICanvas/Common/notepanel") != null));
            Player.Execute("click UICanvas/Common/notepanel/Top/ReturnButton");
            Player.Frame();
            // Leaving the notes panel also puts the overlay back on its page.
            Assert.Same(GameObject.Find("7").transform, overlay.parent);
            Player.Execute("see page-07");
            Player.Frame();
            Assert.True(overlay.GetChild(0).gameObject.activeSelf);
        }
    }

    [Fact]
    public void TheVideoPlaysFullScreenOnceThePageIsLost()
    {
        using (var server = new Served())
        {
            App.Start("--server", server.Url);
            var video = Canvas(App.Built("5", 1));
            Player.Execute("lose page-05");
            Player.RunFrames(2);
            // On a lost page the video button opens the full-screen player instead of playing in
            // place.
            Click(video.Find("Video/VideoButton"));
            var full = GameObject.Find("UICanvas/Toast/fullscreenpanel").transform;
            var length = Get<Text>(full, "Video/Progress/LenghtText");
            // The length label fills in once the 3-second clip is open.
            Assert.True(Player.RunUntil(() => length.text == "00:03"));
            Assert.Equal(new Vector2(1024, 768), ((RectTransform)full.Find("Video/VideoUGUI")).sizeDelta);
            Assert.True(full.Find("Video/VideoButton").gameObject.activeSelf);
            Assert.False(full.Find("Video/Load").gameObject.activeSelf);

            Click(full.Find("Video/VideoButton"));
            Player.RunSeconds(1.5f);
            Assert.Equal("00:01", Get<Text>(full, "Video/Progress/ProgressText").text);
            // The play icon is transparent while playing.
            Assert.Equal(0, Get<Image>(full, "Video/VideoButton/Image").color.a);
            Player.RunSeconds(2f);
            // After 3.5 seconds in total the clip has ended, the progress is back at 00:00, and
            // the icon is opaque again.
            Assert.Equal("00:00", Get<Text>(full, "Video/Progress/ProgressText").text);
            Assert.Equal(1, Get<Image>(full, "Video/VideoButton/Image").color.a);
            // Played to its end, it plays again from the start.
            Click(full.Find("Video/VideoButton"));
            Player.RunSeconds(1.5f);
            Assert.Equal("00:01", Get<Text>(full, "Video/Progress/ProgressText").text);
            Assert.True(Get<MediaPlayer>(full, "Video/VideoPlayer").Control.IsPlaying());
            Assert.Empty(Player.Errors);
        }
    }

    [Fact]
    public void ATargetThatIsNoPageOfTheBookOnlyLogs()
    {
        App.Start();
        // Page 9 has a target in the scene but no entry in the book, so nothing is built or found.
        Player.Execute("see page-09");
        Player.RunSeconds(1.5f);
        Assert.False(Util.IsFound);
        Assert.Equal(0, GameObject.Find("9").transform.childCount);
        Assert.NotNull(GameObject.Find("UICanvas/Common/scanningpanel"));
    }

    [Fact]
    public void VerifyVersionInfoLooksForTheSameTypeAndMd5InTheCache()
    {
        World.Fresh();
        var net = new GameObject("Root").AddComponent<NetMgs>();
        var info = new ResourceInfo { type = ImageTargetResourceType.Photo, md5 = "m1", cache_path = "arFileUpload/p.png" };
        bool local;

        Util.localCatchList = null;
        // With no cache list, the lookup returns null and reports not local.
        Assert.Null(net.VerifyVersionInfo(info, out local));
        Assert.False(local);

        Util.localCatchList = new System.Collections.Generic.List<ResourceInfo>();
        // With no matching entry, the resource's own path is returned and local stays false.
        Assert.Equal("arFileUpload/p.png", net.VerifyVersionInfo(info, out local));
        Assert.False(local);

        Util.localCatchList.Add(new ResourceInfo { type = ImageTargetResourceType.Audio, md5 = "m1", cache_path = "/c/a.wav" });
        // A matching md5 with a different type does not count as a match.
        Assert.Equal("arFileUpload/p.png", net.VerifyVersionInfo(info, out local));
        Assert.False(local);

        Util.localCatchList.Add(new ResourceInfo { type = ImageTargetResourceType.Photo, md5 = "m1", cache_path = "/c/p.png" });
        // Only the same type and the same md5 return the cached path and set local.
        Assert.Equal("/c/p.png", net.VerifyVersionInfo(info, out local));
        Assert.True(local);
    }

    [Fact]
    public void AFailedLoadHandsThePrefabBackWithStatusMinusOne()
    {
        // A zero-byte file on the server side makes the second load fail on decoding.
        File.WriteAllBytes(App.Sample("files/empty.png"), new byte[0]);
        using (var server = new Served())
        {
            App.Start("--server", server.Url);
            var failed = new System.Collections.Generic.List<ResourcePrefab>();
            Action<ResourcePrefab> listen = p => failed.Add(p);
            Util.OnGetByteFormWWWAction += listen;
            try
            {
                // Each tuple holds a path and the method's third argument. The missing absolute
                // path, with true, fails without a hint; the empty file fetched by name, with
                // false, opens the hint.
                foreach (var load in new[] { Tuple.Create("/no/such/file.png", true), Tuple.Create("empty.png", false) })
                {
                    var prefab = new ResourcePrefab { type = ImageTargetResourceType.Photo };
                    NetMgs.Instance.StartCoroutine(NetMgs.Instance.GetResouceJsonWWWOrLoacl(load.Item1, prefab, load.Item2, "m"));
                    Assert.True(Player.RunUntil(() => failed.Contains(prefab)), load.Item1);
                    // A failed load hands the prefab back through the event with status -1.
                    Assert.Equal(-1, prefab.status);
                    Assert.Equal(load.Item2, GameObject.Find("UICanvas/Toast/hintbox") == null);
                    // The hint is closed and a frame run, so the next case starts with no hintbox.
                    PanelMgs.Instance.ClosePanel(PanelLayer.Toast, "hintbox");
                    Player.Frame();
                }
            }
            finally { Util.OnGetByteFormWWWAction -= listen; }
        }
    }
}
