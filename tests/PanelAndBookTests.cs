/*
 * Builds a book archive on disk with World.Zip, has ResMgs unpack it and read its JSON, and checks
 * the paths stored in Util.zipInfo and the page dictionary built from pageIndex.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class PanelAndBookTests
{
    [Fact]
    public void ReadArBookInfoUnpacksTheArchiveAndMapsPagesWithBoxes()
    {
        var dir = World.Fresh();
        // pageIndex values are positions in the page array. "2" picks the third entry, whose index
        // is "3"; "0" picks index "1"; "1" picks index "2", whose boxDescribe is empty.
        string json = "{\"bookCode\":\"B1\",\"name\":\"Book\",\"pageIndex\":[\"2\",\"0\",\"1\"],\"page\":[" +
            "{\"index\":\"1\",\"boxDescribe\":[{\"boxPositionX\":0.1,\"resourceDescribe\":[{\"type\":3,\"path\":\"hello\"}]}]}," +
            "{\"index\":\"2\",\"boxDescribe\":[]}," +
            "{\"index\":\"3\",\"boxDescribe\":[{},{}]}]}";
        var zip = World.Zip(Path.Combine(dir, "demo.zip"),
            ("demo/demo.xml", "<QCARConfig/>"), ("demo/demo.dat", "dat"), ("demo/demo.json", json), ("demo/version.txt", "1"));
        // ResMgs.Instance is used next, so a ResMgs component is added to a new Root object first.
        new GameObject("Root").AddComponent<ResMgs>();

        ResMgs.Instance.ReadArBookInfo(zip);
        var info = Util.zipInfo;
        Assert.Equal("demo", info.name);
        // The archive is unpacked beside the zip into a folder named after its top directory, and
        // each file's path is recorded.
        Assert.Equal(Path.Combine(dir, "demo", "demo.xml"), info.vuforia_book_path);
        Assert.Equal(Path.Combine(dir, "demo", "demo.dat"), info.vuforia_dat_path);
        Assert.Equal(Path.Combine(dir, "demo", "version.txt"), info.version_path);
        // res_path leads to the extracted book JSON that the next step parses.
        Assert.True(File.Exists(info.res_path));

        Assert.True(ResMgs.Instance.GetBookInfoFormJson(info.res_path));
        // Keys follow pageIndex, each with its own page; the page without boxes has none.
        Assert.Equal(new List<string> { "3", "1" }, new List<string>(Util.PageInfoDic.Keys));
        // The resource type 3 in the JSON reads back as ImageTargetResourceType.Text.
        Assert.Equal(ImageTargetResourceType.Text, Util.PageInfoDic["1"].boxDescribe[0].resourceDescribe[0].type);
        // Empty box objects still count as boxes.
        Assert.Equal(2, Util.PageInfoDic["3"].boxDescribe.Count);
    }
}
