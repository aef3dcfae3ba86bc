/*
 * Checks that a note-list request with a non-numeric page raises exactly one DownLoadNote event
 * with a null body.
 */
using System;
using System.Collections.Generic;
using Xunit;

public class NetworkTests
{
    [Fact]
    public void ANonNumericPageGivesDownLoadNoteWithNull()
    {
        World.Fresh();
        var replies = new List<KeyValuePair<WebMgsType, string>>();
        Action<WebMgsType, string> listen = (type, body) => replies.Add(new KeyValuePair<WebMgsType, string>(type, body));
        Util.OnWebFormAction += listen;
        // The finally removes the listener from the static event even when the assertion fails.
        try
        {
            RalvelorNetwork.GetNoteList(WebInterface.GetNoteUrl, "alice", "B1", "page");
            Assert.Equal(new[] { new KeyValuePair<WebMgsType, string>(WebMgsType.DownLoadNote, null) }, replies);
        }
        finally { Util.OnWebFormAction -= listen; }
    }
}
