/*
 * Defines the serializable shapes of the cache index, notes and book JSON. The static Util holds
 * state shared by the tracking handler, resource manager and UI: the current book and page map,
 * found and scanning flags, the page number and the resource prefab registry. It also offers
 * helpers for storage paths, screen capture, file MD5, asset-bundle loading, JSON, millisecond
 * time stamps and percent encoding. ResetUtiDate puts the page, flag and registry state back to
 * its initial values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Wrapper for the cache index file. Newtonsoft matches its top-level key to localJsonList, and a
/// file without that key leaves the list null, which GetLocalCatchRes treats as empty.
/// </summary>
[Serializable]
public class LocalJsonList
{
    [SerializeField]
    public List<ResourceInfo> localJsonList;
}
/// <summary>
/// Wrapper for the notes file, matched to the key booklist in the same way.
/// </summary>
[Serializable]
public class LocalNoteList
{
    [SerializeField]
    public List<BookNote> booklist;
}

/// <summary>
/// 覆盖物类型存储类
/// </summary>
[Serializable]
public class ResourceInfo
{
    /// <summary>
    /// 资源类型
    /// </summary>
    [SerializeField]
    public ImageTargetResourceType type;

    /// <summary>
    /// md5码
    /// </summary>
    public string md5;


    /// <summary>
    /// 缓存路径
    /// </summary>
    public string cache_path;
}

/// <summary>
/// 服务器识别图目录存储类
/// </summary>
[Serializable]
public class ARBook
{
    /// <summary>
    /// 图书编码
    /// </summary>
    public string bookCode;

    /// <summary>
    /// 图册名字
    /// </summary>
    public string name;

    /// <summary>
    /// 目录地址
    /// </summary>
    [SerializeField]
    public List<string> pageIndex;

    //底图目录类
    [SerializeField]
    public List<ImageTargetDescribe> page = new List<ImageTargetDescribe>();
}
/// <summary>
/// 每一个覆盖物的资源类
/// </summary>
public class ResourcePrefab
{

    /// <summary>
    /// 资源类型
    /// </summary>
    public ImageTargetResourceType type;
    /// <summary>
    /// 文本或地址
    /// </summary>
    public string text;

    /// <summary>
    /// WWW资源
    /// </summary>
    public WWW resWWW;

    //0资源准备好了 1资源未准备好
    public int status;
}

/// <summary>
/// Receives the paths of the unpacked book; ResMgs.ReadArBookInfo passes a fresh instance to
/// ZipUtility.UnzipFile.
/// </summary>
public class UnZipPathInfo
{
    public string name;
    public string vuforia_book_path;
    public string vuforia_dat_path;
    public string res_path;
    public string version_path;
}


/// <summary>
/// 工具类
/// </summary>
public  static class Util
{
    /// <summary>
    /// 按钮委托
    /// </summary>
    public static Action<string> DrawButtonAction;

    /// <summary>
    /// 按键选中的UI对象
    /// </summary>
    public static GameObject UIItemObj;

    /// <summary>
    /// 一个新的随便指向的物体  防止激活上个UIItemObj;
    /// </summary>
    public static GameObject UINewObj;



    /// <summary>
    /// Only written by the APPPATH getter, which returns Application.persistentDataPath each time.
    /// </summary>
    private static string AppPath;
    /// <summary>
    /// 缓冲文件路径
    /// </summary>
    public static string APPPATH { get { return AppPath = Application.persistentDataPath; } }


    private static string ShareImagUrl;

    /// <summary>
    /// 分享图片存储路径
    /// </summary>
    public static string SHAREIMGURL { get { return ShareImagUrl = "/sdcard/DCIM/Screenshots/"; } }


    public static string UserLoginName;
    //用户头像
    public static Sprite UserIconSp;

    /// <summary>
    /// 分享的图片地址
    /// </summary>
    private static string shareAppPath;
    /// <summary>
    /// Assigning a file name stores it below APPPATH, so setting x.jpg reads back as APPPATH/x.jpg.
    /// </summary>
    public static string ShareAppPath {
        get { return shareAppPath; }
        set { shareAppPath = APPPATH + "/" + value; }
    }

    /// <summary>
    /// 截图纹理
    /// </summary>
    public static Texture2D ShareTexture;

    /// <summary>
    /// Set while a known page is tracked. LostTarget acts only while it is true and then clears it.
    /// </summary>
    public static bool IsFound = false;

    public static UnZipPathInfo zipInfo;

    /// <summary>
    /// 本地资源列表
    /// </summary>
    public static List<ResourceInfo> localCatchList;

    public static List<BookNote> localNoteList;

    /// <summary>
    /// 识别图标志点路径
    /// </summary>
    public static string MARKDATASETPATH = null;

    /// <summary>
    /// 识别图标志名字
    /// </summary>
    public static string MARKNAME;

    /// <summary>
    /// 当前帧音频时间
    /// </summary>
    public static float audioSourceTime = 0f;

    /// <summary>
    /// 每个条目记录的音频或视频播放位置时间
    /// </summary>
    public static Dictionary<string, float> ItemAudioCurrentTimeDic = new Dictionary<string, float>();

    /// <summary>
    /// 覆盖物的名字列表（用于统计展示情况）
    /// </summary>
    public static List<string> TrackResNameList = new List<string>();

    /// <summary>
    /// 判断是不是该清理模型资源冲突的情况
    /// </summary>
    public static bool ModelClose = false;

    /// <summary>
    /// 判断界面是否开线程
    /// </summary>
    public static bool IsUIOpen = false;

    /// <summary>
    /// Ar封装data数据
    /// </summary>
    public static ARBook myBook;
    /// <summary>
    /// 目标代号和其子物体的描述Dictionary
    /// </summary>
    public static Dictionary<string, ImageTargetDescribe> PageInfoDic = new Dictionary<string, ImageTargetDescribe>();
    /// <summary>
    /// 描述对象和子级覆盖物禁忌
    /// </summary>
    public static Dictionary<GameObject, GameObject> TargetAndResDic = new Dictionary<GameObject, GameObject>();

    /// <summary>
    /// Prefix for streamed video addresses when the resource is not local.
    /// </summary>
    public static string FTPDOWNLOADPATH = "http://203.0.113.10:9000/ftp/";
    /// <summary>
    /// 是否正在扫描
    /// </summary>
    public static bool IsScanning = true;
    /// <summary>
    /// 对每个覆盖物的WWW 的url连接 准备好进行下一步缓存本地
    /// Never null, so a load that finishes after the last overlay has gone reaches no one.
    /// </summary>
    public static Action<ResourcePrefab> OnGetByteFormWWWAction = delegate { };

    /// <summary>
    /// 主控物体的引用
    /// </summary>
    public static GameObject DragObj;

    /// <summary>
    /// 是否有目标
    /// </summary>
    public static bool IsHasTarget = false;
    
    /// <summary>
    /// 主场景背景图是否下载完毕
    /// </summary>
    public static bool IsMainBackGround = false;
    /// <summary>
    /// 网络请求状态
    /// </summary>
    public static Action<WebMgsType,string> OnWebFormAction; 

    /// <summary>
    /// 当前页面本地资源量
    /// </summary>
    public static int indexPageResCount = 0;
    /// <summary>
    /// 全局资源量
    /// </summary>
    public static int PageResAllCount = 0;
    /// <summary>
    /// 当前识别码数
    /// </summary>
    public static int CurrentPageNum = -1;
    /// <summary>
    /// 当前识别码下加载资源的名字列表
    /// </summary>
    public static List<string> ResourcePrefabList = new List<string>();
    /// <summary>
    /// 当前识别码下所有资源对象
    /// </summary>
    public static Dictionary<string, ResourcePrefab> ResourcePrefabDic = new Dictionary<string, ResourcePrefab>();

    /// <summary>
    /// 识别物体
    /// </summary>
    /// <param name="trs"></param>
    public static void IdentityObj(Transform trs)
    {
        // Resets a transform to its parent's frame: zero position, identity rotation and unit
        // scale.
        trs.localPosition = Vector3.zero;
        trs.localRotation = Quaternion.identity;
        trs.localScale = Vector3.one;
    }


    /// <summary>
    /// 文件检测  含文件夹检测
    /// </summary>
    /// <param name="path">文件路径</param>
    /// <param name="order">true加载所有文件 false加载除ScreenShot的文件</param>
    /// <returns></returns>
    public static string[] FileDetection(string path, bool order)
    {
        return null;
    }

    /// <summary>
    /// 文件检测 选择类型
    /// </summary>
    /// <param name="path">文件路径</param>
    /// <param name="order">文件格式</param>
    /// <returns></returns>
    public static string[] FileDetection(string path, string fileType)
    {
        return null;
    }

    /// <summary>
    /// 截取当前屏幕
    /// </summary>
    /// <param name="filepath">存储地址</param>
    /// <returns>截图纹理</returns>
    public static Texture2D CapruerScreen(string filepath)
    {
        Debug.Log("截图开始");
        // ReadPixels copies from the active render target at full screen size, so the capture
        // shows whatever has been rendered when this is called.
        Rect rect = new Rect(0, 0, Screen.width, Screen.height);

        Texture2D texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        texture.ReadPixels(rect, 0, 0);
        texture.Apply();
        byte[] jpgEncode = texture.EncodeToJPG();

        string fullpath = "/sdcard/DCIM/Screenshots";

        // Ensures the screenshots folder exists. filepath is joined directly to the file name, so
        // it needs its own trailing slash.
        if (!Directory.Exists(fullpath))
        {
            Directory.CreateDirectory(fullpath);
        }
        Debug.Log(filepath);
        //最终地址截图路径
        string lastfileName = DateTime.Now.ToFileTimeUtc() + ".jpg";
        // The name is the current UTC file time plus .jpg. Assigning it through ShareAppPath also
        // saves a second copy under APPPATH.
        ShareAppPath = lastfileName;
        File.WriteAllBytes(filepath + lastfileName, jpgEncode);
        File.WriteAllBytes(ShareAppPath, jpgEncode);

        Debug.Log("截图完成");

        // Returns the same texture that was encoded, kept in memory.
        return texture;
    }

    /// <summary>
    /// 获取文件MD5码
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public static string GetFileMD5(string filePath)
    {
        try
        {
            // Reads the whole file. Only FileNotFoundException is caught, returning an empty
            // string; other IO errors reach the caller.
            FileStream stream = new FileStream(filePath, System.IO.FileMode.Open);
            int len = (int)stream.Length;
            byte[] data = new byte[len];
            stream.Read(data, 0, len);
            stream.Close();
            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider(); //创建MD5 
            byte[] md5bytes = md5.ComputeHash(data); //Hash运算生成MD5码 
            string result = string.Empty;
            foreach (byte t in md5bytes)
            {
                // Each byte becomes two lowercase hex digits: 10 gives 0a and 171 gives ab, so the
                // result is always 32 characters.
                result += t.ToString("x2"); //以十六进制字符串形式表示 
            }
            return result;
        }
        catch (FileNotFoundException e)
        {
            Debug.LogError(e.Message);
            return string.Empty;
        }
    }

    /// <summary>
    /// 通过AssetBundle.LoadFromMemory方式将AssetBundle文件本身加载到内存中　
    /// </summary>
    /// <param name="byteArray"></param>
    /// <returns></returns>
    public static UnityEngine.Object LoadBundle(byte[] byteArray)
    {
        // Unload(false) frees the bundle but keeps objects already loaded from it, so the returned
        // asset stays usable.
        AssetBundle ab = AssetBundle.LoadFromMemory(byteArray);
        UnityEngine.Object asset = ab.LoadAllAssetsAsync<GameObject>().asset;
        ab.Unload(false);
        return asset;
    }

    /// <summary>
    /// 使用Newtonsoft.Json DeserializeObject 反序列化实体类
    /// 其他要注意 实体类字段都是大写命名
    /// </summary>
    /// <param name="_json">json序列号</param>
    /// <returns>反序列化实体类</returns>
    public static T DeserializeObject<T>(string _json)
    {
        // Newtonsoft's exceptions for null or malformed input are not caught here.
        return JsonConvert.DeserializeObject<T>(_json);
    }

    public static string SerializeObject(object obj)
    {
        return JsonConvert.SerializeObject(obj);
    }

    /// <summary>
    /// 将c# DateTime时间格式转换为Unix时间戳格式
    /// </summary>
    /// <param name="dt">时间</param>
    /// <returns>long</returns>
    public static long ConvertDataTimeToLong(System.DateTime dt)
    {
        // The epoch is 1 January 1970 UTC shifted into local time, so dt should be a local time.
        System.DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
        TimeSpan toNow = dt.Subtract(dtStart);
        long timeStamp = toNow.Ticks;
        // Dropping the last four digits divides the ticks by 10000, giving milliseconds:
        // 15000000000 ticks become 1500000.
        timeStamp = long.Parse(timeStamp.ToString().Substring(0, timeStamp.ToString().Length - 4));
        return timeStamp;
    }
    /// <summary>
    /// 将Unix时间戳格式的LongToDateTime
    /// </summary>
    /// <param name="d"></param>
    /// <returns></returns>
    public static DateTime ConvertLongToDateTime(long d)
    {
        DateTime time = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));

        // Appending four zeros turns milliseconds back into 100 ns ticks: 1500000 becomes
        // 15000000000.
        long lTime = long.Parse(d + "0000");

        TimeSpan toNow = new TimeSpan(lTime);

        return time.Add(toNow);
    }

    /// <summary>
    /// 对网络路径进行字符串编码
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public static String UrlEnCode(string str, String codePage)
    {
        if (!string.IsNullOrEmpty(str))
        {
            byte[] byStr = System.Text.Encoding.GetEncoding(codePage).GetBytes(str);
            // BitConverter writes the bytes as hyphen-separated hex. Swapping the hyphens for
            // percent signs and adding one in front encodes every byte, so AB in UTF-8 gives
            // %41%42. Empty or null input returns null.
            string RStr = System.BitConverter.ToString(byStr);
            RStr = "%" + RStr.Replace('-', '%');
            return RStr;
        }
        return null;
    }

    /// <summary>
    /// 对网络路径进行字符串解码
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    public static String UrlDeCode(string str, String codePage)
    {
        if (!string.IsNullOrEmpty(str))
        {
            // Percent sequences are decoded to bytes, which are read in codePage. Empty or null
            // input returns null.
            System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(codePage);
            byte[] byStr = encoding.GetBytes(str);
            str = encoding.GetString(System.Net.WebUtility.UrlDecodeToBytes(byStr, 0, byStr.Length));
            return str;
        }
        return null;
    }

    /// <summary>
    /// 重置索引参数信息
    /// </summary>
    public static void ResetUtiDate() {
        // Restores the flags and page number and replaces the page map and prefab registry with
        // new empty collections. myBook, zipInfo, TrackResNameList and PageResAllCount keep their
        // values.
        CurrentPageNum = -1;
        IsFound = false;
        IsHasTarget = false;
        IsMainBackGround = false;
        IsScanning = true;
        localCatchList = new List<ResourceInfo>();
        PageInfoDic = new Dictionary<string, ImageTargetDescribe>();
        ResourcePrefabDic = new Dictionary<string, ResourcePrefab>();
        ResourcePrefabList = new List<string>();
        TargetAndResDic = new Dictionary<GameObject, GameObject>();
    }
}
