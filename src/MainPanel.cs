/*
 * Runs the book-reading screen. Init reads the book named by its first argument and, when
 * Util.zipInfo is then set, loads the book JSON and the image target dataset. OnShowing wires the
 * top and bottom buttons, builds the page number strip and subscribes to web results. The comment
 * and note buttons send network requests; WebCommentAction only stores each reply and raises a
 * flag, and Update opens the matching panel on a later frame while the app is in the foreground.
 * The drawing and share buttons both take a screenshot with the UI hidden, then open a drawing
 * board or share the image.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Vuforia;
public class MainPanel : PanelBase
{
    private GameObject PageListGameobject;
    private GameObject MorePage;
    private List<Image> PageImageList;
    private Button DrawingBtn;
    private Button NotesBtn;
    private Button CommentBtn;
    private Button ShareBtn;
    private Button ReturnBtn;
    private ObjectTracker track;
    /// <summary>
    /// Reply text and ready flags, written by WebCommentAction and read and cleared by Update.
    /// </summary>
    private string isDownLoadResult = string.Empty;
    private string isDownLoadNoteResult = string.Empty;
    private bool isDownLoadFinish;
    private bool isDownLoadNoteFinish;
    /// <summary>
    /// Gate for Update. It is cleared after a result panel opens, and while it is false Update
    /// opens nothing and ignores Escape.
    /// </summary>
    private bool IsPostMsg = true;
    public MainPanel()
    {
    }

    public override void Init(params object[] args)
    {
        base.Init(args);
        // With no arguments Init returns before it sets layer and creates PageImageList.
        if (args.Length < 1)
        {
            return;
        }

        string str = args[0].ToString();
        ResMgs.Instance.ReadArBookInfo(str);
        // Util.zipInfo is checked only after ReadArBookInfo has run. When it is null, neither the
        // book JSON nor the target dataset is loaded.
        if (Util.zipInfo != null)
        {
            ResMgs.Instance.GetBookInfoFormJson(Util.zipInfo.res_path);
            ImageTargetManager.GetTargetInstance().GetDataSet();
        }
        layer = PanelLayer.Common;
        PageImageList = new List<Image>();
    }

    public override void OnShowing()
    {
        base.OnShowing();
        Transform trs_panel = panelObj.transform;
        PageListGameobject = trs_panel.Find("Top/PageList").gameObject;
        MorePage = trs_panel.Find("Top/MorePage").gameObject;
        DrawingBtn = trs_panel.Find("Bottom/DrawingBtn").GetComponent<Button>();
        NotesBtn = trs_panel.Find("Bottom/NotesBtn").GetComponent<Button>();
        CommentBtn = trs_panel.Find("Bottom/CommentBtn").GetComponent<Button>();
        ShareBtn = trs_panel.Find("Bottom/ShareBtn").GetComponent<Button>();
        ReturnBtn = trs_panel.Find("Top/ReturnBtn").GetComponent<Button>();

        DrawingBtn.onClick.AddListener(OnDrawingBtnClick);
        NotesBtn.onClick.AddListener(OnNotesBtnClick);
        CommentBtn.onClick.AddListener(OnCommentBtnClick);
        ShareBtn.onClick.AddListener(OnShareBtnClick);
        // The page overflow area starts hidden. The "+" item that InstancePageNum adds toggles it.
        MorePage.SetActive(false);

        ReturnBtn.onClick.AddListener(OnReturnBtnClick);

        // The page strip is built only when a book is loaded, with one entry per pageIndex
        // element.
        if (Util.myBook != null)
        {
            InstancePageNum(Util.myBook.pageIndex.Count);
        }

        // Results from the comment and note requests arrive through this event. OnDestroy removes
        // the handler.
        Util.OnWebFormAction += WebCommentAction;
    }

    public override void OnShowed()
    {
        base.OnShowed();
        // The scanning overlay opens only after this panel has finished showing.
        PanelMgs.Instance.OpenPanel<ScanningPanel>();
    }

    void OnReturnBtnClick()
    {
        System.GC.Collect();
        // Both scene operations are asynchronous and are not awaited, so BackAppAnd runs before
        // the Loading scene has finished loading.
        SceneManager.UnloadSceneAsync("book");
        SceneManager.LoadSceneAsync("Loading");
        InterfaceTool.Instance.BackAppAnd();
    }


    void OnDrawingBtnClick()
    {
        // The scanning panel is closed before capture. TakePhoto reopens it afterwards only when
        // Util.IsScanning is true.
        PanelMgs.Instance.ClosePanel(PanelLayer.Common, "scanningpanel");
        StartCoroutine(TakePhoto(false));
    }

    void OnNotesBtnClick()
    {
        PanelMgs.Instance.ClosePanel(PanelLayer.Common, "scanningpanel");
        // The request uses the user, the book code and the current page. Its reply comes back
        // through WebCommentAction as DownLoadNote.
        RalvelorNetwork.GetNoteList(WebInterface.GetNoteUrl, Util.UserLoginName, Util.myBook.bookCode, Util.CurrentPageNum.ToString());
    }

    public override void Update()
    {
        base.Update();
        // The gate reopens on the first frame the main view is in the foreground. On that frame
        // any reply flag already raised is dropped rather than shown.
        if (!Util.IsMainBackGround && !IsPostMsg)
        {
            isDownLoadFinish = false;
            isDownLoadNoteFinish = false;
            IsPostMsg = true;
        }
        if (!IsPostMsg)
        {
            return;
        }
        // Both checks run in the same frame, so if both replies are ready, the comment and note
        // panels can open together.
        if (isDownLoadFinish && !Util.IsMainBackGround)
        {
            isDownLoadFinish = false;
            Debug.Log("下载完评论了main");
            PanelMgs.Instance.OpenPanel<CommentPanel>(isDownLoadResult);
            IsPostMsg = false;
        }
        if (isDownLoadNoteFinish && !Util.IsMainBackGround)
        {
            isDownLoadNoteFinish = false;
            Debug.Log("下载完笔记了main");
            PanelMgs.Instance.OpenPanel<NotePanel>(isDownLoadNoteResult);
            IsPostMsg = false;
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnReturnBtnClick();
        }
    }

    void OnCommentBtnClick()
    {
        PanelMgs.Instance.ClosePanel(PanelLayer.Common, "scanningpanel");
        // The reply to this comment request comes back through WebCommentAction as DownLoadComm.
        RalvelorNetwork.GetCommentList(WebInterface.GetCommentUrl, Util.myBook.bookCode, Util.CurrentPageNum.ToString(), string.Empty, string.Empty);
    }

    /// <summary>
    /// Stores the reply and sets the flag without touching the UI. The panel is opened later by
    /// Update.
    /// </summary>
    void WebCommentAction(WebMgsType type, string str)
    {
        if (type == WebMgsType.DownLoadComm)
        {
            isDownLoadResult = str;
            isDownLoadFinish = true;
        }
        if (type == WebMgsType.DownLoadNote)
        {
            isDownLoadNoteResult = str;
            isDownLoadNoteFinish = true;
        }
    }

    void OnShareBtnClick()
    {
        PanelMgs.Instance.ClosePanel(PanelLayer.Common, "scanningpanel");
        StartCoroutine(TakePhoto(true));
    }

    IEnumerator TakePhoto(bool isShare)
    {
        if (Util.IsScanning)
        {
            PanelMgs.Instance.ClosePanel(PanelLayer.Common, "scanningpanel");
        }

        // The parents here are the Top and Bottom groups. Hiding them and waiting for the end of
        // the frame keeps the buttons out of the captured screenshot.
        ReturnBtn.transform.parent.gameObject.SetActive(false);
        ShareBtn.transform.parent.gameObject.SetActive(false);
        yield return new WaitForEndOfFrame();
        Util.ShareTexture = Util.CapruerScreen(Util.SHAREIMGURL);
        // The UI is restored only after one more frame, so the capture finishes first.
        // Util.ShareTexture keeps the image for sharing or drawing.
        yield return new WaitForEndOfFrame();
        ReturnBtn.transform.parent.gameObject.SetActive(true);
        ShareBtn.transform.parent.gameObject.SetActive(true);
        if (Util.IsScanning)
        {
            PanelMgs.Instance.OpenPanel<ScanningPanel>();
        }
        PanelMgs.Instance.ClosePanel(PanelLayer.Toast, "fullscreenpanel");

        if (isShare)
        {
            InterfaceTool.Instance.ShareToWeChat(Util.ShareTexture);
        }
        else
        {
            PanelMgs.Instance.OpenPanel<DrawingBoardPanel>();
        }
        yield return new WaitForSeconds(0.03f);
    }


    /// <summary>
    /// Example with count = 8: pageIndex entries 0–4 go into the top strip, then a "+" toggle item,
    /// then entries 5–7 into the hidden MorePage. With count 5 or less, every entry goes into the
    /// strip and no toggle is added. Each label is the index field of the page found by parsing the
    /// pageIndex entry as an int, so an entry that is not a number makes int.Parse throw.
    /// </summary>
    void InstancePageNum(int count)
    {
        if (count > 5)
        {
            for (int i = 0; i < 5; i++)
            {
                var item = Instantiate(ResMgs.Instance.Load("PageItem"));
                var text = item.transform.GetChild(0).GetComponent<Text>();
                text.text = Util.myBook.page[int.Parse(Util.myBook.pageIndex[i])].index;
                item.transform.SetParent(PageListGameobject.transform);
                Util.IdentityObj(item.transform);
            }
            var btnitem = Instantiate(ResMgs.Instance.Load("PageItem"));
            // Only the toggle item gets a Button, added at runtime. The listener captures this
            // btn.
            Button btn = btnitem.AddComponent<Button>();
            var btntext = btnitem.transform.GetChild(0).GetComponent<Text>();
            btntext.text = "+";
            btnitem.transform.SetParent(PageListGameobject.transform);
            Util.IdentityObj(btnitem.transform);
            btn.onClick.AddListener(() =>
            {
                ShowPageCountBtnClick(btn);
            });

            for (int i = 5; i < count; i++)
            {
                var item = Instantiate(ResMgs.Instance.Load("PageItem"));
                var text = item.transform.GetChild(0).GetComponent<Text>();
                text.text = Util.myBook.page[int.Parse(Util.myBook.pageIndex[i])].index;
                item.transform.SetParent(MorePage.transform);
                Util.IdentityObj(item.transform);
            }
        }
        else
        {
            for (int i = 0; i < count; i++)
            {
                var item = Instantiate(ResMgs.Instance.Load("PageItem"));
                var text = item.transform.GetChild(0).GetComponent<Text>();
                text.text = Util.myBook.page[int.Parse(Util.myBook.pageIndex[i])].index;
                item.transform.SetParent(PageListGameobject.transform);
                Util.IdentityObj(item.transform);
            }
        }

    }

    /// <summary>
    /// Any label other than "+" becomes "+", and MorePage's visibility always flips, so the label
    /// and the visibility stay in step only while they start as "+" and hidden.
    /// </summary>
    void ShowPageCountBtnClick(Button btn)
    {
        var text = btn.GetComponentInChildren<Text>();
        if (string.Equals("+", text.text))
        {
            text.text = "-";
        }
        else
        {
            text.text = "+";
        }
        MorePage.SetActive(!MorePage.activeSelf);
    }

    void OnDestroy()
    {
        // Saves Util.localCatchList, wrapped in a LocalJsonList and serialized, through ResMgs
        // before the panel goes away.
        var cachedJsonList = new LocalJsonList();
        cachedJsonList.localJsonList = Util.localCatchList;
        var js = Util.SerializeObject(cachedJsonList);
        ResMgs.Instance.WriteCachedJson(js);
        Util.OnWebFormAction -= WebCommentAction;
        UnityEngine.Resources.UnloadUnusedAssets();
    }
}
