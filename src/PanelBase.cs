/*
 * Base class for UI panels run by PanelMgs. Subclasses override the showing, showed, closing and
 * closed hooks and get their open arguments through Init. A panel closes itself by asking PanelMgs
 * to close the entry on its layer, named by its runtime type.
 */
using UnityEngine;
using UnityEngine.UI;
public class PanelBase : MonoBehaviour {
    #region 2016.9.28

    public GameObject panelObj;  //生成的面板对象

    #endregion 2016.9.28

    /// <summary>
    /// panel所在的层次
    /// </summary>
    public PanelLayer layer;
    /// <summary>
    /// 页面传递的参数
    /// </summary>
    public object[] args;
    /// <summary>
    /// 上一个界面对象
    /// </summary>
    public PanelBase lastPanel;
    /// <summary>
    /// 初始化
    /// </summary>
    public virtual void Init(params object[] args)
    {
        // The arguments stay in args, so a subclass can read them later in its show hooks.
        this.args = args;
    }

    /// <summary>
    /// 显示正在启动中的页面 
    /// </summary>
    public virtual void OnShowing() { }

    /// <summary>
    /// 显示完成，已经进入画面
    /// </summary>
    public virtual void OnShowed() { }

    public virtual void Update() { }

    /// <summary>
    /// 退出时
    /// </summary>
    public virtual void OnClosing() { }

    /// <summary>
    /// 已经退出
    /// </summary>
    public virtual void OnClosed() { }

    /// <summary>
    /// 关闭自己
    /// </summary>
    protected virtual void Close()
    {
        // GetType gives the most derived class, so each subclass closes under its own lower-cased
        // class name, the key PanelMgs keeps it under, and not under PanelBase.
        string name = GetType().ToString().ToLower();
        PanelMgs.Instance.ClosePanel(layer, name);
    }
}
