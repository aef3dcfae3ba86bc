/*
 * Pop-up panel showing Util.ShareTexture in a raw image, with two share buttons and a close button
 * that closes the panel by its "sharebox" name.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShareBox : PanelBase
{
    Button QQButton;
    Button WeChatButton;
    Button CloseButton;
    Transform Prompt;
    RawImage ShareImage;

    public override void Init(params object[] args)
    {
        base.Init(args);
        layer = PanelLayer.PopUI;
    }
    /// <summary>
    /// Widgets are found by child name under panelObj, so it must already exist when OnShowing
    /// runs. The image texture is reassigned on every showing, so it reflects the current
    /// Util.ShareTexture.
    /// </summary>
    public override void OnShowing()
    {
        base.OnShowing();
        Transform trans = panelObj.transform;
        QQButton = trans.Find("QQButton").GetComponent<Button>();
        WeChatButton = trans.Find("WeChatButton").GetComponent<Button>();
        CloseButton = trans.Find("CloseButton").GetComponent<Button>();
        Prompt = trans.Find("PromptText");
        ShareImage = trans.Find("ShareImage").GetComponent<RawImage>();
        QQButton.onClick.AddListener(OnQQClick);
        WeChatButton.onClick.AddListener(OnWechatClick);
        CloseButton.onClick.AddListener(OnCloseBtnClick);
        ShareImage.texture = Util.ShareTexture;

    }


    void OnQQClick()
    {

    }

    void OnWechatClick()
    {

    }
    void OnCloseBtnClick()
    {
        PanelMgs.Instance.ClosePanel(PanelLayer.PopUI, "sharebox");
    }
}
