/*
 * Sits on each Vuforia image target and reacts to its tracking changes. When the target is seen
 * and its object name is a key of Util.PageInfoDic, it either reshows the overlay root it built
 * before, or shows the load panel and builds one from the page description. A built overlay has a
 * board per resource box, a world-space canvas sized to that board, and a ResourcePrefab per
 * resource, whose loading starts through NetMgs and which is registered in Util.ResourcePrefabDic.
 * When the target is lost, it reports the viewing time for each name in Util.TrackResNameList and
 * moves the overlay root in front of the camera. State is shared through Util's static fields,
 * mainly IsFound, CurrentPageNum and TargetAndResDic.
 */
using UnityEngine;
using Vuforia;
using System;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// 识别图追踪事件
/// </summary>
public class TargetTrackableEventHandler : MonoBehaviour,
                                           ITrackableEventHandler
{
    #region PRIVATE_MEMBER_VARIABLES

    private TrackableBehaviour mTrackableBehaviour;

    #endregion // PRIVATE_MEMBER_VARIABLES
    /// <summary>
    /// 识别板父物体
    /// </summary>
    private GameObject boardParent;
    /// <summary>
    /// Local pose recorded when boardParent is created (zero and identity) and written back when
    /// the overlay is reshown.
    /// </summary>
    private Vector3 vecPos;
    private Quaternion vecRot;
    /// <summary>
    /// 停留时间
    /// </summary>
    int stayTime = 0;
    /// <summary>
    /// 识别时间
    /// </summary>
    int recTime = 0;

    /// <summary>
    /// While true, Update adds each frame's duration to foundSeconds, so it holds the seconds since
    /// the target was last found.
    /// </summary>
    bool IsResetRec = false;

    float foundSeconds = 0;
    /// <summary>
    /// True while DownLoad waits to build the overlay, so a second find in that time starts no
    /// second build.
    /// </summary>
    bool IsDownLoad = false;
    #region UNTIY_MONOBEHAVIOUR_METHODS

    bool IsAbortThread = false;
    void Start()
    {
        mTrackableBehaviour = GetComponent<TrackableBehaviour>();
        if (mTrackableBehaviour)
        {
            // Without a TrackableBehaviour on this object no events arrive, and the handler stays
            // idle.
            mTrackableBehaviour.RegisterTrackableEventHandler(this);
        }
    }
    #endregion // UNTIY_MONOBEHAVIOUR_METHODS


    #region PUBLIC_METHODS
    /// <summary>
    /// 识别状态改变
    /// </summary>
    /// <param name="previousStatus">之前状态</param>
    /// <param name="newStatus">最终状态</param>
    public void OnTrackableStateChanged(
                                    TrackableBehaviour.Status previousStatus,
                                    TrackableBehaviour.Status newStatus)
    {
        // DETECTED, TRACKED and EXTENDED_TRACKED all count as seen. Every other status goes to
        // OnTrackingLost, whose work is skipped while Util.IsFound is false.
        if (newStatus == TrackableBehaviour.Status.DETECTED ||
            newStatus == TrackableBehaviour.Status.TRACKED ||
            newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
        {
            OnTrackingFound();
        }
        else
        {
            OnTrackingLost();
        }
    }


    #endregion // PUBLIC_METHODS
    private void Update()
    {
        if (IsResetRec)
            foundSeconds += Time.deltaTime;
    }
    #region OBSERVER_METHODS
    /// <summary>
    /// 识别到图
    /// </summary>
    private void OnTrackingFound()
    {
        bool IsInList = false;
        // Marks scanning as over and restarts the viewing timer before checking whether this page
        // is known.
        Util.IsScanning = false;
        Debug.Log("----------------识别到了------------------------");
        stayTime = 0;
        foundSeconds = 0;
        IsResetRec = true;
        System.Random ran = new System.Random();
        // The upper bound of Next is exclusive, so the reported recognition time is 100 to 269.
        recTime = ran.Next(100, 270);
        Util.TrackResNameList.Clear();
        // The object's name must equal a page key; a target not in the book only logs and shows
        // nothing.
        foreach (string strIndex in Util.PageInfoDic.Keys)
        {
            if (string.Equals(strIndex,transform.name))
            {
                IsInList = true;
            }
        }
        if (IsInList)
        {
            Util.IsFound = true;
            // Page keys must parse as integers here, or Convert.ToInt32 throws.
            Util.CurrentPageNum = Convert.ToInt32(transform.name);
            // Reshow path: an overlay still under this target is reactivated with its recorded
            // pose, and every board is turned back on.
            if (transform.childCount != 0)
            {
                PanelMgs.Instance.ClosePanel(PanelLayer.Common, "scanningpanel");
                PanelMgs.Instance.OpenPanel<LoadPanel>();
                Debug.Log("===============childcount " + transform.childCount+"====================");
                boardParent.SetActive(true);
                boardParent.transform.localPosition = vecPos;
                boardParent.transform.localRotation = vecRot;
                for (int i = 0; i < boardParent.transform.childCount; i++)
                {
                    boardParent.transform.GetChild(i).gameObject.SetActive(true);
                }
                PanelMgs.Instance.ClosePanel(PanelLayer.Toast, "loadpanel");
            }

            // Build path: runs only when the target has no children, no overlay is recorded for it
            // and none is being built. A target whose overlay was moved to the camera is therefore
            // not rebuilt.
            if (transform.childCount == 0 && !Util.TargetAndResDic.ContainsValue(this.gameObject) && !IsDownLoad)
            {
                Debug.Log("==========1=");
                System.GC.Collect();
                StartCoroutine(DownLoad());
            }


        }
        

        Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " found");
    }

    IEnumerator DownLoad()
    {
        IsDownLoad = true;
        PanelMgs.Instance.ClosePanel(PanelLayer.Common, "scanningpanel");
        // Building starts about 1.035 s after this call. A loss within that window makes
        // LostTarget wait until boardParent exists.
        yield return new WaitForSeconds(0.035f);
        PanelMgs.Instance.OpenPanel<LoadPanel>();
        yield return new WaitForSeconds(1f);
        Debug.Log("==========2=");
        ImageTargetDescribe imgDes = Util.PageInfoDic[this.transform.name];
        boardParent = new GameObject();
        boardParent.transform.SetParent(this.transform);
        boardParent.transform.localPosition = Vector3.zero;
        boardParent.transform.localRotation = Quaternion.identity;
        boardParent.transform.localScale = Vector3.one;
        vecPos = boardParent.transform.localPosition;
        vecRot = boardParent.transform.localRotation;
        // Recorded as overlay-to-target, which the ContainsValue check in OnTrackingFound relies
        // on.
        Util.TargetAndResDic.Add(boardParent, this.gameObject);
        IsDownLoad = false;

        List<ImageTargetResourceBoxDescribe> boxList = imgDes.boxDescribe;
        for (int i = 0; i < boxList.Count; i++)
        {
            List<ImageTargetResourceDescribe> resList = boxList[i].resourceDescribe;
            //生成框
            GameObject obj = Instantiate(ResMgs.Instance.Load("Board"));
            obj.transform.SetParent(boardParent.transform);
            obj.name = i.ToString();
            GetResBoxTransform(obj.transform, boxList[i]);
            //获取边框容器 将覆盖物放入此容器中
            Renderer quad = obj.transform.Find("Quad").GetComponent<Renderer>();
            Debug.Log("bounder x + " + quad.bounds.size.x + "  bounder y + " + quad.bounds.size.y);
            //生成UI容器
            GameObject resCanvas = Instantiate(ResMgs.Instance.Load("ResCanvas"));
            resCanvas.GetComponent<Canvas>().worldCamera = Camera.main;
            resCanvas.transform.localPosition = Vector3.zero;
            resCanvas.transform.localRotation = Quaternion.identity;
            RectTransform recTf = resCanvas.GetComponent<RectTransform>();
            // A 1000-unit canvas at scale 1/1000 spans one world unit, so canvas units equal world
            // units times 1000.
            recTf.sizeDelta = Vector3.one * 1000;
            recTf.transform.localScale = Vector3.one / 1000;
            recTf.transform.SetParent(quad.transform.parent);
            // The canvas lies in its board's plane, whatever the target's pose in the world.
            recTf.transform.localRotation = Quaternion.identity;
            recTf.transform.position = quad.transform.position;
            // Sized from the quad's own axes: a scale of 0.2 by 0.15 gives 200 by 150 canvas units,
            // which at scale 0.001 cover exactly the quad.
            recTf.sizeDelta = new Vector2(quad.transform.lossyScale.x, quad.transform.lossyScale.y) * 1000;
            // The rotation is applied after sizing; the canvas is now a child of the board, so it
            // turns with it.
            obj.transform.localRotation = Quaternion.Euler(90, 0, 0);
            //实例化图片消息框

            for (int j = 0; j < resList.Count; j++)
            {
                // Counts every resource ever built; nothing here resets it.
                Util.PageResAllCount++;
                // The key is page number, box index and resource index; for example, trackable
                // page-07, box 1, resource 2 give 7_1_2. The trackable name needs a hyphen
                // followed by an integer.
                string key = int.Parse(mTrackableBehaviour.TrackableName.Split('-')[1])+"_"+i.ToString() + "_" + j.ToString();

               var prefab = InstantiationRes(resList[j]);
                // If the key is already present, the first ResourcePrefab is kept, although
                // loading for the new one has already started. If either collection is null, both
                // are recreated, which drops the other's entries.
                if(Util.ResourcePrefabDic != null && Util.ResourcePrefabList != null)
                {
                    if (!Util.ResourcePrefabDic.ContainsKey(key))
                    {
                        Util.ResourcePrefabDic.Add(key, prefab);
                        Util.ResourcePrefabList.Add(key);
                        Debug.Log("555555555555555555555  =="+key+"=================");
                    }
                }
                else
                {
                    Util.ResourcePrefabDic = new Dictionary<string, ResourcePrefab>();
                    Util.ResourcePrefabList = new List<string>();
                    Util.ResourcePrefabDic.Add(key, prefab);
                    Util.ResourcePrefabList.Add(key);
                    Debug.Log(Util.ResourcePrefabList.Count + "=================");

                }
                


            }
            // ResCanvasUIEvent is added only after all of this box's resources have been started.
            resCanvas.AddComponent<ResCanvasUIEvent>();

        }
    }

    /// <summary>
    /// 每一个覆盖的prefab生成的方法
    /// </summary>
    /// <param name="des">描述信息</param>
    private ResourcePrefab InstantiationRes(ImageTargetResourceDescribe des)
    {
        // The prefab is returned at once; the coroutines started here receive it and may still be
        // running afterwards.
        ResourcePrefab prefab = new ResourcePrefab();
        prefab.type = des.type;
        switch (des.type)
        {
            case ImageTargetResourceType.Audio:
            case ImageTargetResourceType.Photo:
            case ImageTargetResourceType.Model:
                bool islocal = false;
                ResourceInfo info = new ResourceInfo();
                info.cache_path = des.path;
                info.md5 = des.md5;
                info.type = des.type;
                // Model paths keep only the part after the first '=' up to any next one, so a=b
                // gives b. A path without '=' throws.
                if (des.type == ImageTargetResourceType.Model) {
                    info.cache_path = info.cache_path.Split('=')[1];
                    Debug.Log("model path ==============" + info.cache_path);
                }
                // VerifyVersionInfo returns the string to load and sets islocal; both go to
                // GetResouceJsonWWWOrLoacl together with the md5.
                string loadPath = NetMgs.Instance.VerifyVersionInfo(info, out islocal);
                Debug.Log("islocal   " + islocal.ToString());
                StartCoroutine(NetMgs.Instance.GetResouceJsonWWWOrLoacl(loadPath, prefab, islocal, info.md5));
                break;
            case ImageTargetResourceType.Text:
            case ImageTargetResourceType.Link:
                prefab.text = des.path;
                // Text and links carry their content in path, so no address is passed and the load
                // is flagged as local.
                StartCoroutine(NetMgs.Instance.GetResouceJsonWWWOrLoacl(string.Empty, prefab, true, string.Empty));
                break;
            case ImageTargetResourceType.Video:
                bool isvlocal = false;
                ResourceInfo vinfo = new ResourceInfo();
                vinfo.cache_path = des.path;
                vinfo.md5 = des.md5;
                vinfo.type = des.type;
                Debug.Log("===========发送视频地址===========");
                string path = NetMgs.Instance.VerifyVersionInfo(vinfo, out isvlocal);
                // Video keeps a playable address in prefab.text: the returned path when local,
                // otherwise FTPDOWNLOADPATH in front of it. The coroutine gets the bare path
                // either way.
                if (isvlocal)
                {
                    prefab.text = path;
                    StartCoroutine(NetMgs.Instance.GetResouceJsonWWWOrLoacl(path, prefab, isvlocal, vinfo.md5));
                }
                else
                {
                    prefab.text = Util.FTPDOWNLOADPATH + path;
                    StartCoroutine(NetMgs.Instance.GetResouceJsonWWWOrLoacl(path, prefab, isvlocal, vinfo.md5));
                }
                break;
            // Any other type returns a prefab with only its type set.
            default:
                break;
        }
        return prefab;
    }

    /// <summary>
    /// 设置覆盖物物体的位置信息 以图片的全局位置设值
    /// </summary>
    /// <param name="trs">需设值的图片覆盖物物体</param>
    /// <param name="resBox">设定该物体的xyz位置</param>
    private void GetResBoxTransform(Transform trs, ImageTargetResourceBoxDescribe resBox)
    {
        // Sets the pose: local position and scale come from the box fields, and rotation is reset.
        trs.localPosition = new Vector3(resBox.boxPositionX, resBox.boxPositionY, resBox.boxPositionZ);
        trs.localScale = new Vector3(resBox.boxScaleX, resBox.boxScaleY, resBox.boxScaleZ);
        trs.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// 丢失目标
    /// </summary>
    private void OnTrackingLost()
    {
        StartCoroutine(LostTarget());
        Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " lost");
    }
    IEnumerator LostTarget()
    {
        yield return new WaitForEndOfFrame();
        // Acts only while this page is the one marked found; IsFound is shared by all targets.
        if (Util.IsFound && transform.name == Util.CurrentPageNum.ToString())
        {
            Debug.Log("===============识别物体脱卡=================");
            IsResetRec = false;
            // Whole seconds, truncated: 3.8 s reports 3.
            stayTime = (int)foundSeconds;
            Debug.Log(stayTime);
            // One ARScanData report per name in TrackResNameList, each carrying the same page
            // number, recognition time and stay time.
            for (int i = 0; i < Util.TrackResNameList.Count; i++)
            {
                RalvelorNetwork.ARScanData(WebInterface.ARScanDataUrl, Util.CurrentPageNum.ToString(), recTime.ToString(), stayTime.ToString(), Util.TrackResNameList[i]);
            }
            Transform cameraTrs = Camera.main.transform;
            // Waits frame by frame until DownLoad has created the overlay root, which covers a
            // loss during its delays.
            while (boardParent == null)
            {
                yield return new WaitForEndOfFrame();
            }
          
            // Parents the overlay to the camera, 0.55 units ahead and turned 270 degrees on X, so
            // it follows the view instead of the page. Clearing IsFound afterwards stops repeat
            // handling.
            boardParent.transform.SetParent(cameraTrs);
            boardParent.transform.localPosition = new Vector3(0, 0, 0.55f);
            boardParent.transform.localRotation = Quaternion.Euler(270, 0, 0);
            Util.IsFound = false;
            PanelMgs.Instance.OpenPanel<ImageTargetControlPanel>();
        }
    }
    #endregion
}
