/*
 * Lets the reader handle a 3D model on a page: a one-finger horizontal drag turns it about its up
 * axis, and a two-finger pinch scales it the way TouchMe scales UI objects.
 */
using UnityEngine;

/// <summary>
/// 触摸操控模型类
/// </summary>
public class ModelTouchMe : MonoBehaviour
{
    private Touch oldTouch1;
    private Touch oldTouch2;

    /// <summary>
    /// 每移动一个像素旋转的角度
    /// </summary>
    public float rotateSpeed = 0.5f;

    void Update()
    {
        if (Input.touchCount == 1)
        {
            Touch touch = Input.GetTouch(0);
            // 单指水平滑动，绕自身Y轴旋转
            if (touch.phase == TouchPhase.Moved)
            {
                float offsetX = touch.position.x - oldTouch1.position.x;
                transform.Rotate(0, -offsetX * rotateSpeed, 0);
            }
            oldTouch1 = touch;
            return;
        }
        if (Input.touchCount < 2) return;

        //多点触摸, 放大缩小
        Touch newTouch1 = Input.GetTouch(0);
        Touch newTouch2 = Input.GetTouch(1);
        if (newTouch2.phase == TouchPhase.Began)
        {
            oldTouch1 = newTouch1;
            oldTouch2 = newTouch2;
            return;
        }
        float offset = Vector2.Distance(newTouch1.position, newTouch2.position) - Vector2.Distance(oldTouch1.position, oldTouch2.position);
        float scaleFactor = offset / 100;
        Vector3 localScale = transform.localScale;
        Vector3 scale = new Vector3(localScale.x + scaleFactor, localScale.y + scaleFactor, localScale.z + scaleFactor);
        if (scale.x > 0 && scale.y > 0 && scale.z > 0)
            transform.localScale = scale;
        oldTouch1 = newTouch1;
        oldTouch2 = newTouch2;
    }
}
