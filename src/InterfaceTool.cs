/*
 * Connects to the host Android app through a singleton created on first use. It wraps one Java
 * class from the host, created the first time it is needed. Its static methods supply the user
 * name, avatar URL, book zip path, cache path and scene choice. They also return control to the
 * host app and share a screenshot to WeChat. Every call goes through that Java class, so it needs
 * the Android player with the host's classes loaded.
 */
using UnityEngine;

/// <summary>
/// 类名：接口调用工具方法
/// </summary>
public class InterfaceTool
{


    private static InterfaceTool _instance;
    private const string AndroidJavaARUtilClass = "com.founder.dps.utils.ARUtil";
    private AndroidJavaClass usermethod;
    private InterfaceTool()
    {
    }

    public static InterfaceTool Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new InterfaceTool();
            }
            return _instance;
        }
    }


    /// <summary>
    /// The Java class is looked up on first access and cached for all later calls.
    /// </summary>
    private AndroidJavaClass UserMethod
    {
        get
        {
            if (usermethod == null)
            {
                //用户信息
                usermethod = new AndroidJavaClass(AndroidJavaARUtilClass);
                if (usermethod == null)
                {
                    throw new MissingReferenceException(string.Format("AndroidFacebook failed to load {0} class", AndroidJavaARUtilClass));
                }
            }
            return usermethod;
        }
    }
    /// <summary>
    /// 点击关闭按钮调用的方法，跳转会主APP方法
    /// </summary>
    public void BackAppAnd()
    {
        Debug.Log("alvadbg=========== 调用返回主APP接口==============alvadbg");
        // The host is notified first. Then DestroyActivity is called on the current Unity
        // activity.
        UserMethod.CallStatic("callBackMyAPP");
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        currentActivity.Call("DestroyActivity");
    }

    /// <summary>
    /// 调用获取所需zip包的路径，即存储路径
    /// </summary>
    /// <returns></returns>
    public string ArBookZipPathAnd()
    {
        Debug.Log("alvadbg=========== 调用所需zip包路径接口==============alvadbg");
        // Root passes this path straight to MainPanel when it opens.
        return UserMethod.CallStatic<string>("arBookPath");
    }
    /// <summary>
    /// 调用获取本地路径的接口
    /// </summary>
    /// <returns></returns>
    public string GetLocalPathAnd()
    {
        Debug.Log("alvadbg=========== 调用了返回缓存路径接口==============alvadbg");
        return UserMethod.CallStatic<string>("getClearLocalPath");
    }
    /// <summary>
    /// 调用进入场景接口的方法
    /// </summary>
    /// <returns></returns>
    public string IsBookOrModelAnd()
    {
        Debug.Log("alvadbg=========== 调用了进入场景接口==============alvadbg");
        return UserMethod.CallStatic<string>("IsBookOrModel");

    }

    /// <summary>
    /// 调用获取用户名称的接口方法
    /// </summary>
    /// <returns></returns>
    public string UserName()
    {

        Debug.Log("alvadbg=========== 调用了用户名称接口==============alvadbg");
        return UserMethod.CallStatic<string>("UserName");

    }

    /// <summary>
    /// 调用获取分享头像的接口方法
    /// </summary>
    /// <returns></returns>
    public string UserSpPath()
    {
        Debug.Log("alvadbg=========== 调用了用户头像接口==============alvadbg");
        return UserMethod.CallStatic<string>("UserSpPath");

    }

    /// <summary>
    /// 分享到微信
    /// </summary>
    public void ShareToWeChat(Texture2D texture)
    {
        //将捕捉到的屏幕保存为.JPG格式的图片
        byte[] bytes = texture.EncodeToJPG();
        // The texture is JPEG-encoded at Unity's default quality. The bytes are sent with the
        // current activity to the host's shareToWeChat.
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
        UserMethod.CallStatic("shareToWeChat", currentActivity, bytes);
    }



}
