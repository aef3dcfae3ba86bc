/*
 * Opens and closes UI panels on a canvas named UICanvas. Each panel is a PanelBase component added
 * to the canvas plus an instantiated prefab placed under the child object for its layer. Awake
 * finds the canvas and its layer children. OpenPanel creates a panel once per type, keyed by the
 * lower-cased type name, and later calls only reactivate a hidden one. ClosePanel either hides a
 * Const-layer panel or removes, destroys and forgets it, so it can be created again.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
public class PanelMgs : MonoBehaviour
{
    public static PanelMgs Instance;

    private Transform Canvas;
    private Transform mBgTrans;          //背景层   z 4/5   
    private Transform mCommonTrans;      //页面层   z 2
    private Transform mPopUITrans;       //弹窗层   z 1.5
    private Transform mConstTrans;       //固定层   z  1
    private Transform mToastTrans;       //提示层   z  0.5
    private Transform mForwardTrans;     //警告层   z 0


    private CanvasScaler mCanvasScaler;
    /// <summary>
    /// Keyed by the lower-cased full type name, which is also the resource name passed to
    /// ResMgs.Load and the name given to the panel object.
    /// </summary>
    public Dictionary<string, PanelBase> dict;

    private Dictionary<PanelLayer, Transform> layerDict; //预制 首先需要层级

    private PanelBase nowPanel; //记录当前ui的prefab脚本

    public void Awake()
    {
        Instance = this;
        InitLayer();
        dict = new Dictionary<string, PanelBase>();
    }

    /// <summary>
    /// 调整屏幕的分辨率
    /// </summary>
    /// <param name="width"></param>
    /// <param name="height"></param>
    public void SetResolution(int width, int height)
    {
        mCanvasScaler.referenceResolution = new Vector2(width, height);
    }
    /// <summary>
    /// 自适应缩放比例 默认为0 以宽度 为根据 ，为1 以高度为根据
    /// </summary>
    /// <param name="heightPercent"></param>
    public void SetMatchOnWidthOrHeight(float heightPercent)
    {
        mCanvasScaler.matchWidthOrHeight = heightPercent;
    }

    private void InitLayer()
    {
        //当加载ui物体时 前置工作是看场景中是否有ui管理物体 canvas
        Canvas = GameObject.Find("UICanvas")?.transform;
        if (Canvas == null) //表示场景中没有canvas
        {
            Debug.LogError("PanelRoot is null");
            return;
        }
        mCanvasScaler = Canvas.GetComponent<CanvasScaler>();
        mBgTrans = Canvas.Find("Bg");
        mCommonTrans = Canvas.Find("Common");
        mPopUITrans = Canvas.Find("PopUI");
        mConstTrans = Canvas.Find("Const");
        mToastTrans = Canvas.Find("Toast");
        mForwardTrans = Canvas.Find("Forward");
        //加载ui的物体前置工作完毕
        //开始加载ui
        //层级相关的优先完成 layer
        layerDict = new Dictionary<PanelLayer, Transform>();

        // Every PanelLayer value is looked up as a direct child name of the canvas; a missing
        // child is stored as null.
        foreach (PanelLayer pl in Enum.GetValues(typeof(PanelLayer)))
        {
            string name = pl.ToString();
            Transform transform = Canvas.Find(name);
            layerDict.Add(pl, transform);
        }

    }

    /// <summary>
    /// 直接开启由层级关系的面板
    /// </summary>
    /// <param name="args"></param>
    public void OpenPanel<T>(params object[] args) where T : PanelBase
    {
        string name = typeof(T).ToString().ToLower(); //获取类名  name为资源名
        Debug.Log("panelName :" + name);
        // An existing entry is never re-created: a visible panel is left alone, and a hidden one
        // is shown again and re-initialized with the new arguments.
        if (dict.ContainsKey(name))   //已经当前Prefab为打开的了 是否为隐藏 、或者添加到字典
        {
            //如果不激活的话那么初始化
            PanelBase panel = dict[name];
            if (!panel.panelObj.activeSelf)
            {
                panel.panelObj.SetActive(true);
                panel = Canvas.gameObject.GetComponent<T>();
                panel.Init(args);
            }

            return;
        }
        PanelBase panelScript = Canvas.gameObject.AddComponent<T>();
        panelScript.Init(args);
        dict.Add(name, panelScript);
        if (nowPanel != null)
        {
            // lastPanel links each new panel to the one opened before it, forming a chain in
            // opening order; reopened panels do not move nowPanel.
            panelScript.lastPanel = nowPanel;
        }
        nowPanel = panelScript;//如果是第一次打开 那么记录为当前预制的脚本
        Debug.Log("panelName :" + name);
        // Init runs before the prefab exists, so it cannot use panelObj; OnShowing and OnShowed
        // run only after the object is placed under its layer.
        panelScript.panelObj = GameObject.Instantiate(ResMgs.Instance.Load(name));
        panelScript.panelObj.name = name.ToLower();

        Transform trans = panelScript.panelObj.transform;
        PanelLayer pl = panelScript.layer;
        Transform tParent = layerDict[pl];  //	父类定位     ---通过pl 层级类型可以返回父类定位
        switch (pl)
        {
            case PanelLayer.Bg:
                // Passing false keeps the prefab's local position, rotation and scale relative to
                // the layer instead of preserving its world pose.
                trans.SetParent(mBgTrans, false);
                break;
            case PanelLayer.Common: //ui
                trans.SetParent(mCommonTrans, false);
                break;
            case PanelLayer.Const:
                trans.SetParent(mConstTrans, false);
                break;
            case PanelLayer.Forward:
                trans.SetParent(mForwardTrans, false);
                break;
            case PanelLayer.PopUI:
                trans.SetParent(mPopUITrans, false);
                break;
            case PanelLayer.Toast:
                trans.SetParent(mToastTrans, false);
                break;
        }
        panelScript.OnShowing();
        panelScript.OnShowed();
    }
    /// <summary>
    /// 关闭层级属性面板,参数1：层级 删除 存储集合/   参数2：关闭 的名字获取
    /// </summary>
    /// <param name="layer"></param>
    /// <param name="name"></param>
    public void ClosePanel(PanelLayer layer, string name)
    {
        // name must be the lower-cased type name used as the key; an unknown name is ignored.
        if (!dict.ContainsKey(name))
        {
            return;
        }
        PanelBase panel = dict[name];
        if (panel == null)
        {
            return;
        }
        panel.OnClosing();      
        // Const panels stay in dict while hidden, so OpenPanel later reactivates them; other
        // panels are removed before destruction so that the next OpenPanel builds a fresh one.
        if (layer == PanelLayer.Const)  //如果是常驻面板 设置为隐藏
        {
            panel.panelObj.SetActive(false);
        }
        else
        {
            dict.Remove(name);
            panel.OnClosed();
            Destroy(panel.panelObj);
            Destroy(panel);
        }
    }
}

/// <summary>
/// 面板层级，与 UICanvas 下的子物体同名
/// </summary>
public enum PanelLayer
{
    Bg,
    Common,
    PopUI,
    Const,
    Toast,
    Forward
}
