/*
 * On Start, asks InterfaceTool which mode to run and loads the "book" or "model" scene when that
 * exact string comes back. Any other value loads no scene. The one-second wait comes after the
 * load call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 加载显示界面
/// </summary>
public class LoadSceneManager : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
        StartCoroutine(Load());
    }

    /// <summary>
    /// 加载场景
    /// </summary>
    /// <returns></returns>
    IEnumerator Load()
    {
        string scenename = InterfaceTool.Instance.IsBookOrModelAnd();
        if (scenename == "book")
        {
            SceneManager.LoadScene("book");
        }
        if (scenename == "model")
        {
            SceneManager.LoadScene("model");
        }
        yield return new WaitForSeconds(1f);
    }
}
