// Stand-in for the host Android app's Java classes that the scripts reach through
// AndroidJavaClass: com.founder.dps.utils.ARUtil (user, book, cache folder, scene choice, return
// to the app, sharing) and com.unity3d.player.UnityPlayer (the current activity). The start sets
// the values that the host would hand over.
using System;
using System.IO;
using UnityEngine;

namespace com.founder.dps.utils
{
    public static class ARUtil
    {
        public static string userName = "reader";
        public static string avatarUrl = "";
        public static string bookPath = "";
        public static string localPath = Path.Combine(Path.GetTempPath(), "arbook-cache") + "/";
        public static string scene = "book";
        public static string shareFolder = Path.Combine(Path.GetTempPath(), "arbook-share");
        /// <summary>The file that the last shareToWeChat wrote.</summary>
        public static string lastShared;

        public static string UserName() { return userName; }
        public static string UserSpPath() { return avatarUrl; }
        public static string arBookPath() { return bookPath; }
        public static string getClearLocalPath() { return localPath; }
        public static string IsBookOrModel() { return scene; }
        public static void callBackMyAPP() { Debug.Log("host: callBackMyAPP"); }
        public static void shareToWeChat(object activity, byte[] jpeg)
        {
            Directory.CreateDirectory(shareFolder);
            lastShared = Path.Combine(shareFolder, "share-" + DateTime.Now.Ticks + ".jpg");
            File.WriteAllBytes(lastShared, jpeg);
            Debug.Log("host: shareToWeChat " + lastShared);
        }
    }
}

namespace com.unity3d.player
{
    public class UnityPlayer
    {
        public static readonly UnityPlayer currentActivity = new UnityPlayer();
        public void DestroyActivity()
        {
            Debug.Log("host: DestroyActivity");
            Player.Stop();
        }
    }
}
