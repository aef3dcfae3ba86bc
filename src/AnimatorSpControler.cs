/*
 * Moves a UI element down in a loop. A coroutine lowers index by 8 after each physics step,
 * starting from up, until index drops below down, then puts it back to up. Update places the
 * element every frame at X 0, Y index minus 3, Z 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class AnimatorSpControler : MonoBehaviour {
    private RectTransform rect;
    private int index;
    public int down = -180;
    public int up = 200;
    void Start()
    {
        rect = transform.GetComponent<RectTransform>();
        index = up;
        StartCoroutine(SpMove());
    }

    IEnumerator SpMove() {
        while (true)
        {
            if (index <= up)
            {
                index -= 8;
                rect.transform.localPosition = new Vector3(0, index, 0);
            }
            else
            {
                index += 8;
                rect.transform.localPosition = new Vector3(0, index, 0);
            }
            yield return new WaitForFixedUpdate();
            // With the defaults, index goes 200, 192 and so on down to -184 after 48 steps; -184
            // is below -180, so index resets to 200.
            if (index < down)
            {
                Debug.Log("111111111111111111");
                index = up;
            }
        }
       
    }
    void Update()
    {
        if (index <= up)
        {
            rect.transform.localPosition = new Vector3(0, index-3, 0);
        }
        else
        {
            rect.transform.localPosition = new Vector3(0,index+3, 0);
        }
        if (index < down)
        {
            Debug.Log("111111111111111111");
            index = up;
        }
    }
	
}
