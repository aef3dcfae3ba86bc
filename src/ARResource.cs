/*
 * Describes what to place on a recognised book page: one entry per book holds a list of boxes,
 * each box has its own offset, scale and label point relative to a parent object, and each box
 * lists resources with a type, path, md5 string and their own position, rotation and scale. All
 * classes are serializable, so Unity can store them.
 */
using UnityEngine;
using System.Collections.Generic;
//资源管理的结构体描述文件
[System.Serializable]
public class ImageTargetDescribe
{
    [SerializeField]
    public string index;//书篇名字
    [SerializeField]
    public List<ImageTargetResourceBoxDescribe> boxDescribe = new List<ImageTargetResourceBoxDescribe>();//总的资源数 两次识别之间算一次
}
//资源包的描述
[System.Serializable]
public class ImageTargetResourceBoxDescribe
{
    //资源包的相对父类物体的移动
    public float boxPositionX;
    public float boxPositionY;
    public float boxPositionZ;
    //资源包的相对父类物体的缩放
    public float boxScaleX;
    public float boxScaleY;
    public float boxScaleZ;
    /// <summary>
    /// The label point has only X and Y, while the box offset and scale each have X, Y and Z.
    /// </summary>
    public float labelX;
    public float labelY;
    //记录资源以及资源的相对位置  以及缩放
    [SerializeField]
    public List<ImageTargetResourceDescribe> resourceDescribe = new List<ImageTargetResourceDescribe>();//总的资源数 两次识别之间算一次
}
//资源管理的结构体描述文件
[System.Serializable]
public class ImageTargetResourceDescribe
{
    [SerializeField]
    public ImageTargetResourceType type;//资源类型
    public string path;//资源名字
    public string md5;
    public float resPositionX;
    public float resPositionY;
    public float resPositionZ;
    public float resEulerAnglesX;
    public float resEulerAnglesY;
    public float resEulerAnglesZ;
    public float resScaleX;
    public float resScaleY;
    public float resScaleZ;
}
//覆盖物资源类型
public enum ImageTargetResourceType
{
    Video,
    Audio,
    Link,
    Text,
    Photo,
    Model
}
