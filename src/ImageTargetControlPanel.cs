/*
 * Forward-layer panel shown while an image target's content is held in front of the camera. Init
 * sets Util.IsHasTarget. OnShowing stops the Vuforia object tracker and clears Util.IsScanning.
 * Quitting or closing moves the camera's last child back under its target from
 * Util.TargetAndResDic, hides that child's children, resets the flags, and restarts tracking.
 */
using UnityEngine;
using UnityEngine.UI;
using Vuforia;
public class ImageTargetControlPanel : PanelBase
{
    private Button QuitButton;
    ObjectTracker track;
    public override void Init(params object[] args)
    {
        base.Init(args);
        layer = PanelLayer.Forward;
        Util.IsHasTarget = true;
    }

    public override void OnShowing()
    {
        base.OnShowing();

        Transform trs = panelObj.transform;
        QuitButton = trs.Find("QuitButton").GetComponent<Button>();
        //填充监听
        QuitButton.onClick.AddListener(OnQuitButtonClick);
        track = TrackerManager.Instance.GetTracker<ObjectTracker>();
        ImageTargetManager.GetTargetInstance().StopObjectTracker(track);

        Util.IsScanning = false;
    }

    #region 各个按钮的点击事件

    /// <summary>
    /// 点击退出将物体放回原来的位置
    /// </summary>
    public void OnQuitButtonClick()
    {
        //打开扫描界面
        PanelMgs.Instance.OpenPanel<ScanningPanel>();
        //关闭定位界面
        Transform trs = Camera.main.transform.GetChild(Camera.main.transform.childCount - 1);
        //将物体放回原点
        trs.SetParent(Util.TargetAndResDic[trs.gameObject].transform);
        //将资源默认摆放关闭
        for (int i = 0; i < trs.childCount; i++)
        {
            trs.GetChild(i).gameObject.SetActive(false);
        }
        // IsHasTarget is cleared before ClosePanel, so the IsHasTarget check in OnClosed finds
        // false and skips repeating this cleanup.
        Util.IsScanning = true;
        Util.IsHasTarget = false;
        PanelMgs.Instance.ClosePanel(PanelLayer.Forward, "imagetargetcontrolpanel");
        // Uses the tracker stored in OnShowing.
        ImageTargetManager.GetTargetInstance().StartObjectTracker(track);
    }


    #endregion


    /// <summary>
    /// 窗体关闭时 继续开启自动定位  与 销毁资源对象
    /// </summary>
    public override void OnClosed()
    {
        base.OnClosed();

        //如果 定位UI 正确
        if (Util.IsHasTarget)
        {
            PanelMgs.Instance.OpenPanel<ScanningPanel>();
            //关闭定位界面
            if (Camera.main.transform.childCount > 1)
            {
                Transform trs = Camera.main.transform.GetChild(Camera.main.transform.childCount - 1);

                //判断如果该资源不是 主题页  是资源页
                trs.SetParent(Util.TargetAndResDic[trs.gameObject].transform);
                //将资源默认摆放关闭
                for (int i = 0; i < trs.childCount; i++)
                {
                    Debug.LogError("trs============="+trs.name);
                    trs.GetChild(i).gameObject.SetActive(false);
                }
            }
            //判断当前 物体是否时UI 界面
            if (!Util.IsUIOpen)
            {
                Debug.Log("==================================================");
                // Tracking restarts only when no UI has claimed the screen. The drawing board sets
                // Util.IsUIOpen to true before it closes this panel, so the tracker stays stopped
                // while it is open.
                ImageTargetManager.GetTargetInstance().StartObjectTracker(track);
            }
            Util.IsScanning = true;
            Util.IsHasTarget = false;
            //清除内存，优化处理
            Resources.UnloadUnusedAssets();
        }
    }
}
