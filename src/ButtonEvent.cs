/*
 * On pointer down over an object, logs and passes that object's name to Util.DrawButtonAction.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonEvent : MonoBehaviour,IPointerDownHandler {

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        if (eventData.pointerEnter)
        {
            Debug.Log("点击了到了点击到了点击到了button");
            Util.DrawButtonAction(eventData.pointerEnter.name);
        }

    }
}
