/*
 * Toast-layer message box. Init takes args[0] as its text, and OnShowing writes that text into the
 * Text child. Both the Cancel and Commit buttons call the same handler, which only closes the
 * "hintbox" panel, so the two buttons act the same.
 */
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// 友情提示窗口
/// </summary>
public class HintBox : PanelBase
{
    private Text content;

    public Button CloseBtn;
    public Button CommitBtn;

    private string contentText;
    public override void Init(params object[] args)
    {
        base.Init(args);
        layer = PanelLayer.Toast;
        if (args.Length > 0)
        {
            contentText = args[0].ToString();
        }
    }
    public override void OnShowing()
    {
        base.OnShowing();

        Transform trs = panelObj.transform;
        content = trs.Find("Text").GetComponent<Text>();
        CloseBtn = trs.Find("BgImage/CancleButton").GetComponent<Button>();
        CommitBtn = trs.Find("BgImage/CommitButton").GetComponent<Button>();

        content.text = contentText;
        CloseBtn.onClick.AddListener(OnCloseBtnEvent);
        CommitBtn.onClick.AddListener(OnCloseBtnEvent);
    }

    #region 点击事件

    void OnCloseBtnEvent()
    {
        PanelMgs.Instance.ClosePanel(PanelLayer.Toast,"hintbox");
    }

    #endregion
}
