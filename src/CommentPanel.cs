/*
 * Shows the comments for a scanned book and lets the user post a new one. Comments can be listed
 * for the whole book or for the current page only. OnShowing pauses Vuforia object tracking, wires
 * up the UI and picks the first tab. The tab buttons and successful posts send requests through
 * RalvelorNetwork. WebCommentAction, subscribed to Util.OnWebFormAction, receives UpLoadComm and
 * DownLoadComm replies and only stores them; Update parses them on a later frame and refreshes the
 * list or shows a HintBox. InstanObjItem rebuilds the list from the shared
 * WebInterface.CommentJson using pooled CommentItem objects, and OnClosed restarts tracking and
 * clears the pool.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using Vuforia;
using System.Text.RegularExpressions;


/// <summary>
/// Driven by PanelBase through Init, OnShowing, OnShowed, Update and OnClosed; panelObj and layer
/// come from the base class.
/// </summary>
public class CommentPanel : PanelBase
{

    private Button AllButton;
    private Button CurrentButton;
    private Transform InfoScrollView;
    private Button ReturnButton;

    private InputField PublishInputField;
    private Button PublishButton;
    /// <summary>
    /// The next multiple of charCount that makes the input box grow. Update resets it to 1 after a
    /// successful post.
    /// </summary>
    private int index=1;
    /// <summary>
    /// Number of characters counted as one line of the input field.
    /// </summary>
    private int charCount=21;
    private RectTransform RectTransInputField;
    private RectTransform BgImageTrs;

    private Transform InfoContent;
    private Scrollbar Bar;
    /// <summary>
    /// Fetched in OnShowing and handed back to StartObjectTracker in OnClosed, so OnShowing must
    /// run first.
    /// </summary>
    private ObjectTracker track;
    /// <summary>
    /// Chooses which list of WebInterface.CommentJson is drawn and which request Update sends again
    /// after a successful post.
    /// </summary>
    public bool isAllPage=true;


    /// <summary>
    /// Original heights, captured in OnShowing so Update can shrink the input and its background
    /// back after a post.
    /// </summary>
    private float oldFieldHeight;
    private float oldBgImageHeight;

    private WebMsg webMsg = new WebMsg();


    private CreateComment comm = new CreateComment();

    /// <summary>
    /// Caches avatar sprites by URL, so a second download of the same icon reuses the first sprite.
    /// </summary>
    private Dictionary<string, Sprite> IconDic;


    /// <summary>
    /// Each flag and payload pair is written by WebCommentAction and read by Update. The flag is
    /// cleared before parsing, so each reply is handled once.
    /// </summary>
    private bool isUpLoadFinish = false;


    private string isUpLoadResult = string.Empty;

    private bool isDownCommentFinish = false;
    private string isDownCommentResult = string.Empty;

    public CommentPanel()
       {        
    }
    /// <summary>
    /// Expects args[0] to be the comment JSON and stores the parsed result in the static
    /// WebInterface.CommentJson, which OnShowing checks to choose the first tab. A parse exception
    /// or an empty string shows a timeout HintBox, and no arguments shows a no-comments hint.
    /// </summary>
    public override void Init(params object[] args)
    {
        base.Init(args);

        Util.IsMainBackGround = true;
        Util.IsUIOpen = true;
        layer = PanelLayer.Common;

        if (args.Length > 0)
        {
            string commentJson = args[0].ToString();
            if (!string.IsNullOrEmpty(commentJson))
            {
                try
                {

                    Debug.Log("进入了笔记界面。但是未正确解析评论");
                WebInterface.CommentJson = Util.DeserializeObject<GetCommentJson>(commentJson);
                }
                catch 
                {
                PanelMgs.Instance.OpenPanel<HintBox>("连接服务器超时，请重试！");
                }              
            }
            else
            {
                Debug.Log("进入了评论界面。");
                PanelMgs.Instance.OpenPanel<HintBox>("连接服务器超时，请重试！");

            }
        }
        else
        {
            Debug.Log("进入了评论界面。没有信息");
            PanelMgs.Instance.OpenPanel<HintBox>("还没有评论哦~");
        }
        // IconDic is created only here, so WWWUserIcon needs Init to have run.
        IconDic = new Dictionary<string, Sprite>();
    }

    public override void OnShowing()
    {
        base.OnShowing();
        // Object tracking stays stopped while this panel is open; OnClosed restarts the same
        // tracker instance.
        track = TrackerManager.Instance.GetTracker<ObjectTracker>();
        ImageTargetManager.GetTargetInstance().StopObjectTracker(track);
        if (Util.IsHasTarget)
        {
            PanelMgs.Instance.ClosePanel(PanelLayer.Forward, "imagetargetcontrolpanel");
        }

        // The tracked page is looked up as a GameObject named after the page number (page 3 is
        // found as "3"), and all of its children are deactivated.
        if (Util.IsFound)
        {
            Util.IsFound = false;
            if (Util.CurrentPageNum > 0)
            {
                GameObject pageObj = GameObject.Find(Util.CurrentPageNum.ToString());
                if (pageObj != null && pageObj.transform.childCount > 0)
                {
                    Transform transpg = pageObj.transform;
                    for (int i = 0; i < transpg.childCount; i++)
                    {
                        transpg.GetChild(i).gameObject.SetActive(false);
                    }
                }
            }
        }

        PanelMgs.Instance.ClosePanel(PanelLayer.Toast, "fullscreenpanel");
        
        Transform panelTrs=panelObj.transform;
        AllButton = panelTrs.Find("Top/AllButton").GetComponent<Button>();
        CurrentButton = panelTrs.Find("Top/CurrentButton").GetComponent<Button>();
        InfoScrollView=panelTrs.Find("Top/InfoScrollView");
        ReturnButton = panelTrs.Find("Top/ReturnButton").GetComponent<Button>();


        PublishInputField = panelTrs.Find("Bottom/BgImage/PublishInputField").GetComponent<InputField>();
        PublishButton = panelTrs.Find("Bottom/BgImage/PublishButton").GetComponent<Button>();
        RectTransInputField = PublishInputField.GetComponent<RectTransform>();
        BgImageTrs = panelTrs.Find("Bottom/BgImage").GetComponent<RectTransform>();

        InfoContent = InfoScrollView.Find("Viewport/Content");
        Bar = InfoScrollView.Find("Scrollbar Vertical").GetComponent<Scrollbar>();
        // Recorded before any typing can grow the fields.
        oldFieldHeight = RectTransInputField.sizeDelta.y;
        oldBgImageHeight = BgImageTrs.sizeDelta.y;
        // A vertical Scrollbar value of 1 puts the list at its top.
        Bar.value = 1;
        PublishInputField.onValueChanged.AddListener(OnPublishInputField);
        ReturnButton.onClick.AddListener(OnReturnButtonClick);
        CurrentButton.onClick.AddListener(OnCurrentButtonClick);
        AllButton.onClick.AddListener(OnAllButtonClick);
        PublishButton.onClick.AddListener(OnPublishButtonClick);

        // Subscribes the reply handler that the list requests and posts below depend on to reach
        // Update.
        Util.OnWebFormAction += WebCommentAction;
        if (SpriteManager.instance != null)
        {
            // The current-page tab opens directly only when a page has been scanned and the JSON
            // given to Init holds a successful, non-empty currentPageEvalute list. That tab is
            // drawn from the cached data without a new request; in every other case the all-pages
            // list is requested.
            if (Util.CurrentPageNum > 0 && WebInterface.CommentJson != null && WebInterface.CommentJson.status == 1 && WebInterface.CommentJson.data.currentPageEvalute != null && WebInterface.CommentJson.data.currentPageEvalute.Count > 0)
            {
                AllButton.GetComponent<Image>().sprite = SpriteManager.instance.allPageUnSelect;
                CurrentButton.GetComponent<Image>().sprite = SpriteManager.instance.currentPageSelect;
                isAllPage = false;
                StartCoroutine(InstanObjItem(isAllPage));
            }
            else
            {
                OnAllButtonClick();
                AllButton.GetComponent<Image>().sprite = SpriteManager.instance.allPageSelect;
                CurrentButton.GetComponent<Image>().sprite = SpriteManager.instance.currentPageUnSelect;
                isAllPage = true;
            }
        }
        

    }



    /// <summary>
    /// Closes the scanning panel, if scanning was active, once this panel has been shown.
    /// </summary>
    public override void OnShowed()
    {
        base.OnShowed();
        if (Util.IsScanning)
        {
            PanelMgs.Instance.ClosePanel(PanelLayer.Common, "scanningpanel");
        }
    }

    //当输入字符长度大于特定值，高度变大
    private void OnPublishInputField(string text)
    {
        // Removes UTF-16 surrogate code units, which strips characters outside the Basic
        // Multilingual Plane such as most emoji, and writes the cleaned text back into the field.
        text = Regex.Replace(text, @"\p{Cs}", string.Empty);
        PublishInputField.text = text;
        
        // Grows the field and its background by one line each time the length passes a new
        // multiple of charCount. With charCount 21 and index 1, length 21 does nothing because it
        // must exceed 21. Length 22 gives 22/21 = 1 >= 1, so index becomes 2, and the next growth
        // waits for length 42. Deleting text never shrinks the field; only a successful post
        // resets it.
        if (text.Length > charCount && text.Length / charCount >= index)
        {
            index++;
            // One line is taken as the text component's fontSize plus its lineSpacing.
            float fieldHeight =PublishInputField.textComponent.fontSize + PublishInputField.textComponent.lineSpacing;
            RectTransInputField.sizeDelta = new Vector2(RectTransInputField.sizeDelta.x, RectTransInputField.sizeDelta.y + fieldHeight);
            BgImageTrs.sizeDelta = new Vector2(BgImageTrs.sizeDelta.x, BgImageTrs.sizeDelta.y + fieldHeight);

        }          
    }

    //上传按钮事件
    private void OnPublishButtonClick()
    {
        // A page number of -1 is rejected with a hint and nothing is sent.
        if (Util.CurrentPageNum == -1)
        {
            PanelMgs.Instance.OpenPanel<HintBox>("还没有扫描书本，不能评论哦~");
            return;
        }
        if (string.IsNullOrEmpty(PublishInputField.text))
        {
            PanelMgs.Instance.OpenPanel<HintBox>("您还没有填写评论~");
            return;
        }
        // The shared comm object is refilled on every post. The content is percent-encoded with
        // Uri.EscapeDataString and decoded again with UnescapeDataString when items are shown, and
        // the level is always "5".
        comm.evalutePage = Util.CurrentPageNum.ToString();
        comm.goodsCode = Util.myBook.bookCode;
        comm.loginname = Util.UserLoginName;
        comm.createtime = Util.ConvertDataTimeToLong(DateTime.Now);
        comm.evaluteContent = Uri.EscapeDataString(PublishInputField.text);
        comm.evaluteLevel = "5";
        // The reply is not handled here; it comes back as an UpLoadComm message that Update
        // processes.
        RalvelorNetwork.UpLoadCommentList(WebInterface.UpLoadCommentUrl, comm);
    }

    public override void Update()
    {
        base.Update();
        // After a post with status 1, the active tab is requested again, the input is cleared, and
        // its heights and index are reset. Any other status shows the server msg, and a parse
        // exception shows the timeout hint.
        if (isUpLoadFinish)
        {
            isUpLoadFinish = false;
            try
            {
                webMsg = Util.DeserializeObject<WebMsg>(isUpLoadResult);
                if (webMsg.status == 1)
                {
                    if (isAllPage)
                    {
                        OnAllButtonClick();
                    }
                    else
                    {
                        OnCurrentButtonClick();
                    }

                    PublishInputField.text = string.Empty;
                    RectTransInputField.sizeDelta = new Vector2(RectTransInputField.sizeDelta.x, oldFieldHeight);
                    BgImageTrs.sizeDelta = new Vector2(BgImageTrs.sizeDelta.x, oldBgImageHeight);
                    index = 1;
                }
                else
                {
                    PanelMgs.Instance.OpenPanel<HintBox>(webMsg.msg);
                }
            }
            catch 
            {
                PanelMgs.Instance.OpenPanel<HintBox>("连接服务器超时，请重试！");
            }
        }

        if (isDownCommentFinish)
        {
            isDownCommentFinish = false;
            Debug.Log("下载完评论了");
            try
            {
                // A list reply replaces WebInterface.CommentJson. A non-null allEvalute is drawn
                // as the all-pages list; otherwise a non-null currentPageEvalute is drawn as the
                // current page. isAllPage is set to match, whichever button sent the request.
                WebInterface.CommentJson = Util.DeserializeObject<GetCommentJson>(isDownCommentResult);
                if (WebInterface.CommentJson.status == 1)
                {
                    if (WebInterface.CommentJson.data.allEvalute != null)
                    {
                        isAllPage = true;
                        StartCoroutine(InstanObjItem(isAllPage));
                    }
                    else if (WebInterface.CommentJson.data.currentPageEvalute != null)
                    {
                        isAllPage = false;
                        StartCoroutine(InstanObjItem(isAllPage));
                    }
                }
                else
                {
                    PanelMgs.Instance.OpenPanel<HintBox>(WebInterface.CommentJson.msg);
                }
            }
            catch 
            {
                PanelMgs.Instance.OpenPanel<HintBox>("连接服务器超时，请重试！");
            }

          
        }
    }

    /// <summary>
    /// Only records the reply text and raises the matching flag; parsing and UI work wait for
    /// Update. Other message types are ignored.
    /// </summary>
    void WebCommentAction(WebMgsType type, string str)
    {
        if (type == WebMgsType.UpLoadComm)
        {
            isUpLoadResult = str;
            isUpLoadFinish = true;
        }
        if(type== WebMgsType.DownLoadComm)
        {
            isDownCommentFinish = true;
            isDownCommentResult = str;
        }
       
    }



    //当前页按钮按下
    private void OnCurrentButtonClick()
    {
        // With a negative page number, shows a hint, closes any loadpanel and sends no request.
        if (Util.CurrentPageNum < 0)
        {
            PanelMgs.Instance.OpenPanel<HintBox>("还没有扫描哦~");
            PanelMgs.Instance.ClosePanel(PanelLayer.Toast, "loadpanel");
            return;
        }

        Bar.value = 1; 
            CurrentButton.GetComponent<Image>().sprite = SpriteManager.instance.currentPageSelect;
            AllButton.GetComponent<Image>().sprite = SpriteManager.instance.allPageUnSelect;
            // Requests comments for the current page number. Unlike OnAllButtonClick, it leaves
            // isAllPage unchanged.
            RalvelorNetwork.GetCommentList(WebInterface.GetCommentUrl, Util.myBook.bookCode, Util.CurrentPageNum.ToString(),string.Empty,string.Empty);

    }

    //全部页按钮按下
    private void OnAllButtonClick()
    {
        // Set before the request so that a later post refreshes this tab.
        isAllPage = true;
        Bar.value = 1;
            CurrentButton.GetComponent<Image>().sprite = SpriteManager.instance.currentPageUnSelect;
            AllButton.GetComponent<Image>().sprite = SpriteManager.instance.allPageSelect;
            // Sends "-1" in the page slot where OnCurrentButtonClick sends the page number.
            RalvelorNetwork.GetCommentList(WebInterface.GetCommentUrl, Util.myBook.bookCode, "-1",string.Empty,string.Empty);

    }

    /// <summary>
    /// Opens LoadPanel, returns each active item under InfoContent to the ObjectPool, waits one
    /// frame, then builds one CommentItem per entry of the chosen list. With entries, LoadPanel
    /// closes at the end of the frame after the last item. With a null or empty list, LoadPanel
    /// closes first and a no-comments hint opens a frame later.
    /// </summary>
    private IEnumerator InstanObjItem(bool isAll)
    {
        PanelMgs.Instance.OpenPanel<LoadPanel>();
        if (InfoContent.childCount > 0)
        {
            // childCount is read once, and only active children are recycled.
            int sheets = InfoContent.childCount;
            for (int i = 0; i < sheets; i++)
            {
                if (InfoContent.GetChild(i).gameObject.activeSelf)
                {
                    ObjectPool.GetInstance().RecycleObj(InfoContent.GetChild(i).gameObject);
                }
            }
        }

        // Waits one frame between recycling the old items and building the new ones.
        yield return 0;

        bool isfinish = false;
        if (isAll)
        {
            if (WebInterface.CommentJson != null&&WebInterface.CommentJson.data.allEvalute != null && WebInterface.CommentJson.data.allEvalute.Count > 0)
            {
                for (int i = 0; i < WebInterface.CommentJson.data.allEvalute.Count; i++)
                {
                    InstantiateCommentItem(InfoContent.transform, WebInterface.CommentJson.data.allEvalute[i]);


                    // isfinish becomes true exactly when the list had at least one entry.
                    if (i == WebInterface.CommentJson.data.allEvalute.Count - 1)
                    {
                        isfinish = true;
                    }
                }
                
            }
            else
            {
                PanelMgs.Instance.ClosePanel(PanelLayer.Toast, "loadpanel");
                yield return new WaitForEndOfFrame();
                PanelMgs.Instance.OpenPanel<HintBox>("还没有评论哦！");
            }
        }
        else
        {
            if (WebInterface.CommentJson != null && WebInterface.CommentJson.data.currentPageEvalute != null && WebInterface.CommentJson.data.currentPageEvalute.Count > 0)
            {
                for (int i = 0; i < WebInterface.CommentJson.data.currentPageEvalute.Count; i++)
                {
                    InstantiateCommentItem(InfoContent.transform, WebInterface.CommentJson.data.currentPageEvalute[i]);
                    if (i == WebInterface.CommentJson.data.currentPageEvalute.Count - 1)
                    {
                        isfinish = true;
                    }
                }
                
            }
            else
            {
                PanelMgs.Instance.ClosePanel(PanelLayer.Toast, "loadpanel");
                yield return new WaitForEndOfFrame();
                PanelMgs.Instance.OpenPanel<HintBox>("还没有评论哦！");
            }
        }
        if (isfinish)
        {
            yield return new WaitForEndOfFrame();
            PanelMgs.Instance.ClosePanel(PanelLayer.Toast, "loadpanel");
        }
       
    }

    //动态生成评论条目
    private void InstantiateCommentItem(Transform trsParent, CommentPage cpage)
    {
        // Takes a CommentItem from the pool, parents it to the list and gives it the last sibling
        // index, so items appear in list order. Local position, rotation and scale are then reset.
        GameObject commentItem = ObjectPool.GetInstance().GetObj("CommentItem");
        commentItem.transform.SetParent(trsParent);
        commentItem.transform.SetSiblingIndex(trsParent.childCount - 1);
        commentItem.transform.localPosition = Vector3.zero;
        commentItem.transform.localRotation = Quaternion.identity;
        commentItem.transform.localScale = Vector3.one;

        commentItem.transform.Find("GameObject/GameObject/NameAndPage/PageText").GetComponent<Text>().text = "第" + cpage.evalutePageNo + "页";
        // createTime.time is converted by Util.ConvertLongToDateTime and shown through
        // GetDateString.
        DateTime dt = Util.ConvertLongToDateTime(cpage.createTime.time);
        commentItem.transform.Find("GameObject/GameObject/TimeText").GetComponent<Text>().text = GetDateString(dt);

        commentItem.transform.Find("InfoText").GetComponent<Text>().text =Uri.UnescapeDataString(cpage.evaluteContent);
        Debug.Log(Uri.UnescapeDataString(cpage.evaluteContent) + "===============================");

        // With a userIcon URL, WWWUserIcon loads the avatar later; otherwise the default
        // avatarImage is set at once.
        if (!string.IsNullOrEmpty(cpage.userIcon))
        {
            StartCoroutine(WWWUserIcon(commentItem.transform.Find("GameObject/AvatarImage"), cpage.userIcon));
        }
        else
        {
        commentItem.transform.Find("GameObject/AvatarImage").GetComponent<Image>().sprite = SpriteManager.instance.avatarImage;

        }

        commentItem.transform.Find("GameObject/GameObject/NameAndPage/NameText").GetComponent<Text>().text = cpage.buyerLoginname;
    }
    //当发布按钮被按下时动态生成item
    private void InstantiateCreatComment(Transform trsParent, Sprite sp, CreateComment comm)
    {
        GameObject commentItem = ObjectPool.GetInstance().GetObj("CommentItem");
        commentItem.transform.SetParent(trsParent);
        // Same layout as InstantiateCommentItem, but filled from a CreateComment and inserted at
        // sibling index 0, the top of the list.
        commentItem.transform.SetSiblingIndex(0);
        commentItem.transform.localPosition = Vector3.zero;
        commentItem.transform.localRotation = Quaternion.identity;
        commentItem.transform.localScale = Vector3.one;
        commentItem.transform.Find("GameObject/GameObject/NameAndPage/PageText").GetComponent<Text>().text = "第" + comm.evalutePage + "页";

        DateTime dt = Util.ConvertLongToDateTime(comm.createtime);

        commentItem.transform.Find("GameObject/GameObject/TimeText").GetComponent<Text>().text = GetDateString(dt);
        commentItem.transform.Find("InfoText").GetComponent<Text>().text = Uri.UnescapeDataString(comm.evaluteContent);
        // With a null sp, the item's current avatar sprite is left unchanged.
        if(sp!=null)
        {
            commentItem.transform.Find("GameObject/AvatarImage").GetComponent<Image>().sprite = sp;

        }
        commentItem.transform.Find("GameObject/GameObject/NameAndPage/NameText").GetComponent<Text>().text = comm.loginname;
    }

    //普通头像
    private IEnumerator WWWUserIcon(Transform spParent, string url)
    {
        WWW w = new WWW(url);
        yield return w;
        // On a download error, the default avatar is shown and the request is disposed.
        if (!string.IsNullOrEmpty(w.error))
        {
            Debug.Log("下载头像出错： " + w.error);
            spParent.GetComponent<Image>().sprite = SpriteManager.instance.avatarImage;
            w.Dispose();
        }
        else
        {
            //若未发生错误则下载完成时载入图集
            if (w.isDone && w.bytes.Length > 0)
            {
                Texture2D cardIcon = w.texture;
                // Builds a sprite covering the whole texture with a bottom-left pivot. If IconDic
                // already holds this URL, the cached sprite is used and the new sprite and texture
                // are destroyed; otherwise the new sprite is cached.
                Sprite sp = Sprite.Create(cardIcon, new Rect(0, 0, cardIcon.width, cardIcon.height), new Vector2(0, 0));
                if (IconDic.ContainsKey(url))
                {
                    spParent.GetComponent<Image>().sprite = IconDic[url];
                    Destroy(sp);
                    Destroy(cardIcon);
                }
                else
                {
                    spParent.GetComponent<Image>().sprite = sp;
                    IconDic.Add(url, sp);
                }
                w.Dispose();
           
                // Releases assets no longer referenced once the request has been disposed.
                Resources.UnloadUnusedAssets();



            }
        }
    }
    //显示时间
    private string GetDateString(DateTime date)
    {
        // Formats as year-month-day hour:minute with zero padding; month 3 and minute 5 give "03"
        // and "05".
        return date.Year.ToString("0000") + "-" + date.Month.ToString("00") + "-" + date.Day.ToString("00") + " " + date.Hour.ToString("00") + ":" + date.Minute.ToString("00");
    }
    //返回按钮按下
    private void OnReturnButtonClick()
    {
        // Closing goes through PanelMgs, which leads to OnClosed.
        PanelMgs.Instance.ClosePanel(PanelLayer.Common, "commentpanel");
    }

    /// <summary>
    /// Reverses OnShowing: opens ScanningPanel, clears the ObjectPool, resets the Util UI flags and
    /// restarts the tracker stored in track.
    /// </summary>
    public override void OnClosed()
    {
        base.OnClosed();
        PanelMgs.Instance.OpenPanel<ScanningPanel>();
        ObjectPool.GetInstance().ClearPool();
        Util.IsUIOpen = false;
        Util.IsMainBackGround = false;
        ImageTargetManager.GetTargetInstance().StartObjectTracker(track);

        Resources.UnloadUnusedAssets();
    }
}
