/*
 * Keeps a UI object's rect inside its parent's rect; TouchMe calls ClampToWindow after each pinch
 * step. A rect larger than its parent is kept covering it instead.
 */
using UnityEngine;

public class DragMe : MonoBehaviour
{
    /// <summary>
    /// 把物体限制在父物体的范围内
    /// </summary>
    public void ClampToWindow()
    {
        RectTransform rect = transform as RectTransform;
        RectTransform parent = transform.parent as RectTransform;
        if (rect == null || parent == null) return;

        Vector3 pos = rect.localPosition;
        Vector2 half = new Vector2(rect.sizeDelta.x * rect.localScale.x, rect.sizeDelta.y * rect.localScale.y) / 2f;
        Vector2 parentHalf = parent.sizeDelta / 2f;
        pos.x = Clamp(pos.x, parentHalf.x - half.x, half.x - parentHalf.x);
        pos.y = Clamp(pos.y, parentHalf.y - half.y, half.y - parentHalf.y);
        rect.localPosition = pos;
    }

    static float Clamp(float value, float a, float b)
    {
        float min = a < b ? a : b;
        float max = a < b ? b : a;
        return value < min ? min : (value > max ? max : value);
    }
}
