using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Vuforia;
/// <summary>
/// 作用 涂鸦板对象
/// </summary>
public class DrawingBoardPanel : PanelBase,IPointerDownHandler
{
    private RenderTexture texRender;
    private RawImage background;
    private Material mat;
    private Texture brushTypeTexture;
    private Button RedButton;
    private Button BlackButton;
    private Button WhiteButton;
    private Button ClearButton;
    private Button CancelButton;
    private Button SaveButton;
    private RawImage ScreenshotImage;
    private float brushScale = 2f;
    private bool iSDraw;

    private BrushColor brushColorType = BrushColor.black;
    //颜色
    Color[] brushColor = new Color[] { Color.red, Color.green, Color.blue, new Color(255, 0, 255), Color.yellow, Color.gray, Color.black, Color.white };
    private Vector3 startPosition = Vector3.zero;
    private Vector3 endPosition = Vector3.zero;
    private GameObject PaintBoder;
    /// <summary>
    /// 单击UI
    /// </summary>
    string touchUI = string.Empty;
    public override void Init(params object[] args)
    {
        base.Init(args);

        layer = PanelLayer.Common;
        ObjectTracker tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
        ImageTargetManager.GetTargetInstance().StopObjectTracker(tracker);
    }
    public override void OnShowing()
    {
        base.OnShowing();
        Transform trs = panelObj.transform;

        background = trs.Find("DrawImage/RawImageBackGround").GetComponent<RawImage>();
        ScreenshotImage = trs.Find("DrawImage/ScreenshotsImage").GetComponent<RawImage>();
        RedButton = trs.Find("Top/red").GetComponent<Button>();
        BlackButton = trs.Find("Top/black").GetComponent<Button>();
        WhiteButton = trs.Find("Top/white").GetComponent<Button>();
        ClearButton = trs.Find("Top/ClearButton").GetComponent<Button>();
        CancelButton = trs.Find("Top/CancelButton").GetComponent<Button>();
        SaveButton = trs.Find("Top/SaveButton").GetComponent<Button>();
        texRender = new RenderTexture(Screen.width, Screen.height, 24);
        Clear(texRender);

        //监听
        RedButton.onClick.AddListener(() => { OnButtonClick(RedButton.name); });
        BlackButton.onClick.AddListener(() => { OnButtonClick(BlackButton.name); });
        WhiteButton.onClick.AddListener(() => { OnButtonClick(WhiteButton.name); });
        ClearButton.onClick.AddListener(OnClearBtnClick);
        CancelButton.onClick.AddListener(OnCancleButtonClick);
        SaveButton.onClick.AddListener(OnSaveButtonClick);
        if (Util.ShareTexture != null)
        {
            ScreenshotImage.texture = Util.ShareTexture;
        }
        //将texRender应用到 background
        background.texture = texRender;
        iSDraw = true;
        brushTypeTexture = Resources.Load("Image/pencil") as Texture;
        Debug.Log(brushTypeTexture.name + "==============================");
        mat = Resources.Load("Mat/paint") as Material;

        PaintBoder = GameObject.Instantiate(ResMgs.Instance.Load("paintboder"));
        PaintBoder.transform.SetParent(BlackButton.transform);
        PaintBoder.transform.localPosition = Vector3.zero;
        PaintBoder.transform.localRotation = Quaternion.identity;
        PaintBoder.transform.localScale = Vector3.one;
        Util.DrawButtonAction += DrawButtonName;
        //如果 打开了ImageTarget //入再 关闭
        if (Util.IsHasTarget)
        {
            //关闭
            Util.IsUIOpen = true;
            PanelMgs.Instance.ClosePanel(PanelLayer.Forward, "imagetargetcontrolpanel");
        }
        //如果是 前景 物体
        if (Util.IsFound)
        {
            Util.IsFound = false;
            if (Util.CurrentPageNum > 0)
            {
                GameObject obj = GameObject.Find(Util.CurrentPageNum.ToString());
                if (obj != null && obj.transform.childCount > 0)
                {
                    for (int i = 0; i < obj.transform.childCount; i++)
                    {
                        obj.transform.GetChild(i).gameObject.SetActive(false);
                    }
                }
            }
        }
        PanelMgs.Instance.ClosePanel(PanelLayer.Common, "scanningpanel");
    }

    public override void Update()
    {
        base.Update();

        #region //支持单手  画画
        //单手 可以画话
        if (Input.touchCount < 1 && iSDraw)
        {
            OnMouseUp();
            iSDraw = false;
        }
        else if (Input.touchCount == 1 && touchUI.Equals("RawImageBackGround"))//如果点击的是  UI 上的画图板
        {
            OnMouseMove(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
            iSDraw = true;
        }
        #endregion



    }

    private void OnMouseUp()
    {
        startPosition = Vector3.zero;
    }

    private void OnMouseMove(Vector3 pos)
    {
        //获取 鼠标当前的位置
        endPosition = pos;
        //调用 画画方法
        DrawBrush(texRender, (int)endPosition.x, (int)endPosition.y, brushTypeTexture, brushColor[(int)brushColorType], brushScale);
        //如果 没有记录 起点与终点
        if (startPosition.Equals(Vector3.zero))
        {
            startPosition = endPosition;
        }
        else
        {
            //记录起点与终点之间的距离
            float distance = Vector3.Distance(startPosition, endPosition);
            //判断分别记录的起点与终点 不是同一个点
            if (distance > 1)
            {
                //来回循环 获取刷图
                for (int i = (int)distance, j = 0; j < i; j++)
                {
                    //获取当前的一部分 进行连接 用于填充 点与点 鼠标不会 识别 之间的值 利用插值法  精确的 画出每一个转折点  让画面不会出现卡顿效果
                    float xOffest = endPosition.x - startPosition.x;
                    float yOffest = endPosition.y - startPosition.y;
                    float scale = j / distance;

                    DrawBrush(texRender, new Vector2(startPosition.x + xOffest * scale, startPosition.y + yOffest * scale), brushTypeTexture, brushColor[(int)brushColorType], brushScale);
                }
            }
            startPosition = endPosition;
        }

    }

    private void Clear(RenderTexture destTexture)
    {
        //渲染  静态方法 设置激活渲染
        Graphics.SetRenderTarget(destTexture);
        //渲染类 入栈 必须立即渲染
        GL.PushMatrix();
        //激活   清理  边缘 图像 把 所有的图像 都刷新 一遍
        GL.Clear(true, true, new Color(0, 0, 0, 0));
        //GL类  出栈
        GL.PopMatrix();
    }

    /// <summary>
    /// 接收 Vector2 坐标调用 下面的 一个重载
    /// </summary>
    /// <param name="destTexture"></param>
    /// <param name="pos"></param>
    /// <param name="sourceTexture"></param>
    /// <param name="color"></param>
    /// <param name="scale"></param>
    private void DrawBrush(RenderTexture destTexture, Vector2 pos, Texture sourceTexture, Color color, float scale)
    {
        DrawBrush(destTexture, (int)pos.x, (int)pos.y, sourceTexture, color, scale);
    }

    /// <summary>
    /// 核心方法
    /// </summary>
    /// <param name="destTexture">ugui上摆放的 纹理   要与该 纹理进行   处理</param>
    /// <param name="x">操作纹理的 X坐标</param>
    /// <param name="y">操作纹理的 Y坐标</param>
    /// <param name="sourceTexture">需要渲染的纹理 一般Shader 分配 纵和面 就是处理这个纹理</param>
    /// <param name="color">渲染的原图颜色</param>
    /// <param name="scale">缩小 或者 放大 颗粒的 比例</param>
    private void DrawBrush(RenderTexture destTexture, int x, int y, Texture sourceTexture, Color color, float scale)
    {
        // 坐标原理 正常坐标 为 数学二维坐标系  UIgUI 坐标系 为 一样的 二维坐标系
        //定义 数学坐标系
        //X轴 = 左边界 - 画笔X 点位置  = 确认 画笔 都在有效坐标轴 都在屏幕内
        //X轴 = 右边界 + 画笔X 点位置  = 保证 画笔 大小  不超过  设置的 TRexture的 大小
        //Y轴 = 上边界 - 画笔Y 点位置  = 画笔 点 在TRexture 内 
        //Y轴 = 下边界 + 画笔Y 点位置  = 保证 画笔 大小  不超过  设置的 TRexture的 大小
        DrawBrush(destTexture, new Rect(x, y, sourceTexture.width, sourceTexture.height), sourceTexture, color, scale);
    }
    /// <summary>
    /// 实时渲染方法
    /// </summary>
    /// <param name="destTexture"></param>
    /// <param name="destRect"></param>
    /// <param name="sourceTexture"></param>
    /// <param name="color"></param>
    /// <param name="scale"></param>
    private void DrawBrush(RenderTexture destTexture, Rect destRect, Texture sourceTexture, Color color, float scale)
    {
        // 坐标原理 正常坐标 为 数学二维坐标系  UIgUI 坐标系 为 一样的 二维坐标系
        //定义 数学坐标系
        //X轴 = 左边界 - 画笔X 点位置  = 确认 画笔 都在有效坐标轴 都在屏幕内
        //X轴 = 右边界 + 画笔X 点位置  = 保证 画笔 大小  不超过  设置的 TRexture的 大小
        //Y轴 = 上边界 - 画笔Y 点位置  = 画笔 点 在TRexture 内 
        //Y轴 = 下边界 + 画笔Y 点位置  = 保证 画笔 大小  不超过  设置的 TRexture的 大小
        //前提  确保 Pivot 为 0，0 才可以控制 渲染 
        float left = destRect.left - destRect.width * scale / 2f;
        float right = destRect.left + destRect.width * scale / 2f;
        float top = destRect.top - destRect.height * scale / 2f;
        float bottom = destRect.top + destRect.height * scale / 2f;

        Graphics.SetRenderTarget(destTexture);
        GL.PushMatrix();
        GL.LoadOrtho();

        mat.SetTexture("_MainTex", brushTypeTexture);
        mat.SetColor("_Color", color);
        mat.SetPass(0);

        GL.Begin(GL.QUADS);
        //四边形渲染   正常 渲染都是 3角            拿 两个三角型   拼接成 一个正方形
        GL.TexCoord2(0, 0);

        GL.Vertex3(left / Screen.width, top / Screen.height, 0);

        GL.TexCoord2(1, 0);

        GL.Vertex3(right / Screen.width, top / Screen.height, 0);

        GL.TexCoord2(1, 1);

        GL.Vertex3(right / Screen.width, bottom / Screen.height, 0);

        GL.TexCoord2(0, 1);

        GL.Vertex3(left / Screen.width, bottom / Screen.height, 0);
        GL.End();
        GL.PopMatrix();
    }

    /// <summary>
    /// 颜色单例 下便的 颜色
    /// </summary>
    private enum BrushColor
    {
        //红 绿 蓝 粉
        red = 0, green, blue, pink,
        //黄 灰 黑 白
        yellow, gray, black, white,
        //总的数量 =  8
        count,
    }

    /// <summary>
    /// 按钮监听方法
    /// </summary>
    /// <param name="name"></param>
    void OnButtonClick(string name)
    {
        brushColorType = (BrushColor)System.Enum.Parse(typeof(BrushColor), name);
        Debug.Log(brushColorType);
        //String  = 颜色  
        //Prent  父物体
        switch (brushColorType)
        {
            case BrushColor.red:
                PaintBoder.transform.SetParent(RedButton.transform);
                PaintBoder.transform.localPosition = Vector3.zero;
                PaintBoder.transform.localRotation = Quaternion.identity;
                PaintBoder.transform.localScale = Vector3.one;
                break;
            case BrushColor.black:
                PaintBoder.transform.SetParent(BlackButton.transform);
                PaintBoder.transform.localPosition = Vector3.zero;
                PaintBoder.transform.localRotation = Quaternion.identity;
                PaintBoder.transform.localScale = Vector3.one;
                break;
            case BrushColor.white:
                PaintBoder.transform.SetParent(WhiteButton.transform);
                PaintBoder.transform.localPosition = Vector3.zero;
                PaintBoder.transform.localRotation = Quaternion.identity;
                PaintBoder.transform.localScale = Vector3.one;
                break;

            default:
                break;
        }
    }
    /// <summary>
    /// 清空按钮的点击事件
    /// </summary>
    private void OnClearBtnClick()
    {
        if (texRender != null)
        {
            Clear(texRender);
        }
    }
    /// <summary>
    /// 保存按钮的点击事件
    /// </summary>
    private void OnSaveButtonClick()
    {

        StartCoroutine(TakePhoto());
    }
    private IEnumerator TakePhoto()
    {
        if (Util.IsFound)
        {
            PanelMgs.Instance.ClosePanel(PanelLayer.Forward, "imagetargetcontrolpanel");
        }
        RedButton.transform.parent.gameObject.SetActive(false);
        yield return new WaitForEndOfFrame();
        Util.ShareTexture = Util.CapruerScreen(Util.SHAREIMGURL);
        yield return new WaitForEndOfFrame();
        //如果找到
        if (Util.IsFound)
        {
            PanelMgs.Instance.OpenPanel<ImageTargetControlPanel>();
        }
        //调用微信分享将最后拍摄的图片分享到微信并关闭
        InterfaceTool.Instance.ShareToWeChat(Util.ShareTexture);
        RedButton.transform.parent.gameObject.SetActive(true);

    }

    /// <summary>
    /// 退出画图
    /// </summary>
    private void OnCancleButtonClick()
    {
        if (texRender != null)
        {
            Clear(texRender);
        }

        Util.IsUIOpen = false;
        PanelMgs.Instance.ClosePanel(PanelLayer.Common, "drawingboardpanel");
        //打开扫描界面
        PanelMgs.Instance.OpenPanel<ScanningPanel>();
    }

    /// <summary>
    /// 点击 UI上 操作对象
    /// </summary>
    /// <param name="eventData"></param>
    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        if (eventData.pointerEnter)
        {
            Debug.Log("当前点击的UI是：" + eventData.pointerEnter.name);
            touchUI = eventData.pointerEnter.name;
        }
    }

    private void DrawButtonName(string name)
    {
        touchUI = name;
    }

    /// <summary>
    /// 窗体关闭时 对象的销毁
    /// </summary>
    public override void OnClosed()
    {
        base.OnClosed();
        ObjectTracker tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
        ImageTargetManager.GetTargetInstance().StartObjectTracker(tracker);
        GameObject.Destroy(Util.ShareTexture);
        GameObject.Destroy(texRender);
        Util.DrawButtonAction -= DrawButtonName;
        //清除内存，优化处理
        Resources.UnloadUnusedAssets();
    }

}
