/*
 * Lets a two-finger pinch scale this object when it is the one pressed, using Util.UIItemObj as
 * the shared selection.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 触摸操控物体类
/// </summary>
public class TouchMe : MonoBehaviour, IPointerDownHandler,IPointerUpHandler
{
    private Touch oldTouch1;
    private Touch oldTouch2;
    private DragMe dragPosition;

    public void OnPointerDown(PointerEventData eventData)
    {
        // pointerEnter must be this object itself, not a child, for pinching to apply.
        Util.UIItemObj = eventData.pointerEnter;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Pointing the selection at Util.UINewObj ends pinching for this object.
        Util.UIItemObj = Util.UINewObj;
    }


    private void Start()
    {
        dragPosition = transform.GetComponent<DragMe>();

        if (dragPosition == null)
        {
            dragPosition = gameObject.AddComponent<DragMe>();
        }

    }

    void Update()
    {
        if (Input.touchCount < 2) return;
        if (Util.UIItemObj == null || Util.UIItemObj != this.gameObject) return;
        //多点触摸, 放大缩小
        Touch newTouch1 = Input.GetTouch(0);
        Touch newTouch2 = Input.GetTouch(1);

        //第2点刚开始接触屏幕, 只记录，不做处理
        if (newTouch2.phase == TouchPhase.Began)
        {
            // The second finger's first frame only sets the baseline.
            oldTouch2 = newTouch2;
            oldTouch1 = newTouch1;
            return;
        }


        // 计算老的两点距离和新的两点间位置变化
        var oldDistance = Vector2.Distance(oldTouch1.position, oldTouch2.position);
        var newDistance = Vector2.Distance(newTouch1.position, newTouch2.position);

        // 两个距离之差，为正表示放大手势， 为负表示缩小手势
        float offset = newDistance - oldDistance;

        // 放大因子， 一个像素按 0.01倍来算(100可调整)
        float scaleFactor = offset / 100;


        // Every 100 pixels of distance change adds 1 to each axis. Fingers moving from 200 to 230
        // px apart add 0.3, so 1.1 becomes 1.4. A result outside the open range 1 to 1.5 is
        // ignored.
        Vector3 localScale = transform.localScale;
        Vector3 scale = new Vector3(localScale.x + scaleFactor,
                                    localScale.y + scaleFactor,
                                 localScale.z + scaleFactor);

        if (scale.x > 1 && scale.y > 1 && scale.z > 1 && scale.x < 1.5 && scale.y < 1.5 && scale.z < 1.5)
            transform.localScale = scale;



        //新的变成旧的
        oldTouch1 = newTouch1;
        // The baseline moves every frame, so each step uses only the latest change. DragMe then
        // keeps the object inside the window.
        oldTouch2 = newTouch2;
        dragPosition.ClampToWindow();
    }

}
