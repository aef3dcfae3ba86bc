//===================================================
//备    注：背景的面板
//===================================================

using UnityEngine;
using UnityEngine.UI;

public class BgPanel : PanelBase
{

    /// <summary>
    /// The base Init runs first, and then layer is set to Bg, so this value wins over anything the
    /// base sets.
    /// </summary>
    public override void Init(params object[] args)
    {
        base.Init(args);
        layer = PanelLayer.Bg;
    }

    public override void OnShowing()
    {
        base.OnShowing();
    }

    public override void OnShowed()
    {
        base.OnShowed();
        // Takes the first Button found among the children. If none exists, btn is null and
        // AddListener throws. The listener is added again on every OnShowed call.
        Button btn = transform.GetComponentInChildren<Button>();
        btn.onClick.AddListener(BtnClick);

    }

    private void BtnClick()
    {

    }

}
