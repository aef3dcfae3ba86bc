/*
 * Fetches the content linked to a recognized image target, either from the device cache or from
 * the download server, and hands the result back through Util.OnGetByteFormWWWAction. A caller
 * first asks VerifyVersionInfo whether a cached copy with the same type and md5 exists. It then
 * runs GetResouceJsonWWWOrLoacl as a coroutine with the returned path and the isLocal flag. Fresh
 * downloads are written to the local storage folder, their size is reported to the server, and a
 * ResourceInfo entry is added to the shared Util.localCatchList so the next lookup finds it. Each
 * resource's file name or text is also recorded once in Util.TrackResNameList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NetMgs : MonoBehaviour
{
    /// <summary>
    /// Awake sets this to the last instance that woke, and callers reach the coroutine through it,
    /// so it is null until some NetMgs has awoken.
    /// </summary>
    public static NetMgs Instance;
    private void Awake()
    {
        Instance = this;
    }


    #region wwwgetres   /本地缓存1、从服务器下载并保存本地  2、加载之前保存的bundle文件实例化gameobject后本地缓存gameobject
    /// <summary>
    /// 验证服务器传来的版本信息与是否已经存在的本地数据信息匹配
    /// </summary>
    /// <returns>如果本地有数据path则是本地将要资源的本地path</returns>
    public string VerifyVersionInfo(ResourceInfo info, out bool isLocal) //从www下载资源需要判断 本地是否有该资源 
    {
        // A null list means the cache record was never read; this is logged as an error and
        // returns a null path rather than the server path.
        if (Util.localCatchList == null)
        {
            Debug.LogError("未成功读取缓存记录");
            isLocal = false;
            return null;
        }
        // An empty cache can hold no match, so info's own cache_path is returned; the download
        // branch treats that path as relative to Util.FTPDOWNLOADPATH.
        if (Util.localCatchList.Count < 1)
        {
            isLocal = false;
            return info.cache_path;
        }
        foreach (var item in Util.localCatchList)
        {
            //先判断与本地信息匹配
            if (item.type == info.type && string.Equals(item.md5, info.md5))
            {
                isLocal = true;
                return item.cache_path;
            }
        }
        isLocal = false;
        return info.cache_path;
    }


    /// <summary>
    /// 获取网络预制资源
    /// </summary>
    /// <param name="path"></param>
    /// <param name="prefab"></param>
    public IEnumerator GetResouceJsonWWWOrLoacl(string path, ResourcePrefab prefab,bool isLocal,string md5)
    {
        // Audio, photo and model share one path that loads the bytes through WWW; text and link
        // need no download; video hands back a playable URL and then caches the file.
        switch (prefab.type)
        {
            case ImageTargetResourceType.Audio :
            case ImageTargetResourceType.Photo:
            case ImageTargetResourceType.Model:
                Debug.Log("---------------开始下载--------------------");
                if (isLocal)
                {

                    // Only the last segment after a slash is used as the resource name; for
                    // example, a path ending in a/b/c.png records c.png.
                    string[] st = path.Split('/');
                    string name = st[st.Length - 1];
                    if (!(Util.TrackResNameList.Contains(name)))
                    {
                        Util.TrackResNameList.Add(name);
                    }
                    // Local files are read through WWW, which needs a file URL: iOS gets three
                    // slashes and other platforms two, both put in front of the absolute cache
                    // path.
                    if (Application.platform == RuntimePlatform.IPhonePlayer)
                    {
                        path = "file:///" + path;
                    }
                    else
                    {
                        path = "file://" + path;
                    }
                    Debug.Log(path);
                    WWW w3 = new WWW(path);
                    yield return w3;
                    // On a read error the prefab is still handed back, with status -1, so the
                    // listener learns of the failure.
                    if (!string.IsNullOrEmpty(w3.error))
                    {
                        Debug.Log(w3.error.ToString());
                        prefab.status =-1;
                        Util.OnGetByteFormWWWAction(prefab);
                        yield break;
                    }
                    if (w3.isDone)
                    {
                        byte[] bytes = w3.bytes;
                        Debug.Log(bytes.Length);
                        // The WWW object itself, not just its bytes, is stored on the prefab for
                        // the listener, and status 1 marks success.
                        prefab.resWWW = w3;
                        prefab.status = 1;
                        if (prefab != null)
                        {
                            Util.OnGetByteFormWWWAction(prefab);
                        }             
                    }
                }
                if (!isLocal)
                {
                    string[] st = path.Split('/');
                    // Files are saved in the folder returned by InterfaceTool, which is created if
                    // missing, under the same last path segment that is used as the name.
                    string androidPath = InterfaceTool.Instance.GetLocalPathAnd(); //获取存储路径                  
                    if (!System.IO.Directory.Exists(androidPath))
                    {
                        System.IO.Directory.CreateDirectory(androidPath);
                    }
                    string pathLocal = androidPath + st[st.Length - 1];
                    if (!(Util.TrackResNameList.Contains(st[st.Length - 1])))
                    {
                        Util.TrackResNameList.Add(st[st.Length - 1]);
                    }
                    // The remote path is joined to Util.FTPDOWNLOADPATH; a failed request shows a
                    // hint panel as well as sending the status -1 callback.
                    WWW w3 = new WWW(Util.FTPDOWNLOADPATH + path);
                    yield return w3;
                    if (!string.IsNullOrEmpty(w3.error))
                    {
                        Debug.Log(w3.error.ToString());
                        Debug.Log("==============下载失败，请检查网络是否连接或资源是否存在==============");
                        PanelMgs.Instance.OpenPanel<HintBox>("下载失败，请检查网络是否连接");
                        prefab.status = -1;
                        if (prefab != null)
                        {
                            Util.OnGetByteFormWWWAction(prefab);
                        }                   
                        yield break;
                    }
                    if (w3.isDone)
                    {
                        // A finished request with zero bytes is treated as a failed download.
                        if (w3.bytes.Length > 0)
                        {
                            byte[] mybyte = w3.bytes;
                            Debug.Log(mybyte.Length);
                            prefab.resWWW = w3;
                            prefab.status = 1;
                            // The listener is notified before the file is written, so the content
                            // can show while the disk write and the size report happen in later
                            // frames.
                            if (prefab != null)
                            {
                                Util.OnGetByteFormWWWAction(prefab);
                            }                         
                            // Each yield return 0 waits one frame, spreading the write and the
                            // size report across frames.
                            yield return 0;
                            System.IO.File.WriteAllBytes(pathLocal, mybyte);
                            yield return 0;
                            //本地化数据
                            RalvelorNetwork.DownLoadARResouseData(WebInterface.ARResouceDownLoadDataUrl, Util.CurrentPageNum.ToString(), mybyte.Length.ToString(),
                                              st[st.Length - 1]);
                            // After the size report, which sends the current page number, the byte
                            // count and the file name, a cache record is built from the local
                            // path, the md5 the caller passed in and the prefab's type.
                            ResourceInfo info = new ResourceInfo();
                            info.cache_path = pathLocal;
                            info.md5 = md5;
                            info.type = prefab.type;
                            if (Util.localCatchList == null)
                            {
                                Util.localCatchList = new List<ResourceInfo>();
                            }
                            //判断是否有重复数据（md5 一样就是一样）
                            bool isContain = false;
                            // Duplicates are detected by md5 alone, so a second file with the same
                            // md5 is still saved to disk but is not recorded.
                            foreach (var item in Util.localCatchList)
                            {
                                if (item.md5 == info.md5)
                                {
                                    isContain = true;
                                    Debug.Log("000000000000000000088888888888888888888000000000");
                                    break;
                                }
                            }
                            // Here the record enters only the in-memory list; within this class,
                            // the video branch below is the one that serializes the whole list to
                            // the cache JSON.
                            if (!isContain)
                            {
                                Debug.Log("000000000000000000000000000000000000000000000");
                                Util.localCatchList.Add(info);
                            }                           
                        }
                        else
                        {
                            Debug.Log("==============下载失败，请检查网络是否连接或资源是否存在==============");
                            PanelMgs.Instance.OpenPanel<HintBox>("下载失败，请检查网络是否连接");
                            prefab.status = -1;
                            Util.OnGetByteFormWWWAction(prefab);
                            yield break;
                        }
                    }                 
                }
                Debug.Log("---------------下载完成--------------------");
                break;
            case ImageTargetResourceType.Text:
            case ImageTargetResourceType.Link:
                // Text and link carry their content in prefab.text, so after one frame the text is
                // recorded, handed back with status 1 and its size reported.
                yield return new WaitForEndOfFrame();
                Debug.Log(prefab.text + "/////////////////////////////");
                if (!(Util.TrackResNameList.Contains(prefab.text)))
                {
                    Util.TrackResNameList.Add(prefab.text);
                }
                prefab.status = 1;
                Util.OnGetByteFormWWWAction(prefab);
                // The reported size is the byte length of the text in the platform default
                // encoding; for example, a 12-character ASCII string reports 12.
                RalvelorNetwork.DownLoadARResouseData(WebInterface.ARResouceDownLoadDataUrl, Util.CurrentPageNum.ToString(), System.Text.Encoding.Default.GetBytes(prefab.text).Length.ToString(),prefab.text);
                yield return new WaitForEndOfFrame();
                break;
            case ImageTargetResourceType.Video:

                yield return new WaitForEndOfFrame();
                Debug.Log("==========输入视频地址===================");
                // For a cached video, no bytes are loaded; prefab.text is set to a file URL for
                // the cached copy instead.
                if (isLocal) //www 输入为备份路径
                {
                    string[] st = path.Split('/');
                    string name = st[st.Length - 1];
                    if (!(Util.TrackResNameList.Contains(name)))
                    {
                        Util.TrackResNameList.Add(name);
                    }
                    if (Application.platform == RuntimePlatform.IPhonePlayer)
                    {
                        path = "file:///" + path;
                    }
                    else
                    {
                        path = "file://" + path;
                    }
                    Debug.Log(path);
                    prefab.text = path;
                    prefab.status = 1;
                    Debug.Log(prefab.text + "+=====================+++++++++++");
                    Util.OnGetByteFormWWWAction(prefab);
                }
                if (!isLocal)
                {
                    // A video that is not cached is handed back at once as its server URL and then
                    // downloaded for the cache; a later download failure still sends a second
                    // callback with status -1 and shows the hint.
                    prefab.status = 1;
                    prefab.text = Util.FTPDOWNLOADPATH + path;
                    Debug.Log(prefab.text + "+=====================+++++++++++");
                    Util.OnGetByteFormWWWAction(prefab);
                    string[] st = path.Split('/');
                    string androidPath = InterfaceTool.Instance.GetLocalPathAnd(); //获取存储路径                  
                    if (!System.IO.Directory.Exists(androidPath))
                    {
                        System.IO.Directory.CreateDirectory(androidPath);
                    }
                    string pathLocal = androidPath + st[st.Length - 1];
                    if (!(Util.TrackResNameList.Contains(st[st.Length - 1])))
                    {
                        Util.TrackResNameList.Add(st[st.Length - 1]);
                    }

                    WWW w3 = new WWW(Util.FTPDOWNLOADPATH + path);
                    yield return w3;
                    if (!string.IsNullOrEmpty(w3.error))
                    {
                        Debug.Log(w3.error.ToString());
                        Debug.Log("==============下载失败，请检查网络是否连接或资源是否存在==============");
                        PanelMgs.Instance.OpenPanel<HintBox>("下载失败，请检查网络是否连接");
                        prefab.status = -1;
                        w3.Dispose();
                        Util.OnGetByteFormWWWAction(prefab);
                        yield break;
                    }
                    if (w3.isDone)
                    {
                        if (w3.bytes.Length > 0)
                        {
                            byte[] mybyte = w3.bytes;
                            w3.Dispose();
                            Debug.Log(mybyte.Length);
                            yield return 0;
                            System.IO.File.WriteAllBytes(pathLocal, mybyte);
                            yield return 0;
                            //本地化数据
                            RalvelorNetwork.DownLoadARResouseData(WebInterface.ARResouceDownLoadDataUrl, Util.CurrentPageNum.ToString(), mybyte.Length.ToString(),
                                              st[st.Length - 1]);
                            ResourceInfo info = new ResourceInfo();
                            info.cache_path = pathLocal;
                            info.md5 = md5;
                            info.type = prefab.type;
                            if (Util.localCatchList == null)
                            {
                                Util.localCatchList = new List<ResourceInfo>();
                            }
                            //判断是否有重复数据（md5 一样就是一样）
                            bool isContain = false;
                            foreach (var item in Util.localCatchList)
                            {
                                if (item.md5 == info.md5)
                                {
                                    isContain = true;
                                    Debug.Log("000000000000000000088888888888888888888000000000");
                                    break;
                                }
                            }
                            if (!isContain)
                            {
                                Debug.Log("000000000000000000000000000000000000000000000");
                                Util.localCatchList.Add(info);
                            }
                            //写入json
                            LocalJsonList localjson = new LocalJsonList();
                            // The whole cache list, not just the new entry, is wrapped, serialized
                            // and passed to ResMgs.WriteCachedJson as the cache record.
                            localjson.localJsonList = Util.localCatchList;
                            string json = Util.SerializeObject(localjson);
                            ResMgs.Instance.WriteCachedJson(json);
                        }
                        else
                        {
                            Debug.Log("==============下载失败，请检查网络是否连接或资源是否存在==============");
                            PanelMgs.Instance.OpenPanel<HintBox>("下载失败，请检查网络是否连接");
                            prefab.status = -1;
                            Util.OnGetByteFormWWWAction(prefab);
                            yield break;
                        }
                    }
                }
                break;
        }

    }
    #endregion
}
