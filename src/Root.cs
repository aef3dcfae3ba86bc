/*
 * Starts the app. Awake sets background running and a 30 fps target, turns on logging and points
 * resource loading at the UIPrefabs folder. It then adds the resource, panel and network managers
 * to this object and reads the user name and avatar URL from the host app. It starts the avatar
 * download and opens MainPanel with the zip path the host returns. Start runs after Awake, when
 * the managers already exist. It empties the shared prefab dictionary and fills the local cache
 * list from ResMgs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 游戏入口类
/// </summary>
public class Root : MonoBehaviour
{
    void Awake()
    {
        Application.runInBackground = true; //后台运行
        Application.targetFrameRate = 30;

        Log.Init(); // 初使化日志管理器
        Log.enable = true; //打开log

        //设置资源管理类型
        ResMgs.mode = RESMODE.RES;

        ResMgs.resPathRoot = "UIPrefabs";

        // The managers are added before any panel is opened, because the OpenPanel calls below go
        // through PanelMgs.Instance.
        gameObject.AddComponent<ResMgs>();
        gameObject.AddComponent<PanelMgs>();
        gameObject.AddComponent<NetMgs>();

        Util.ResetUtiDate();               //加载数据
        Util.UIItemObj = new GameObject();
        Util.UINewObj = new GameObject();

        string[] usernameAndIcon = new string[2];
        usernameAndIcon[0] = InterfaceTool.Instance.UserName();
        usernameAndIcon[1] = InterfaceTool.Instance.UserSpPath();
        if (string.IsNullOrEmpty(usernameAndIcon[0]))
        {
            PanelMgs.Instance.OpenPanel<HintBox>("用户信息错误！请重新登陆！");
        }
        else
        {
            Debug.Log("===========用户名：" + usernameAndIcon[0] + " =========用户头像： " + usernameAndIcon[1]);
            Util.UserLoginName = usernameAndIcon[0];
            // The avatar arrives later, so Util.UserIconSp stays unset until this coroutine
            // finishes.
            StartCoroutine(WWWUserIcon(usernameAndIcon[1]));
        }

        Debug.Log(InterfaceTool.Instance.ArBookZipPathAnd());
        PanelMgs.Instance.OpenPanel<MainPanel>(InterfaceTool.Instance.ArBookZipPathAnd());
    }

    void Start()
    {
        // An existing dictionary is cleared and reused, so entries from an earlier run do not
        // survive. Otherwise a new one is created.
        if (Util.ResourcePrefabDic != null && Util.ResourcePrefabDic.Keys.Count > 0)
        {
            Util.ResourcePrefabDic.Clear();
        }
        else
        {
            Util.ResourcePrefabDic = new Dictionary<string, ResourcePrefab>();
        }
        Util.localCatchList = ResMgs.Instance.GetLocalCatchRes();
    }

    /// <summary>
    /// 下载用户头像
    /// </summary>
    IEnumerator WWWUserIcon(string url)
    {
        WWW www = new WWW(url);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("下载头像出错： " + www.error);
        }
        // This runs even after an error is logged. Only a non-empty body becomes a sprite,
        // covering the whole texture with its pivot at (0,0).
        if (www.isDone && www.bytes.Length > 0)
        {
            Texture2D texture = www.texture;
            Util.UserIconSp = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0f, 0f));
        }
    }
}
