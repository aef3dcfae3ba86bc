/*
 * Reuses prefab instances loaded from Resources/UIPrefabs, keyed by trimmed name, through a single
 * lazily created instance. GetObj takes an inactive object from that name's list if one exists;
 * otherwise it instantiates the prefab and caches the loaded prefab for later. RecycleObj
 * deactivates an object and files it under its own name.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 对象池
/// </summary>
public class ObjectPool
{
    #region 字段
    private static ObjectPool instance;
    private Dictionary<string, List<GameObject>> pool;
    private Dictionary<string, GameObject> prefabs;
    #endregion

    private ObjectPool()
    {
        pool = new Dictionary<string, List<GameObject>>();
        prefabs = new Dictionary<string, GameObject>();
    }

    public static ObjectPool GetInstance()
    {
        if (instance == null)
        {
            instance = new ObjectPool();
        }
        return instance;
    }
    public GameObject GetObj(string objName)
    {
        GameObject resultObject = null;
        if (pool.ContainsKey(objName.Trim()))
        {
            Debug.Log("有物体");
            if (pool[objName.Trim()].Count > 0)
            {
                resultObject = pool[objName.Trim()][0];
                resultObject.SetActive(true);
                Debug.Log("激活物体");
                pool[objName.Trim()].Remove(resultObject);
                return resultObject;
            }
        }
        //如果没有缓存池 依旧需要加载预制体
        Debug.Log("没有物体");
        GameObject gameObject = null;
        if (prefabs.ContainsKey(objName.Trim()))
        {
            gameObject = prefabs[objName.Trim()];
        }
        else
        {
            // A missing resource makes Resources.Load return null, and that null is still cached
            // under the name.
            gameObject = Resources.Load<GameObject>("UIPrefabs/" + objName.Trim());
            Debug.Log("=========add object========" + objName);
            prefabs.Add(objName.Trim(), gameObject);
        }
        resultObject = GameObject.Instantiate(gameObject);
        // The clone is renamed to the bare key, dropping Unity's (Clone) suffix, because
        // RecycleObj files objects by name and GetObj must find them under the same key.
        resultObject.name = objName.Trim();
        return resultObject;
    }
    public void RecycleObj(GameObject obj)
    {
        Debug.Log("=========closeobject========");
        obj.SetActive(false);
        Debug.Log(obj.activeSelf);
        if (pool.ContainsKey(obj.name.Trim()))
        {
            pool[obj.name.Trim()].Add(obj);
        }
        else
        {
            Debug.Log("=========new object========" + obj.name);
            pool.Add(obj.name.Trim(), new List<GameObject> { obj });
        }
    }
    /// <summary>
    /// Forgets the pooled objects without destroying them; the cached prefabs are kept.
    /// </summary>
    public void ClearPool()
    {
        pool.Clear();
    }
}
