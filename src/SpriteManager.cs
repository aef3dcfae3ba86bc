/*
 * Holds the sprites, assigned in the Inspector, that the UI swaps between: audio play and pause,
 * page markers, overlay buttons and the avatar. They are exposed through the static instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpriteManager:MonoBehaviour
{
    public static SpriteManager instance;
    /// <summary>
    /// 音频播放图片
    /// </summary>
    public Sprite audioPlaySp;
    /// <summary>
    /// 音频暂停图片
    /// </summary>
    public Sprite audioPauseSp;

    /// <summary>
    /// 当前页面的记号 白点
    /// </summary>
    public Sprite currentPageSelect;

    /// <summary>
    /// 当前页面的记号 黑点
    /// </summary>
    public Sprite currentPageUnSelect;

    /// <summary>
    /// 所有页面的记号 白圆圈
    /// </summary>
    public Sprite allPageSelect;

    /// <summary>
    /// 所有页面的记号 黑圆圈
    /// </summary>
    public Sprite allPageUnSelect;

    /// <summary>
    /// 覆盖物图片按钮 亮
    /// </summary>
    public Sprite resButtonSelect;

    /// <summary>
    /// 覆盖物图片按钮 暗
    /// </summary>
    public Sprite resButtonUnSelect;

    /// <summary>
    /// 用户自定义头像
    /// </summary>
    public Sprite avatarImage;

    private void Awake()
    {
        // The last SpriteManager to wake becomes the shared instance; reads made before any Awake
        // see null.
        instance = this;
    }
}
