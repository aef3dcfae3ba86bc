/*
 * These tests drive the app with the engine player from the Loading scene into the book scene and
 * check what start-up leaves behind: the device log, the managers on Root, the user name and
 * avatar, the page dictionary and targets, the pruned cache index and the page list's "+" toggle.
 * Other tests cover a repeated data-set request, a failed avatar fetch, sharing a screenshot,
 * returning to the host and closing the hint box. Each test begins with World.Fresh, directly or
 * through App.Start, so static state and scene objects from one test do not leak into the next.
 */
using System.IO;
using System.Linq;
using com.founder.dps.utils;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
    /// <summary>
    /// Collects, in sibling order, the label of each direct child of the object at path, read from
    /// that child's first child; a child whose first child has no Text throws.
    /// </summary>
    static string[] Texts(string path)
    {
        return GameObject.Find(path).transform.Cast<Transform>().Select(t => t.GetChild(0).GetComponent<Text>().text).ToArray();
    }

    [Fact]
    public void StartOpensTheBookWithItsPagesTargetsAvatarAndCacheIndex()
    {
        var dir = World.Fresh();
        // A cache index from an earlier run: Root.Start keeps the entry whose file is still there.
        File.WriteAllText(Path.Combine(dir, "kept.png"), "x");
        // The second entry points at a file that does not exist, so only md5 "a" should survive,
        // as checked further down.
        File.WriteAllText(Path.Combine(dir, "localcache.json"), "{\"localJsonList\":[{\"type\":4,\"md5\":\"a\",\"cache_path\":\"" + Path.Combine(dir, "kept.png") + "\"},{\"type\":4,\"md5\":\"b\",\"cache_path\":\"/gone.png\"}]}");
        Program.Configure(new[] { "--book", App.Sample("sample.zip"), "--data", dir, "--user", "alice", "--avatar", "file://" + App.Sample("files/avatar.png") });
        Player.LoadScene("Loading");
        // The sample book has eight pages, so object "8" is the last page target; waiting on it
        // and on the avatar sprite together covers both loads.
        Assert.True(Player.RunUntil(() => Util.UserIconSp != null && GameObject.Find("8") != null));

        Assert.Equal("book", Player.ActiveScene);
        Assert.True(File.Exists(Path.Combine(dir, "Log", SystemInfo.deviceUniqueIdentifier + ".txt")));
        var root = GameObject.Find("Root");
        Assert.NotNull(root.GetComponent<ResMgs>());
        Assert.NotNull(root.GetComponent<NetMgs>());
        Assert.Equal("alice", Util.UserLoginName);
        // The sprite must hold the decoded sample avatar, whose width this assertion fixes at 32.
        Assert.Equal(32, Util.UserIconSp.texture.width);
        Assert.True(File.Exists(Path.Combine(dir, "sample.json")));
        Assert.Equal(8, Util.PageInfoDic.Count);
        Assert.Equal("1", Util.PageInfoDic["1"].index);
        Assert.NotNull(GameObject.Find("5").GetComponent<TargetTrackableEventHandler>());
        Assert.Equal(new[] { "a" }, Util.localCatchList.Select(i => i.md5).ToArray());
        Assert.NotNull(GameObject.Find("UICanvas/Common/scanningpanel"));

        // Five page numbers fit in the top list; the sixth slot is the toggle that opens MorePage
        // with pages 6 to 8.
        Assert.Equal(new[] { "1", "2", "3", "4", "5", "+" }, Texts("UICanvas/Common/mainpanel/Top/PageList"));
        var more = GameObject.Find("UICanvas/Common/mainpanel/Top").transform.Find("MorePage").gameObject;
        Assert.False(more.activeSelf);
        // The sixth PageItem clone is the toggle, so clicking it twice shows MorePage with "-" and
        // then hides it with "+" again.
        const string plus = "click UICanvas/Common/mainpanel/Top/PageList/PageItem(Clone)[6]";
        Player.Execute(plus);
        Assert.True(more.activeSelf);
        Assert.Equal(new[] { "6", "7", "8" }, Texts("UICanvas/Common/mainpanel/Top/MorePage"));
        Assert.Equal("-", Texts("UICanvas/Common/mainpanel/Top/PageList")[5]);
        Player.Execute(plus);
        Assert.False(more.activeSelf);
        Assert.Equal("+", Texts("UICanvas/Common/mainpanel/Top/PageList")[5]);
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void ABookAskedForAgainBeforeTheCameraStartsLoadsOnce()
    {
        var dir = World.Fresh();
        Program.Configure(new[] { "--book", App.Sample("sample.zip"), "--data", dir });
        Player.LoadScene("book");
        Player.Frame();
        // Asks for the data set right after one frame, before the camera starts, so it overlaps
        // the scene's own request.
        ImageTargetManager.GetTargetInstance().GetDataSet();
        Assert.True(Player.RunUntil(() => GameObject.Find("1") != null));
        // One more frame lets a second load, if any, register before the data sets are counted.
        Player.Frame();
        Assert.Single(Vuforia.TrackerManager.Instance.GetTracker<Vuforia.ObjectTracker>().GetDataSets());
    }

    [Fact]
    public void StartGoesOnWhenTheAvatarCannotBeFetched()
    {
        using (var log = new Captured())
        {
            // Cleared first because the sprite is static; a value left from another test would
            // make the null check pass for the wrong reason.
            Util.UserIconSp = null;
            // This --avatar follows the default one that App.Start passes and names a missing
            // file.
            App.Start("--avatar", "file:///no/such/avatar.png");
            Assert.True(Player.RunUntil(() => log.Text.Contains("下载头像出错")));
            Assert.Null(Util.UserIconSp);
            Assert.NotNull(GameObject.Find("UICanvas/Common/mainpanel"));
        }
    }

    [Fact]
    public void ShareHandsTheScreenshotToTheHost()
    {
        var dir = App.Start();
        // Cleared so that the file read below can only come from this click.
        ARUtil.lastShared = null;
        Player.Execute("click UICanvas/Common/mainpanel/Bottom/ShareBtn");
        Player.RunFrames(3);

        var jpeg = File.ReadAllBytes(ARUtil.lastShared);
        // FF D8 is the JPEG start-of-image marker.
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2).ToArray());
        Assert.StartsWith(Path.Combine(dir, "share"), ARUtil.lastShared);
        Assert.True(File.Exists(Util.ShareAppPath));
        Assert.StartsWith(dir, Util.ShareAppPath);
        // The host finds its copy under SHAREIMGURL by the same file name.
        Assert.True(File.Exists(Util.SHAREIMGURL + Path.GetFileName(Util.ShareAppPath)));
        Assert.NotNull(GameObject.Find("UICanvas/Common/mainpanel/Top"));
        Assert.NotNull(GameObject.Find("UICanvas/Common/scanningpanel"));
    }

    [Theory]
    [InlineData("click UICanvas/Common/mainpanel/Top/ReturnBtn")]
    [InlineData("key Escape")]
    public void ReturnGoesBackToTheHost(string command)
    {
        var dir = App.Start();
        Player.Execute(command);
        Player.Frame();

        // Both routes must stop the player, reload Loading without the UI canvas and save the
        // cache index.
        Assert.True(Player.Stopped);
        Assert.Equal("Loading", Player.ActiveScene);
        Assert.Null(GameObject.Find("UICanvas"));
        Assert.NotNull(GameObject.Find("LoadSceneManager"));
        Assert.True(File.Exists(Path.Combine(dir, "localcache.json")));
    }

    [Fact]
    public void HintBoxShowsItsTextAndEitherButtonClosesIt()
    {
        App.Start();
        foreach (var button in new[] { "CancleButton", "CommitButton" })
        {
            PanelMgs.Instance.OpenPanel<HintBox>("下载失败，请检查网络是否连接");
            Assert.Contains("\"下载失败，请检查网络是否连接\"", Player.Tree("UICanvas/Toast/hintbox"));
            Player.Execute("click UICanvas/Toast/hintbox/BgImage/" + button);
            Player.Frame();
            Assert.Null(GameObject.Find("UICanvas/Toast/hintbox"));
        }
        // A panel closing itself finds its entry under its lower-cased class name.
        PanelMgs.Instance.OpenPanel<HintBox>("x");
        // Close is non-public, so reflection calls it to test a panel closing itself.
        typeof(PanelBase).GetMethod("Close", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Invoke(GameObject.Find("UICanvas").GetComponent<HintBox>(), null);
        Player.Frame();
        Assert.Null(GameObject.Find("UICanvas/Toast/hintbox"));
    }
}
