using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>A Const-layer panel for the PanelMgs test; its view is tests/Resources/UIPrefabs/consttestpanel.prefab.</summary>
public class ConstTestPanel : PanelBase
{
    public int inits;
    public override void Init(params object[] args) { base.Init(args); layer = PanelLayer.Const; inits++; }
}

public class PanelAndBookTests
{
    static GameObject Canvas()
    {
        var canvas = new GameObject("UICanvas");
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<CanvasScaler>();
        foreach (var layer in new[] { "Bg", "Common", "PopUI", "Const", "Toast", "Forward" })
            new GameObject(layer).transform.SetParent(canvas.transform, false);
        var managers = new GameObject("Root");
        managers.AddComponent<ResMgs>();
        managers.AddComponent<PanelMgs>();
        return canvas;
    }

    [Fact]
    public void HintBoxOpensFromItsViewAndEitherButtonClosesIt()
    {
        World.Fresh();
        var canvas = Canvas();
        foreach (var button in new[] { "CancleButton", "CommitButton" })
        {
            PanelMgs.Instance.OpenPanel<HintBox>("请联网后重试");
            var box = GameObject.Find("UICanvas/Toast/hintbox");
            Assert.Equal("请联网后重试", box.transform.Find("Text").GetComponent<Text>().text);

            box.transform.Find("BgImage/" + button).GetComponent<Button>().onClick.Invoke();
            Player.Frame();
            Assert.True(box == null);
            Assert.False(PanelMgs.Instance.dict.ContainsKey("hintbox"));
            Assert.Null(canvas.GetComponent<HintBox>());
        }
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void ConstPanelIsHiddenOnCloseAndShownAgainByOpenPanel()
    {
        World.Fresh();
        var canvas = Canvas();
        PanelMgs.Instance.OpenPanel<ConstTestPanel>();
        var panel = canvas.GetComponent<ConstTestPanel>();
        var view = GameObject.Find("UICanvas/Const/consttestpanel");

        PanelMgs.Instance.ClosePanel(PanelLayer.Const, "consttestpanel");
        Player.Frame();
        Assert.False(view.activeSelf);
        Assert.True(view != null);
        Assert.Same(panel, PanelMgs.Instance.dict["consttestpanel"]);

        PanelMgs.Instance.OpenPanel<ConstTestPanel>("again");
        Assert.True(view.activeSelf);
        Assert.Equal(2, panel.inits);
        Assert.Equal("again", panel.args[0]);
    }

    [Fact]
    public void ReadArBookInfoUnpacksTheArchiveAndMapsPagesWithBoxes()
    {
        var dir = World.Fresh();
        string json = "{\"bookCode\":\"B1\",\"name\":\"Book\",\"pageIndex\":[\"0\",\"2\"],\"page\":[" +
            "{\"index\":\"1\",\"boxDescribe\":[{\"boxPositionX\":0.1,\"resourceDescribe\":[{\"type\":3,\"path\":\"hello\"}]}]}," +
            "{\"index\":\"2\",\"boxDescribe\":[]}," +
            "{\"index\":\"3\",\"boxDescribe\":[{},{}]}]}";
        var zip = World.Zip(Path.Combine(dir, "demo.zip"),
            ("demo/demo.xml", "<QCARConfig/>"), ("demo/demo.dat", "dat"), ("demo/demo.json", json), ("demo/version.txt", "1"));
        new GameObject("Root").AddComponent<ResMgs>();

        ResMgs.Instance.ReadArBookInfo(zip);
        var info = Util.zipInfo;
        Assert.Equal("demo", info.name);
        Assert.Equal(Path.Combine(dir, "demo", "demo.xml"), info.vuforia_book_path);
        Assert.Equal(Path.Combine(dir, "demo", "demo.dat"), info.vuforia_dat_path);
        Assert.Equal(Path.Combine(dir, "demo", "version.txt"), info.version_path);
        Assert.True(File.Exists(info.res_path));

        Assert.True(ResMgs.Instance.GetBookInfoFormJson(info.res_path));
        Assert.Equal(new List<string> { "1", "3" }, new List<string>(Util.PageInfoDic.Keys));
        Assert.Equal(ImageTargetResourceType.Text, Util.PageInfoDic["1"].boxDescribe[0].resourceDescribe[0].type);
        Assert.Equal(2, Util.PageInfoDic["3"].boxDescribe.Count);
    }
}
