/*
 * Loads prefabs and keeps two local JSON stores under Util.APPPATH: the media cache index and the
 * bookmark notes. Each store is one file, rewritten whole on every write. It also unpacks a book
 * archive and turns the book's JSON into Util.PageInfoDic, the page-key-to-description map that
 * TargetTrackableEventHandler reads when a page is recognised. The static Instance is set in
 * Awake, so other scripts can use it only after this component has woken.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// 资源管理器主类
/// 负责所有资源的加载 不包括AR
/// </summary>
public class ResMgs : MonoBehaviour
{
    public static ResMgs Instance;


    #region 资源调用

    /// <summary>
    /// 单例模式
    /// </summary>
    private void Awake()
    {
        Instance = this;

    }

    public static RESMODE mode = RESMODE.RES;

    public static string resPathRoot = string.Empty;

    private string abPath;

    public static Dictionary<string, AssetBundle> abDic = new Dictionary<string, AssetBundle>();
    /// <summary>
    /// 加载资源接口
    /// </summary>
    /// <param name="name">资源名字</param>
    /// <returns></returns>
    public GameObject Load(string name)
    {
        GameObject go = null;


        //通过Editro模式直接运行资源，利用Resources文件夹的特性
        if (mode == RESMODE.RES)
        {

            // The path is resPathRoot, a slash and the name; for example, root Prefabs and name
            // Board give Prefabs/Board. An asset that is not found yields null.
            go = Resources.Load<GameObject>(resPathRoot + "/" + name);

          
        }
        
        //作为工程之作下载必须使用的模式
        if (mode == RESMODE.STREAMING)
        {


            string uri = string.Empty;

            uri = Application.persistentDataPath + name;

        }

        // Only the RES branch assigns go, so in any other mode this returns null.
        return go;
    }

    #endregion

    public static string CachedJsonName = "localcache";
    /// <summary>
    /// 获取本地缓存资源列表
    /// </summary>
    /// <returns>本地缓存资源列表</returns>
    public List<ResourceInfo> GetLocalCatchRes()
    {
        // Reads through Instance rather than this, so Awake must have run first. An absent or
        // empty file gives an empty list.
        string jsonstr = Instance.ReadCachedJson();
        List<ResourceInfo> infolist = new List<ResourceInfo>();
        if (string.IsNullOrEmpty(jsonstr)) return infolist;
        LocalJsonList resultlist = Util.DeserializeObject<LocalJsonList>(jsonstr);
        if(resultlist.localJsonList != null)
        {
            infolist = resultlist.localJsonList;
            // Walks backwards so that removing an entry never shifts one not yet checked. Entries
            // whose cached file is gone are dropped from the returned list only; the index file on
            // disk is not rewritten here.
            for (int i = infolist.Count - 1; i >= 0; i--)
            {
                if (!System.IO.File.Exists(infolist[i].cache_path)) { infolist.Remove(infolist[i]); }
            }
        }
        return infolist; 
    }

    /// <summary>
    /// 写入本地缓存文件
    /// </summary>
    /// <param name="jsonString"></param>
    public void WriteCachedJson(string jsonString)
    {
        Debug.Log("====================写入缓存记录==========================");

        string path = Util.APPPATH + "/" + CachedJsonName + ".json";
        // FileMode.Create truncates any existing file, so the whole index must be passed each
        // time.
        System.IO.FileStream fs = new System.IO.FileStream(path, System.IO.FileMode.Create);
        byte[] bs = new UTF8Encoding().GetBytes(jsonString);
        Debug.Log("====================缓存记录大小："+bs.Length+" ==========================");
        fs.Write(bs, 0, bs.Length);
        fs.Close();
    }

    /// <summary>
    /// 读取本地缓存文件
    /// </summary>
    public string ReadCachedJson()
    {
        string path = Util.APPPATH + "/" + CachedJsonName + ".json";
        // A missing file returns null, which GetLocalCatchRes treats as empty. Read errors are
        // logged and then rethrown to the caller.
        try
        {
            if (System.IO.File.Exists(path))
            {
                System.IO.FileStream fs = new System.IO.FileStream(path, System.IO.FileMode.Open);
                byte[] bs = new byte[fs.Length];
                fs.Read(bs, 0, bs.Length);
                string jsonString = new UTF8Encoding().GetString(bs);
                fs.Close();
                return jsonString;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.ToString());
            throw;
        }
        return null;
    }

    private static string NoteJsonName = "mynote";
    /// <summary>
    /// 获取书签笔记列表
    /// </summary>
    /// <returns>书签笔记李彪</returns>
    public List<BookNote> GetNote()
    {
        // Same shape as GetLocalCatchRes, but over the notes file and without checking any
        // referenced files.
        string jsonstr = Instance.ReadNoteJson();
        List<BookNote> infolist = new List<BookNote>();
        if (string.IsNullOrEmpty(jsonstr)) return infolist;
        LocalNoteList resultlist = Util.DeserializeObject<LocalNoteList>(jsonstr);
        if (resultlist.booklist != null)
        {
            infolist = resultlist.booklist;
        }
        return infolist;
    }

    public void WriteNoteJson(string jsonString)
    {
        string path = Util.APPPATH + "/" + NoteJsonName + ".json";
        // Overwrites the notes file completely, so callers pass the full serialized list.
        System.IO.FileStream fs = new System.IO.FileStream(path, System.IO.FileMode.Create);
        byte[] bs = new UTF8Encoding().GetBytes(jsonString);
        fs.Write(bs, 0, bs.Length);
        fs.Close();
    }

    public string ReadNoteJson()
    {
        string path = Util.APPPATH + "/" + NoteJsonName + ".json";
        try
        {
            if (System.IO.File.Exists(path))
            {
                System.IO.FileStream fs = new System.IO.FileStream(path, System.IO.FileMode.Open);
                byte[] bs = new byte[fs.Length];
                fs.Read(bs, 0, bs.Length);
                string jsonString = new UTF8Encoding().GetString(bs);
                fs.Close();
                return jsonString;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.ToString());
            throw;
        }
        return null;
    }

    public void ReadArBookInfo(string path)
    {
        string[] pathParts = path.Split('/');
        // The archive's base name is only logged; for example, books/demo.zip gives demo.
        string[] nameParts = pathParts[pathParts.Length - 1].Split('.');
        Debug.Log(nameParts[0]);
        string unzipPath = Util.APPPATH;
        Debug.Log(path);
        // Replaces Util.zipInfo with a new instance and hands it to ZipUtility.UnzipFile, which
        // unpacks the archive into the persistent-data folder.
        Util.zipInfo = new UnZipPathInfo();
        
        Debug.Log(unzipPath);
        ZipUtility.UnzipFile(path, unzipPath, Util.zipInfo, null, null);
    }



    public bool GetBookInfoFormJson(string jsonPath)
    {
        // Returns false only when deserialization yields null. An unreadable file, bad JSON or a
        // bad index throws instead.
        string content = System.IO.File.ReadAllText(jsonPath);
        Debug.Log(" ************ " + content);
        Util.myBook = Util.DeserializeObject<ARBook>(content);
        if (Util.myBook == null) return false;
        if (Util.PageInfoDic == null)
            Util.PageInfoDic = new Dictionary<string, ImageTargetDescribe>();
        // Cleared before refilling so that keys from a previously loaded book do not remain.
        Util.PageInfoDic.Clear();
        List<string> ids = new List<string>();
        for (int i = 0; i < Util.myBook.pageIndex.Count; i++)
        {
            // Each pageIndex entry is a decimal position in page, and the key stored is that
            // page's own index string.
            int index = int.Parse(Util.myBook.pageIndex[i]);
            ids.Add(Util.myBook.page[index].index);
        }


        List<ImageTargetDescribe> pages = Util.myBook.page;
        Debug.Log(pages.Count + "********************************");
        List<ImageTargetDescribe> pagesWithBoxes = new List<ImageTargetDescribe>();
        // Keeps only pages with at least one resource box, in their original order.
        for (int i = 0; i < pages.Count; i++)
        {
            if (pages[i].boxDescribe.Count > 0)
                pagesWithBoxes.Add(pages[i]);
        }
        // Each key is paired with the page that its pageIndex entry names, and only a page with
        // boxes gets one. With pageIndex 2, 0 and 1 and pages p0 (1 box), p1 (0 boxes) and p2
        // (2 boxes), p2's key maps to p2 and p0's to p0. A repeated key makes Add throw.
        for (int i = 0; i < ids.Count; i++)
        {
            ImageTargetDescribe des = pages[int.Parse(Util.myBook.pageIndex[i])];
            if (pagesWithBoxes.Contains(des))
                Util.PageInfoDic.Add(ids[i], des);
        }
        Debug.Log("页数       " + pagesWithBoxes.Count);

        return true;
    }
}

/// <summary>
/// 资源加载方式
/// </summary>
public enum RESMODE
{
    RES,
    STREAMING
}
