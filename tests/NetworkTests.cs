using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class NetworkTests
{
    [Fact]
    public void NotesAreSavedAndListedBackThroughTheServer()
    {
        using (new Served())
        {
            World.Fresh();
            Util.myBook = new ARBook { bookCode = "B1", name = "Book" };
            var replies = new List<KeyValuePair<WebMgsType, string>>();
            Action<WebMgsType, string> listen = (type, body) => { lock (replies) replies.Add(new KeyValuePair<WebMgsType, string>(type, body)); };
            Util.OnWebFormAction += listen;
            try
            {
                Func<WebMgsType, string> next = type =>
                {
                    Assert.True(Player.RunUntil(() => { lock (replies) return replies.Any(r => r.Key == type); }));
                    lock (replies) { var r = replies.First(x => x.Key == type); replies.Remove(r); return r.Value; }
                };
                foreach (var page in new[] { "3", "5" })
                {
                    RalvelorNetwork.UpLoadNoteList(WebInterface.UpLoadNoteUrl, new CreateNote { goodsCode = "B1", loginname = "alice", goodsName = "Book", pageNo = page, content = "note " + page });
                    Assert.Equal(1, Util.DeserializeObject<WebMsg>(next(WebMgsType.UpLoadNote)).status);
                }

                RalvelorNetwork.GetNoteList(WebInterface.GetNoteUrl, "alice", "B1", "3");
                var onPage = Util.DeserializeObject<GetNoteJson>(next(WebMgsType.DownLoadNote));
                Assert.Equal(1, onPage.status);
                Assert.Equal("note 3", onPage.data.Single().content);
                Assert.True(onPage.data[0].createTime.time > 0);

                RalvelorNetwork.GetNoteList(WebInterface.GetNoteUrl, "alice", "B1");
                var all = Util.DeserializeObject<GetNoteJson>(next(WebMgsType.DownLoadNote));
                Assert.Equal(new[] { "3", "5" }, all.data.Select(n => n.pageNo).OrderBy(p => p).ToArray());

                RalvelorNetwork.GetNoteList(WebInterface.GetNoteUrl, "alice", "B1", "page");
                Assert.Null(next(WebMgsType.DownLoadNote));
            }
            finally { Util.OnWebFormAction -= listen; }
        }
    }
}
