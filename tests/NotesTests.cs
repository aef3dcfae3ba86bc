/*
 * Drives the app's note and comment panels through Player commands and checks what their lists,
 * hints, tab sprites and input fields show. Most facts run against a local Served server, and most
 * make a page current with App.Built before opening a panel, because publishing is refused before
 * a scan. The static helpers reach every widget by its scene path under UICanvas. Open and Publish
 * block on Player.RunUntil, so each helper leaves the panel in a settled state that the next
 * assertion can read.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;
using Xunit;

public class NotesTests
{
    const string Main = "UICanvas/Common/mainpanel/";

    /// <summary>
    /// Reads the panel's list entries, skipping inactive ones. With an empty textPath each entry
    /// yields its object name; otherwise it yields the Text found at that path under the entry.
    /// </summary>
    static string[] Items(string panel, string textPath)
    {
        return GameObject.Find("UICanvas/Common/" + panel + "/Top/InfoScrollView/Viewport/Content").transform.Cast<Transform>()
            .Where(t => t.gameObject.activeSelf).Select(t => textPath == "" ? t.name : t.Find(textPath).GetComponent<Text>().text).ToArray();
    }
    /// <summary>
    /// Counts by name, so it also works for entries whose text children have not been filled in
    /// yet.
    /// </summary>
    static int Count(string panel) { return Items(panel, "").Length; }
    static string Sprite(string path) { return GameObject.Find(path).GetComponent<Image>().sprite.name; }
    /// <summary>
    /// Reads the publish field as it stands after the panel has processed any typing.
    /// </summary>
    static string Field(string panel) { return GameObject.Find("UICanvas/Common/" + panel + "/Bottom/BgImage/PublishInputField").GetComponent<InputField>().text; }
    /// <summary>
    /// Returns null when no hintbox is open, so callers use it both to test for a hint and to read
    /// its text.
    /// </summary>
    static string Hint() { var h = GameObject.Find("UICanvas/Toast/hintbox"); return h == null ? null : h.transform.Find("Text").GetComponent<Text>().text; }
    /// <summary>
    /// Clicks the hint's commit button only when a hint is open, then runs one frame so the hint is
    /// gone before the next command.
    /// </summary>
    static void CloseHint() { if (Hint() != null) { Player.Execute("click UICanvas/Toast/hintbox/BgImage/CommitButton"); Player.Frame(); } }
    /// <summary>Opens the panel and waits until its list holds that many items (none: until the hint says so).</summary>
    static void Open(string button, string panel, int items)
    {
        // A non-zero count waits for that many entries. Zero waits for the hint, because an empty
        // list opens a hint instead of showing entries. The hint is then closed so later clicks
        // reach the panel.
        Player.Execute("click " + Main + "Bottom/" + button);
        Assert.True(Player.RunUntil(() => GameObject.Find("UICanvas/Common/" + panel) != null
            && (items > 0 ? Count(panel) == items : Hint() != null)));
        CloseHint();
    }
    static void Publish(string panel, string text, System.Func<bool> done)
    {
        // The input path and the text are sent in one command string, separated by a space.
        Player.Execute("type UICanvas/Common/" + panel + "/Bottom/BgImage/PublishInputField " + text);
        Player.Execute("click UICanvas/Common/" + panel + "/Bottom/BgImage/PublishButton");
        // The caller's condition decides when the reply has been applied; a false result from
        // RunUntil fails the test.
        Assert.True(Player.RunUntil(done));
        // Gives the panel a further 0.3 seconds after the condition holds and before the caller
        // reads it.
        Player.RunSeconds(0.3f);
    }
    static void Return(string panel)
    {
        Player.Execute("click UICanvas/Common/" + panel + "/Top/ReturnButton");
        // One frame lets the panel close before callers assert that it is gone.
        Player.Frame();
    }

    [Fact]
    public void NotesAreListedForThePageOrTheBookAndPublishedAtTheTop()
    {
        using (var server = new Served())
        {
            App.Start("--server", server.Url);
            // Page 3 comes first and has no notes, so its panel opens on the hint. Page 5 then
            // opens already listing the page-3 note, so its count is 1.
            foreach (var page in new[] { "3", "5" })
            {
                App.Built(page, 1);
                Open("NotesBtn", "notepanel", page == "3" ? 0 : 1);
                // Waiting for the first entry's page label to name the current page shows that a
                // new note is inserted at the top of the list.
                Publish("notepanel", "第" + page + "页的笔记", () => Items("notepanel", "GameObject/PageText").FirstOrDefault() == "第" + page + "页");
                Assert.Equal("第" + page + "页的笔记", Items("notepanel", "ContentText")[0]);
                // The entry's time is shown as year-month-day hours:minutes, with no seconds.
                Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d$", Items("notepanel", "GameObject/Text")[0]);
                // A successful publish empties the input field.
                Assert.Equal("", Field("notepanel"));
                Return("notepanel");
                Assert.Null(GameObject.Find("UICanvas/Common/notepanel"));
                Assert.NotNull(GameObject.Find("UICanvas/Common/scanningpanel"));
                // Leaving the notes panel brings back the scanning panel and restarts the object
                // tracker.
                Assert.True(TrackerManager.Instance.GetTracker<ObjectTracker>().IsActive);
            }

            // Page 5 is current and has a note: the panel opens on it alone.
            Open("NotesBtn", "notepanel", 1);
            Assert.Equal(new[] { "第5页" }, Items("notepanel", "GameObject/PageText"));
            // The tab sprites show which of Current and All is selected.
            Assert.Equal("currentPageSelect", Sprite("UICanvas/Common/notepanel/Top/CurrentButton"));
            Player.Execute("click UICanvas/Common/notepanel/Top/AllButton");
            Assert.True(Player.RunUntil(() => Items("notepanel", "GameObject/PageText").Length == 2));
            // Only the set of pages is checked, so the labels are sorted first.
            Assert.Equal(new[] { "第3页", "第5页" }, Items("notepanel", "GameObject/PageText").OrderBy(p => p).ToArray());
            Assert.Equal("allPageSelect", Sprite("UICanvas/Common/notepanel/Top/AllButton"));
            Assert.Equal("currentPageUnSelect", Sprite("UICanvas/Common/notepanel/Top/CurrentButton"));
            Player.Execute("click UICanvas/Common/notepanel/Top/CurrentButton");
            Assert.True(Player.RunUntil(() => Items("notepanel", "GameObject/PageText").Length == 1));
            Assert.Equal("第5页", Items("notepanel", "GameObject/PageText")[0]);
            Assert.Empty(Player.Errors);
        }
    }

    [Fact]
    public void PublishingANoteChecksTheScanTheTextAndTheReply()
    {
        using (var server = new Served())
        {
            App.Start("--server", server.Url);
            Open("NotesBtn", "notepanel", 0);
            // Before any page is recognised, the Current tab only opens a hint.
            Player.Execute("click UICanvas/Common/notepanel/Top/CurrentButton");
            Assert.Equal("还没有扫描哦~", Hint());
            CloseHint();
            // Publishing with no recognised page is refused with its own hint, before any text is
            // checked.
            Player.Execute("click UICanvas/Common/notepanel/Bottom/BgImage/PublishButton");
            Assert.Equal("还没有扫描书本，不能添加笔记哦~", Hint());
            CloseHint();
            Return("notepanel");

            App.Built("1", 1);
            Open("NotesBtn", "notepanel", 0);
            Player.Execute("click UICanvas/Common/notepanel/Bottom/BgImage/PublishButton");
            // With a page recognised but the field empty, a different hint is shown.
            Assert.Equal("您还没有填写笔记~", Hint());
            CloseHint();
            // Emoji are taken out of the field itself.
            Player.Execute("type UICanvas/Common/notepanel/Bottom/BgImage/PublishInputField 好\U0001F600书");
            Assert.Equal("好书", Field("notepanel"));
            // An empty login name makes the server reply with a missing-parameter message. The
            // panel shows that message as a hint and adds nothing to the list.
            Util.UserLoginName = "";
            Publish("notepanel", "没有读者的笔记", () => Hint() != null);
            Assert.Equal("缺少参数：loginname", Hint());
            Assert.Empty(Items("notepanel", "ContentText"));
            CloseHint();
            Return("notepanel");

            // A reply without a note list opens the panel on all pages.
            PanelMgs.Instance.OpenPanel<NotePanel>("{\"status\":1,\"msg\":\"\",\"data\":null}");
            // With data null in the reply, the All tab is shown as selected.
            Assert.Equal("allPageSelect", Sprite("UICanvas/Common/notepanel/Top/AllButton"));
        }
    }

    [Fact]
    public void CommentsArePublishedAndListedAgainWithAuthorPageAndTime()
    {
        using (var server = new Served())
        {
            // The server is started with user bob, and that name is expected as the comment's
            // author.
            App.Start("--server", server.Url, "--user", "bob");
            App.Built("3", 1);
            Open("CommentBtn", "commentpanel", 0);
            // The emoji is stripped as it is typed, so only the first character is left in the
            // field.
            Player.Execute("type UICanvas/Common/commentpanel/Bottom/BgImage/PublishInputField 好\U0001F600");
            Assert.Equal("好", Field("commentpanel"));
            Publish("commentpanel", "好书", () => Items("commentpanel", "InfoText").Contains("好书"));
            // The newest comment is taken as the first child of the list content.
            var item = GameObject.Find("UICanvas/Common/commentpanel/Top/InfoScrollView/Viewport/Content").transform.GetChild(0);
            Assert.Equal("bob", item.Find("GameObject/GameObject/NameAndPage/NameText").GetComponent<Text>().text);
            Assert.Equal("第3页", item.Find("GameObject/GameObject/NameAndPage/PageText").GetComponent<Text>().text);
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d$", item.Find("GameObject/GameObject/TimeText").GetComponent<Text>().text);
            // The item shows the avatarImage sprite as its avatar.
            Assert.Equal("avatarImage", item.Find("GameObject/AvatarImage").GetComponent<Image>().sprite.name);
            Assert.Equal("", Field("commentpanel"));

            // Current lists only the recognised page's comments, All lists them all.
            Return("commentpanel");
            App.Built("1", 1);
            // On page 1 the list opens with the one page-3 comment, and publishing brings it to 2.
            Open("CommentBtn", "commentpanel", 1);
            Publish("commentpanel", "第一页好", () => Count("commentpanel") == 2);
            Player.Execute("click UICanvas/Common/commentpanel/Top/CurrentButton");
            // Current filters down to the comment made on page 1.
            Assert.True(Player.RunUntil(() => Count("commentpanel") == 1, 5));
            Assert.Equal(new[] { "第一页好" }, Items("commentpanel", "InfoText"));
            Player.Execute("click UICanvas/Common/commentpanel/Top/AllButton");
            Assert.True(Player.RunUntil(() => Count("commentpanel") == 2));
            Assert.Empty(Player.Errors);
        }
    }

    [Fact]
    public void CommentAvatarsFromOneAddressShareOneSprite()
    {
        App.Start();
        App.Built("1", 1);
        string item = "{\"evalutePageNo\":\"1\",\"evaluteContent\":\"a\",\"userIcon\":\"file://" + App.Sample("files/avatar.png") + "\",\"createTime\":{\"time\":0}}";
        // The panel is opened straight from a reply JSON, without a server, to feed it the two
        // entries.
        PanelMgs.Instance.OpenPanel<CommentPanel>("{\"status\":1,\"msg\":\"\",\"data\":{\"currentPageEvalute\":[" + item + "," + item + "]}}");
        System.Func<Sprite[]> avatars = () => GameObject.Find("UICanvas/Common/commentpanel/Top/InfoScrollView/Viewport/Content").transform.Cast<Transform>()
            .Select(t => t.Find("GameObject/AvatarImage").GetComponent<Image>().sprite).ToArray();
        // Waits until both avatar sprites exist and hold the 32-pixel-wide sample image.
        Assert.True(Player.RunUntil(() => avatars().Length == 2 && avatars().All(s => s != null && s.texture.width == 32)));
        // Same, not Equal: the two images must hold one Sprite object.
        Assert.Same(avatars()[0], avatars()[1]);
    }

    [Fact]
    public void WithTheServerStoppedNotesAndCommentsReportATimeOut()
    {
        string url;
        // Disposing the server at once leaves a URL that nothing answers, so every request fails.
        using (var server = new Served()) url = server.Url;
        App.Start("--server", url);
        int replies = 0;
        // The reply counter is updated with Interlocked, and the handler is removed in finally so
        // later tests do not count into it.
        System.Action<WebMgsType, string> count = (type, body) => System.Threading.Interlocked.Increment(ref replies);
        Util.OnWebFormAction += count;
        try
        {
            foreach (var panel in new[] { "NotesBtn:notepanel", "CommentBtn:commentpanel" })
            {
                // MainPanel asks, and the panel asks once more when it opens.
                replies = 0;
                Player.Execute("click " + Main + "Bottom/" + panel.Split(':')[0]);
                // Two failed replies are expected per button before the timeout hint appears.
                Assert.True(Player.RunUntil(() => replies == 2 && Hint() != null));
                Player.RunFrames(2);
                Assert.Equal("连接服务器超时，请重试！", Hint());
                // A timed-out reply leaves the list empty.
                Assert.Equal(0, Count(panel.Split(':')[1]));
                CloseHint();
                Return(panel.Split(':')[1]);
            }
        }
        finally { Util.OnWebFormAction -= count; }
    }
}
