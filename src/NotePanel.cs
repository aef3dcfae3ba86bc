/*
 * Shows a user's notes for the current book, either across all pages or for the scanned page, and
 * lets the user publish a new note. Init parses the note JSON passed in as the first argument into
 * WebInterface.NoteJson. OnShowing then pauses Vuforia object tracking, wires the buttons,
 * subscribes WebNoteAction to Util.OnWebFormAction, and either lists the preloaded notes or
 * requests all notes. WebNoteAction only stores each response and raises a flag, and Update
 * consumes those flags to add a published note or rebuild the list through the InstanObjItem
 * coroutine. OnClosed undoes the subscription, clears the object pool and restarts tracking.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Vuforia;

public class NotePanel : PanelBase
{
    /// <summary>
    /// 全部按钮
    /// </summary>
    private Button AllButton;
    /// <summary>
    /// 当前页按钮
    /// </summary>
    private Button CurrentButton;
    /// <summary>
    /// 注释内容
    /// </summary>
    private Transform InfoScrollView;
    /// <summary>
    /// 返回按钮
    /// </summary>
    private Button ReturnButton;
    /// <summary>
    /// 发布内容输入框
    /// </summary>
    private InputField PublishInputField;
    /// <summary>
    /// 发布按钮
    /// </summary>
    private Button PublishButton;

    /// <summary>
    /// 发布内容输入框的锚点Trs
    /// </summary>
    private RectTransform RectTransInputField;
    private RectTransform BgImageTrs;

    /// <summary>
    /// Counts the line-growth steps already applied to the input field; it starts at 1 and goes
    /// back to 1 after a successful publish.
    /// </summary>
    private int index = 1;
    /// <summary>
    /// Characters assumed per line; the field grows by one line each time text length divided by
    /// this value reaches index.
    /// </summary>
    private int charCount = 21;

    private Transform InfoContent;
    private Scrollbar Bar;

    private WebMsg webMsg =new WebMsg();

    /// <summary>
    /// Holds the note being published; Update reads it again after a successful upload to draw the
    /// new item.
    /// </summary>
    private CreateNote note=new CreateNote();
    private List<int> pageNum;
    /// <summary>
    /// Starts true, so the first OnShowing runs its view-selection block; once the current-page
    /// view is chosen it is false and later showings skip that block.
    /// </summary>
    private bool isAllPage = true;

    private List<PageContentList> contentList;
    private ObjectTracker track;
    /// <summary>
    /// Input field and background heights are captured in OnShowing before any growth, so Update
    /// can restore them after publishing.
    /// </summary>
    private float oldFieldHeight;
    private float oldBgImageHeight;

    /// <summary>
    /// The upload and download flags and results are written by WebNoteAction and consumed by the
    /// next Update, which first resets the flag so each response is handled once.
    /// </summary>
    private bool isUpLoadFinish = false;
    private string isUpLoadResult=string.Empty;

    private bool isDownNoteFinish = false;
    private string isDownNoteResult = string.Empty;

    /// <summary>
    /// With no arguments only a hint is shown; if the JSON is empty or fails to parse,
    /// WebInterface.NoteJson keeps whatever value it already had.
    /// </summary>
    public override void Init(params object[] args)
    {
        base.Init(args);
        Util.IsMainBackGround = true;
        Util.IsUIOpen = true;
        this.layer = PanelLayer.Common;
        if (args.Length == 0)
        {
            Debug.Log("进入了笔记界面。没有信息");
            PanelMgs.Instance.OpenPanel<HintBox>("还没有笔记哦~");
        }
        else
        {
            string noteJson = args[0].ToString();
            if (!string.IsNullOrEmpty(noteJson))
            {
                try
                {
                    WebInterface.NoteJson = Util.DeserializeObject<GetNoteJson>(noteJson);
                }
                catch
                {
                    Debug.Log("进入了笔记界面。但是未正确解析笔记");
                    PanelMgs.Instance.OpenPanel<HintBox>("连接服务器超时，请重试！");

                }
            }
            else
            {
                Debug.Log("进入了笔记界面。");
                PanelMgs.Instance.OpenPanel<HintBox>("连接服务器超时，请重试！");
            }
        }
    }

    public override void OnShowing()
    {
        base.OnShowing();
        // The tracker is kept in a field so OnClosed can restart the same instance.
        track = TrackerManager.Instance.GetTracker<ObjectTracker>();
        ImageTargetManager.GetTargetInstance().StopObjectTracker(track);
        if (Util.IsHasTarget)//是否有图片识别的控制界面
            PanelMgs.Instance.ClosePanel(PanelLayer.Forward, "imagetargetcontrolpanel");
        // If a target was found, every child of the GameObject named after the current page is
        // hidden; for page 12 that is the object named "12".
        if (Util.IsFound)
        {
            Util.IsFound = false;
            if (Util.CurrentPageNum > 0)
            {
                GameObject item = GameObject.Find(Util.CurrentPageNum.ToString());

                if (item != null)
                {
                    if (item.transform.childCount > 0)
                    {
                        for (int i = 0; i < item.transform.childCount; i++)
                        {
                            item.transform.GetChild(i).gameObject.SetActive(false);
                        }
                    }
                }
            }
        }
        PanelMgs.Instance.ClosePanel(PanelLayer.Toast, "fullscreenpanel");
        Transform transPanel = this.panelObj.transform;
        AllButton = transPanel.Find("Top/AllButton").GetComponent<Button>();
        CurrentButton = transPanel.Find("Top/CurrentButton").GetComponent<Button>();
        InfoScrollView = transPanel.Find("Top/InfoScrollView");
        ReturnButton = transPanel.Find("Top/ReturnButton").GetComponent<Button>();
        PublishInputField = transPanel.Find("Bottom/BgImage/PublishInputField").GetComponent<InputField>();
        PublishButton = transPanel.Find("Bottom/BgImage/PublishButton").GetComponent<Button>();

        RectTransInputField = PublishInputField.GetComponent<RectTransform>();
        BgImageTrs = transPanel.Find("Bottom/BgImage").GetComponent<RectTransform>();
        
        InfoContent = InfoScrollView.Find("Viewport/Content");
        Bar = InfoScrollView.Find("Scrollbar Vertical").GetComponent<Scrollbar>();
        oldFieldHeight = RectTransInputField.sizeDelta.y;
        oldBgImageHeight = BgImageTrs.sizeDelta.y;
        Bar.value = 1;
        PublishInputField.onValueChanged.AddListener(OnPublishInputField);
        AllButton.onClick.AddListener(OnAllButtonClick);
        CurrentButton.onClick.AddListener(OnCurrentButtonClick);
        PublishButton.onClick.AddListener(OnPublishButtonClick);
        ReturnButton.onClick.AddListener(OnReturnButtonClick);
        // The matching removal is in OnClosed; without it this handler would keep receiving
        // responses after the panel closes.
        Util.OnWebFormAction += WebNoteAction;
        // A scanned page with a successful, non-empty NoteJson is shown directly as the
        // current-page view with no request, and LoadPanel stays open until the coroutine ends;
        // otherwise all notes are requested.
        if (isAllPage && SpriteManager.instance!=null)
        {
             if (Util.CurrentPageNum > 0 && WebInterface.NoteJson != null && WebInterface.NoteJson.status == 1 && WebInterface.NoteJson.data != null && WebInterface.NoteJson.data.Count > 0)
             {
                 AllButton.GetComponent<Image>().sprite = SpriteManager.instance.allPageUnSelect;
                 CurrentButton.GetComponent<Image>().sprite = SpriteManager.instance.currentPageSelect;
                 
                 isAllPage = false;
                 PanelMgs.Instance.OpenPanel<LoadPanel>();
                 StartCoroutine(InstanObjItem());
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
    public override void OnShowed()
    {
        base.OnShowed();
        if (Util.IsScanning)
            PanelMgs.Instance.ClosePanel(PanelLayer.Common, "scanningpanel");
    }

    private void OnPublishInputField(string text)
    {
        // \p{Cs} matches UTF-16 surrogate code units, so any character outside the Basic
        // Multilingual Plane, emoji included, is removed before the text is written back.
        text = System.Text.RegularExpressions.Regex.Replace(text, @"\p{Cs}", string.Empty);//不允许输入emoji表情
        PublishInputField.text = text;
        // With charCount 21 and index 1, typing the 22nd character gives 22/21 = 1 >= 1, so index
        // becomes 2 and both rects grow by fontSize + lineSpacing; the next growth needs 42
        // characters. Deleting text does not shrink them.
        if (text.Length>charCount&&(text.Length/charCount) >= index)
        {
            index++;
            float fieldHeight = PublishInputField.textComponent.fontSize + PublishInputField.textComponent.lineSpacing;
            RectTransInputField.sizeDelta = new Vector2(RectTransInputField.sizeDelta.x, RectTransInputField.sizeDelta.y + fieldHeight);
            BgImageTrs.sizeDelta = new Vector2(BgImageTrs.sizeDelta.x, BgImageTrs.sizeDelta.y + fieldHeight);
        }
    }
    private void OnPublishButtonClick()
    {
        // Only negative page numbers are rejected, so page 0 passes this check.
        if (Util.CurrentPageNum < 0)
        {
            PanelMgs.Instance.OpenPanel<HintBox>("还没有扫描书本，不能添加笔记哦~");
            return;
        }
        if (string.IsNullOrEmpty(PublishInputField.text))
        {
            PanelMgs.Instance.OpenPanel<HintBox>("您还没有填写笔记~");
            return;
        }
        note.pageNo = Util.CurrentPageNum.ToString();
        note.goodsCode = Util.myBook.bookCode;
        note.loginname = Util.UserLoginName;
        note.createtime = Util.ConvertDataTimeToLong(DateTime.Now);
        // The content is percent-escaped here and unescaped again when items are drawn.
        note.content = Uri.EscapeDataString(PublishInputField.text);
        note.goodsName = Util.myBook.name;
        // The response arrives later through WebNoteAction as UpLoadNote and is handled in Update.
        RalvelorNetwork.UpLoadNoteList(WebInterface.UpLoadNoteUrl, note);
    }
    private void OnCurrentButtonClick()
    {
        // The loading panel is closed here as well because OnShowing may have opened it before
        // this check.
        if (Util.CurrentPageNum < 0)
        {
            PanelMgs.Instance.OpenPanel<HintBox>("还没有扫描哦~");
            PanelMgs.Instance.ClosePanel(PanelLayer.Toast, "loadpanel");
            return;
        }
        Bar.value = 1;
        isAllPage = false;
        CurrentButton.GetComponent<Image>().sprite = SpriteManager.instance.currentPageSelect;
        AllButton.GetComponent<Image>().sprite = SpriteManager.instance.allPageUnSelect;
        // The DownLoadNote response replaces WebInterface.NoteJson in Update and rebuilds the
        // list.
        RalvelorNetwork.GetNoteList(WebInterface.GetNoteUrl, Util.UserLoginName, Util.myBook.bookCode, Util.CurrentPageNum.ToString());
    }
    private void OnAllButtonClick()
    {
        isAllPage = true;
        Bar.value = 1;
        CurrentButton.GetComponent<Image>().sprite = SpriteManager.instance.currentPageUnSelect;
        AllButton.GetComponent<Image>().sprite = SpriteManager.instance.allPageSelect;
        // Passes "-1" as the page number in place of the current page; the response is handled
        // like the current-page one.
        RalvelorNetwork.GetNoteList(WebInterface.GetNoteUrl, Util.UserLoginName, Util.myBook.bookCode, "-1");
    }
    /// <summary>
    /// Recycles the listed items, waits one frame, then adds one item per note with a frame wait
    /// between them, closing the loading panel after the last note or showing a hint when there are
    /// none.
    /// </summary>
    IEnumerator InstanObjItem()
    {
        if (InfoContent.childCount > 0)
        {
            for (int i = 0, l = InfoContent.childCount; i < l; i++)
            {
                // Inactive children are skipped, so only visible items are returned to the pool.
                if (InfoContent.GetChild(i).gameObject.activeSelf)
                    ObjectPool.GetInstance().RecycleObj(InfoContent.GetChild(i).gameObject);
            }
        }
        // Yields a frame so the recycling has taken effect before new items are added.
        yield return 0;
        bool isfinish =false;
        if (WebInterface.NoteJson!=null&&WebInterface.NoteJson.data != null && WebInterface.NoteJson.data.Count > 0)
        {
            for (int i = 0; i < WebInterface.NoteJson.data.Count; i++)
            {
                InstantiateNoteItem(InfoContent.transform, WebInterface.NoteJson.data[i]);
                // isfinish becomes true only when the final note has been added, which closes the
                // loading panel after the loop.
                if (i == WebInterface.NoteJson.data.Count - 1)
                {
                    Debug.Log("11111111111111111111111111111111");
                    isfinish = true;
                }
                yield return new WaitForEndOfFrame();
            }
        }
        else
        {
            PanelMgs.Instance.ClosePanel(PanelLayer.Toast, "loadpanel");
            PanelMgs.Instance.OpenPanel<HintBox>("还没有笔记哦！");
        }
        if (isfinish)
        {
            Debug.Log("55555555555555555555555555555555555");
            PanelMgs.Instance.ClosePanel(PanelLayer.Toast, "loadpanel");
        }
    }

    private void OnReturnButtonClick()
    {
        PanelMgs.Instance.ClosePanel(PanelLayer.Common, "notepanel");
    }
    /// <summary>
    /// Appends a pooled item at the end of the list, resets its local transform so it lays out
    /// under the new parent, and fills the page label, formatted creation time and unescaped
    /// content.
    /// </summary>
    private void InstantiateNoteItem(Transform trsParent,NotePage note)
    {
        GameObject item = ObjectPool.GetInstance().GetObj("NoteItem");
        item.transform.SetParent(trsParent);
        item.transform.SetSiblingIndex(trsParent.childCount);
        item.transform.localPosition = Vector3.zero;
        item.transform.localRotation = Quaternion.identity;
        item.transform.localScale = Vector3.one;
        item.transform.Find("GameObject/PageText").GetComponent<Text>().text = "第"+note.pageNo.ToString()+"页";
        DateTime date = Util.ConvertLongToDateTime(note.createTime.time);
        item.transform.Find("GameObject/Text").GetComponent<Text>().text = GetDateString(date);
        item.transform.Find("ContentText").GetComponent<Text>().text = Uri.UnescapeDataString(note.content);
    }
    /// <summary>
    /// Same layout as InstantiateNoteItem, but the item is placed at sibling index 0 so the note
    /// just published appears first, and its time comes from the locally built note.
    /// </summary>
    private void InstantiateCreateNoteItem(Transform trsParent, int page,CreateNote note)
    {
        GameObject item = ObjectPool.GetInstance().GetObj("NoteItem");
        item.transform.SetParent(trsParent);
        //解决会被置到最后的问题
        item.transform.SetSiblingIndex(0);
        
        Debug.Log(item.transform.GetSiblingIndex());
        item.transform.localPosition = Vector3.zero;
        item.transform.localRotation = Quaternion.identity;
        item.transform.localScale = Vector3.one;
        item.transform.Find("GameObject/PageText").GetComponent<Text>().text = "第" + page.ToString() + "页";
        DateTime date = Util.ConvertLongToDateTime(note.createtime);
        item.transform.Find("GameObject/Text").GetComponent<Text>().text = GetDateString(date);
        item.transform.Find("ContentText").GetComponent<Text>().text = Uri.UnescapeDataString(note.content);
    }
    /// <summary>
    /// Builds "year-month-day hour:minute" with each part zero-padded, so month 3 and minute 5
    /// become "03" and "05".
    /// </summary>
    private string GetDateString(DateTime date)
    {
        return date.Year.ToString("0000") + "-" + date.Month.ToString("00") + "-" + date.Day.ToString("00") + " " + date.Hour.ToString("00") + ":" + date.Minute.ToString("00");
    }

    /// <summary>
    /// Reverses OnShowing: drops the web handler, reopens the scanning panel, clears pooled items,
    /// resets the UI flags and restarts the tracker stored in OnShowing.
    /// </summary>
    public override void OnClosed()
    {
        base.OnClosed();
        Util.OnWebFormAction -= WebNoteAction;
        PanelMgs.Instance.OpenPanel<ScanningPanel>();
        ObjectPool.GetInstance().ClearPool();
        Util.IsUIOpen = false;
        Util.IsMainBackGround = false;
        ImageTargetManager.GetTargetInstance().StartObjectTracker(track);//打开识别追踪
        Resources.UnloadUnusedAssets();
    }
    /// <summary>
    /// Responses are processed here in the frame loop rather than in WebNoteAction, so all UI
    /// changes happen during Update.
    /// </summary>
    public override void Update()
    {
        base.Update();
        if (isUpLoadFinish)
        {
            isUpLoadFinish = false;
            try
            {
                webMsg = Util.DeserializeObject<WebMsg>(isUpLoadResult);
                // On status 1 the note is drawn from the fields set at publish time, the input is
                // cleared and both heights and index are reset so growth counting starts over.
                if (webMsg.status == 1)
                {
                    InstantiateCreateNoteItem(InfoContent, Util.CurrentPageNum, note);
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
                // Any exception while parsing or drawing is reported as a server timeout.
                PanelMgs.Instance.OpenPanel<HintBox>("连接服务器超时，请重试！");
            }
        }
        if (isDownNoteFinish)
        {
            isDownNoteFinish = false;
            Debug.Log("下载完笔记了");
            Debug.Log("===="+isDownNoteResult);
            try
            {
                // The downloaded JSON replaces the shared WebInterface.NoteJson that InstanObjItem
                // reads.
                WebInterface.NoteJson = Util.DeserializeObject<GetNoteJson>(isDownNoteResult);
                if (WebInterface.NoteJson.status == 1)
                {
                    PanelMgs.Instance.OpenPanel<LoadPanel>();
                    StartCoroutine(InstanObjItem());
                }
                else
                {
                    PanelMgs.Instance.OpenPanel<HintBox>(WebInterface.NoteJson.msg);
                }
            }
            catch
            {
                PanelMgs.Instance.OpenPanel<HintBox>("连接服务器超时，请重试！");
            }
            
        }
            
    }

    /// <summary>
    /// Only records the response and raises a flag; other message types are ignored.
    /// </summary>
    private void WebNoteAction(WebMgsType type, string str)
    {
        if (type == WebMgsType.UpLoadNote)
        {
            isUpLoadResult = str;
            isUpLoadFinish = true;
        }
        if (type == WebMgsType.DownLoadNote)
        {
            isDownNoteResult = str;
            isDownNoteFinish = true;
        }
    }
}
